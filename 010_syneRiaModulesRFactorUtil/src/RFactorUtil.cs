/*
 * Keeps a live list of game servers and the online state of a set of buddies by querying a match
 * server over TCP, and watches whether the game process is running. Start launches two worker
 * threads: one polls the process list, the other fetches the server list and then the buddy states
 * on a timed loop. Refresh, Stop and SuspendUpdates wake those threads early by pulsing the same
 * lock objects the threads wait on. Results are held in two hashtables shared with callers and
 * reported through events, which fire on the worker thread that detected the change. Ping requests
 * are throttled per server and handed to a separate pinger whose replies are stored on each
 * server.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using syneRia.Modules.RFactorUtil.Networking;
using syneRia.Modules.RFactorUtil.Exceptions;

namespace syneRia.Modules.RFactorUtil
{
	/// <summary>
	/// Summary description for RFactorUtil.
	/// </summary>
	public class RFactorUtil
	{
		/// <summary>
		/// Hashtable key for a server, equal when both address and port are equal, so a freshly
		/// built key finds the entry stored under an earlier instance; the hash XORs the two hashes
		/// to match that equality.
		/// </summary>
		private class ServerKey
		{
			public IPAddress IpAddress;
			public int Port;

			public ServerKey(IPAddress ipAddress, int port)
			{
				this.IpAddress = ipAddress;
				this.Port = port;
			}

			public override bool Equals(object obj)
			{
				ServerKey otherKey = (ServerKey) obj;
				return this.IpAddress.Equals(otherKey.IpAddress) && this.Port.Equals(otherKey.Port);
			}

			public override int GetHashCode()
			{
				return this.IpAddress.GetHashCode() ^ this.Port.GetHashCode();
			}
		}

		private const int dataTimeout = 1024;

		private const int defaultUpdateInterval = 120;
		private const int minimumUpdateInterval = 60;

		private const int rFactorMonitorInterval = 30;

		/// <summary>
		/// Don't ping a server more often than this interval (in milliseconds) !
		/// </summary>
		private const int _minimumTimeBetweenPings = 50000;

		/// <summary>
		/// Set by the update thread for the length of one fetch and read by Refresh and
		/// SuspendUpdates so they do not pulse the thread mid-fetch.
		/// </summary>
		private bool _fetchingRaceList = false;
		/// <summary>
		/// Forces one fetch even while updates are suspended, and keeps a one-shot update thread
		/// alive for exactly one pass when the periodic check is not running.
		/// </summary>
		private bool _manualRefreshRequested = false;
		/// <summary>
		/// Shared by the monitor thread and JoinServer so the started and stopped events fire only
		/// on a change of state.
		/// </summary>
		private bool _rFactorRunning = false;
		/// <summary>
		/// Both timestamps stay at DateTime.MinValue until the matching fetch first succeeds.
		/// </summary>
		private DateTime _latestServerListUpdateTime = DateTime.MinValue;
		private DateTime _lastestBuddiesUpdateTime = DateTime.MinValue;


		/// <summary>
		/// Backing delegates for the public events; the raise methods near the end of the class
		/// invoke them.
		/// </summary>
		private RFactorBuddyInfoEventHandler _rFactorBuddyInfoOnlineStatusChanged;
		private RFactorBuddyInfoEventHandler _rFactorBuddyInfoServerChanged;
		private RFactorBuddyInfoEventHandler _rFactorBuddyInfoNameChanged;
		private RFactorBuddyInfoEventHandler _rFactorBuddyInfoAdded;
		private RFactorBuddyInfoEventHandler _rFactorBuddyInfoRemoved;
		private RFactorServerInfoEventHandler _rFactorServerInfoAdded;
		private RFactorServerInfoEventHandler _rFactorServerInfoRemoved;
		private EventHandler _raceListFetchStarted;
		private RaceListFetchEndedEventHandler _raceListFetchEnded;
		private EventHandler _rFactorStarted;
		private EventHandler _rFactorStopped;


		/// <summary>
		/// Pinger that queues servers and reports each finished ping back through
		/// _pingServer_endPing; also used as the lock that serialises pingServers.
		/// </summary>
		private PingServers _pingServer;

		private RFactorServerInfoFilters _filters;

		private int _updateInterval;
		/// <summary>
		/// Buddies keyed by RegisteredName; duplicates by that name are refused in AddBuddy.
		/// </summary>
		private Hashtable _buddies;
		/// <summary>
		/// Servers keyed by ServerKey; offline entries stay here until their info reports itself
		/// obsolete.
		/// </summary>
		private Hashtable _servers;

		/// <summary>
		/// Plain lock objects the two worker threads wait on with a timeout; pulsing them ends the
		/// wait early.
		/// </summary>
		private object _monitorRFactorThreadLock;
		private object _autoRefreshThreadLock;

		/// <summary>
		/// Stored once so RemoveBuddy detaches exactly the delegates AddBuddy attached.
		/// </summary>
		private EventHandler buddyDisplayNameChanged;
		private EventHandler buddyRegisteredNameChanged;

		private bool _suspendUpdates = false;

		private bool _isRunning = false;

		/// <summary>
		/// EventHandler for a status change of a buddy.
		/// </summary>
		public event RFactorBuddyInfoEventHandler RFactorBuddyInfoOnlineStatusChanged
		{
			// Synchronized accessors lock this instance, so adding or removing a handler cannot
			// interleave with another change to the same delegate field.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_rFactorBuddyInfoOnlineStatusChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_rFactorBuddyInfoOnlineStatusChanged -= value;
			}
		}

		public event RFactorBuddyInfoEventHandler RFactorBuddyInfoServerChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_rFactorBuddyInfoServerChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_rFactorBuddyInfoServerChanged -= value;
			}
		}

		public event RFactorBuddyInfoEventHandler RFactorBuddyInfoNameChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_rFactorBuddyInfoNameChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_rFactorBuddyInfoNameChanged -= value;
			}
		}

		public event RFactorBuddyInfoEventHandler RFactorBuddyInfoAdded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_rFactorBuddyInfoAdded += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_rFactorBuddyInfoAdded -= value;
			}
		}

		public event RFactorBuddyInfoEventHandler RFactorBuddyInfoRemoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_rFactorBuddyInfoRemoved += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_rFactorBuddyInfoRemoved -= value;
			}
		}

		public event RFactorServerInfoEventHandler RFactorServerInfoAdded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_rFactorServerInfoAdded += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_rFactorServerInfoAdded -= value;
			}
		}

		public event RFactorServerInfoEventHandler RFactorServerInfoRemoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_rFactorServerInfoRemoved += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_rFactorServerInfoRemoved -= value;
			}
		}

		public event EventHandler RaceListFetchStarted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_raceListFetchStarted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_raceListFetchStarted -= value;
			}
		}

		public event RaceListFetchEndedEventHandler RaceListFetchEnded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_raceListFetchEnded += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_raceListFetchEnded -= value;
			}
		}

		public event EventHandler RFactorStarted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_rFactorStarted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_rFactorStarted -= value;
			}
		}

		public event EventHandler RFactorStopped
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_rFactorStopped += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_rFactorStopped -= value;
			}
		}

		/// <summary>
		/// Interval in seconds between automatic fetches; the update thread multiplies it by 1000
		/// for its wait.
		/// </summary>
		public int UpdateInterval
		{
			get
			{
				return _updateInterval;
			}

			set
			{
				// Values below the minimum are clamped rather than rejected, for example 30
				// becomes 60 and 90 stays 90.
				if(value >= minimumUpdateInterval)
					_updateInterval = value;
				else
					_updateInterval = minimumUpdateInterval;
			}
		}

		/// <summary>
		/// True between Start and Stop; it is also the loop condition of both worker threads.
		/// </summary>
		public bool PeriodicCheckRunning
		{
			get
			{
				return _isRunning;
			}
		}

		public DateTime LatestServerListUpdateTime
		{
			get
			{
				return _latestServerListUpdateTime;
			}
		}

		public DateTime LastestBuddiesUpdateTime
		{
			get
			{
				return _lastestBuddiesUpdateTime;
			}
		}

		public bool FetchingRaceList
		{
			get
			{
				return _fetchingRaceList;
			}
		}


		/// <summary>
		/// Suspending only blocks timed fetches; a manual Refresh still runs one fetch because
		/// updateThreadMethod checks _manualRefreshRequested too.
		/// </summary>
		public bool SuspendUpdates
		{
			get
			{
				return _suspendUpdates;
			}
			set
			{
				if( _suspendUpdates != value )
				{
					_suspendUpdates = value;

					// On resume, wake the waiting update thread so it fetches at once instead of
					// after the rest of its interval, unless a fetch is already running.
					if( !_suspendUpdates && !_fetchingRaceList )
					{		
						Monitor.Enter(_autoRefreshThreadLock);
						Monitor.Pulse(_autoRefreshThreadLock);
						Monitor.Exit(_autoRefreshThreadLock);
					}
				}
			}
		}


		/// <summary>
		/// The filters argument is dereferenced here, so it must not be null; the default interval
		/// is 120 seconds until UpdateInterval is set.
		/// </summary>
		public RFactorUtil( RFactorServerInfoFilters filters )
		{
			_buddies = new Hashtable();
			_servers = new Hashtable();

			_autoRefreshThreadLock = new Object();
			_monitorRFactorThreadLock = new Object();


			_updateInterval = defaultUpdateInterval;

			// Ping replies arrive on the pinger's callback and are stored on the server in
			// _pingServer_endPing.
			_pingServer = new PingServers();
			_pingServer.endPing += new EndPingEventHandler(_pingServer_endPing);

			_filters = filters;
			_filters.ActiveFilterUpdated += new EventHandler(_filter_FilterUpdated);

			buddyDisplayNameChanged = new EventHandler(buddy_DisplayNameChanged);
			buddyRegisteredNameChanged = new EventHandler(buddy_RegisteredNameChanged);
		}

		/// <summary>
		/// A second call while running does nothing, so at most one pair of worker threads is
		/// started per Start/Stop cycle.
		/// </summary>
		public void Start()
		{
			if(!_isRunning)
			{
				Trace.WriteLine("Starting autoRefresh", "RFactorUtil::Start()");

				_isRunning = true;

				Thread monitorRFactorThread = new Thread(new ThreadStart(monitorRFactorThreadMethod));
				monitorRFactorThread.Name = "syneRia.RFactorUtil.monitorRFactorThread";
				monitorRFactorThread.Start();

				Thread updateThread = new Thread(new ThreadStart(updateThreadMethod));
				updateThread.Name = "syneRia.RFactorUtil.periodicOnlineBuddiesCheckThread";
				updateThread.Start();
			}
		}

		/// <summary>
		/// The flag is cleared before the pulses so each woken thread sees it false and leaves its
		/// loop; the threads are not joined, so a fetch in progress finishes on its own.
		/// </summary>
		public void Stop()
		{
			_isRunning = false;

			_pingServer.stopPings();

			Monitor.Enter(_monitorRFactorThreadLock);
			Monitor.Pulse(_monitorRFactorThreadLock);
			Monitor.Exit(_monitorRFactorThreadLock);

			Monitor.Enter(_autoRefreshThreadLock);
			Monitor.Pulse(_autoRefreshThreadLock);
			Monitor.Exit(_autoRefreshThreadLock);
		}

		/// <summary>
		/// Keyed by RegisteredName; a null buddy or a name already present is ignored and raises no
		/// event.
		/// </summary>
		public void AddBuddy(RFactorBuddyInfo buddy)
		{
			if(buddy != null && !_buddies.ContainsKey(buddy.RegisteredName))
			{
				lock(_buddies)
				{
					_buddies.Add(buddy.RegisteredName, buddy);
				}
				buddy.DisplayNameChanged += buddyDisplayNameChanged;
				buddy.RegisteredNameChanged += buddyRegisteredNameChanged;

				onRFactorBuddyInfoAdded(new RFactorBuddyInfoEventArgs(buddy));
			}
		}

		/// <summary>
		/// Unknown or null buddies are ignored; otherwise the name handlers are detached and the
		/// removed event fires after the table update.
		/// </summary>
		public void RemoveBuddy(RFactorBuddyInfo buddy)
		{
			if(buddy != null && _buddies.ContainsKey(buddy.RegisteredName))
			{
				lock(_buddies)
				{
					_buddies.Remove(buddy.RegisteredName);
				}
				buddy.DisplayNameChanged -= buddyDisplayNameChanged;
				buddy.RegisteredNameChanged -= buddyRegisteredNameChanged;

				onRFactorBuddyInfoRemoved(new RFactorBuddyInfoEventArgs(buddy));
			}
		}

		/// <summary>
		/// Returns a snapshot array, so callers can iterate while the table changes.
		/// </summary>
		public RFactorBuddyInfo[] GetBuddyInfos()
		{
			lock(_buddies)
			{
				return (RFactorBuddyInfo[]) new ArrayList(_buddies.Values).ToArray(typeof(RFactorBuddyInfo));
			}
		}

		/// <summary>
		/// Copies the values under the lock, then drops offline servers outside it.
		/// </summary>
		public RFactorServerInfo[] GetServerInfos()
		{
			ArrayList retval;
			// The fetch thread adds and the UI thread removes servers.
			lock(_servers)
			{
				retval = new ArrayList(_servers.Values);
			}
			ArrayList removalIndexes = new ArrayList();
			for(int i=0; i<retval.Count; i++)
			{
				if(!((RFactorServerInfo) retval[i]).Online)
					removalIndexes.Add(i);
			}

			// Removing from the highest index down keeps the earlier recorded indexes valid;
			// offline entries at 1 and 3 are removed as 3, then 1.
			for(int i=removalIndexes.Count-1; i>=0; i--)
				retval.RemoveAt((int) removalIndexes[i]);

			return (RFactorServerInfo[]) retval.ToArray(typeof(RFactorServerInfo));
		}

		/// <summary>
		/// Unlike GetServerInfos, filtering runs while holding the lock, and a server is returned
		/// only if it is online and not filtered out.
		/// </summary>
		public RFactorServerInfo[] GetFilteredServerInfos()
		{
			ArrayList retval = new ArrayList();
			lock(_servers)
			{
				foreach( RFactorServerInfo si in _servers.Values)
				{
					if( !_filters.IsServerFiltered(si) && si.Online)
						retval.Add(si);
				}
			}
			return (RFactorServerInfo[]) retval.ToArray(typeof(RFactorServerInfo));

		}

		/// <summary>
		/// Three cases: running and idle pulses the waiting thread; running and mid-fetch does
		/// nothing; not running starts a one-shot update thread.
		/// </summary>
		public void Refresh()
		{
			if(_isRunning && !_fetchingRaceList)
			{
				// Set before the pulse so the woken thread fetches even when updates are
				// suspended.
				_manualRefreshRequested = true;
				Monitor.Enter(_autoRefreshThreadLock);
				Monitor.Pulse(_autoRefreshThreadLock);
				Monitor.Exit(_autoRefreshThreadLock);
			}
			else if(!_isRunning)
			{
				// With _isRunning false the new thread runs one pass, clears this flag, skips the
				// wait and exits.
				_manualRefreshRequested = true;
				Thread updateThread = new Thread(new ThreadStart(updateThreadMethod));
				updateThread.Name = "syneRia.RFactorUtil.periodicOnlineBuddiesCheckThread";
				updateThread.Start();
			}
		}

		public void JoinServer(RFactorServerInfo server)
		{
			if(server != null)
			{
				// Passworded servers are not launched; the user gets a notice box instead.
				if(server.Passworded)
				{
					MessageBox.Show("Servers with a password can't be joined from outside rFactor at the moment. ISI is aware of the issue and is working on a solution. For now you'll have to use the ingame browser for joining these games.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				JoinServer(server.Ip, server.Port);
			}
		}

		/// <summary>
		/// A null address or a port of zero or less is ignored.
		/// </summary>
		public void JoinServer(IPAddress ip, int port)
		{
			if(ip != null && port > 0)
				{
					try
					{
						Process proc = new Process();
						proc.StartInfo = new ProcessStartInfo("rfactor://" + ip.ToString() + ":" + port.ToString());
						proc.Start();
						// Marked running here so the monitor thread, on finding the process, does
						// not raise the started event a second time.
						_rFactorRunning = true;
						onRFactorStarted(new EventArgs());
					}
					catch(Exception e)
					{
						MessageBox.Show("An exception occured when trying to start rFactor. The rFactor protocol needs to be registered for this to work." + 
										Environment.NewLine + Environment.NewLine +
										"Exception:" + Environment.NewLine + 
										e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
		}

		public void PingServers(RFactorServerInfo[] servers)
		{
			pingServers(servers);
		}

		/// <summary>
		/// One fetch of the server list; runs on the update thread and any exception, including
		/// ParseException, propagates to updateThreadMethod.
		/// </summary>
		private void refreshServersInfo()
		{
			Hashtable actualServers = new Hashtable();

			TcpClient matchServer = new TcpClient(Constants.MatchUrl, Constants.MatchServersQueryPort);
			// Receive timeout of 5000 ms, so a stalled match server makes Read throw instead of
			// blocking the update thread forever.
			matchServer.ReceiveTimeout = 5000;

			try
			{
				NetworkStream stream = matchServer.GetStream();

				byte[] buffer = new byte[] {0xff, 0xff, 0x01, 0x00};			//First two byts: 0xff 0xff - don't ask why. Third byte: message type, 0x01 = games list. 0x02 = buddies list Fourth byte: ?? is a null terminator to the string in the NetStream.putString method - the same way I figured it for the other messages.

				stream.Write(buffer, 0, 4);

				//fetch first 4 bytes
				buffer = new byte[4];
				int readlength = 0;
				int offset = 0;
				// Loops until the requested remainder reaches zero; once offset is 4 the call asks
				// for 0 bytes, returns 0 and ends the loop, as does a closed stream.
				while( (readlength = stream.Read(buffer, offset, 4-offset)) > 0)
				{
					offset += readlength;
				}

				// Header: game count in the first two bytes and the length of each fixed-size game
				// record in the next two, both little-endian.
				if(offset == 4)
				{
					uint numberOfGames = readInverseUInt(buffer, 0, 2);
					uint lengthOfGameMessage = readInverseUInt(buffer, 2, 2);

					// One buffer of the record length is reused for every record.
					buffer = new byte[lengthOfGameMessage];

					for(int i=0; i<numberOfGames; i++)
					{
						offset = 0;
						// Same fill loop as the header: ends when the record is complete or the
						// stream closes short.
						while( (readlength = stream.Read(buffer, offset, (int) lengthOfGameMessage-offset)) > 0)
						{
							offset += readlength;
						}

						if( offset == lengthOfGameMessage )
						{
							// Record fields are read at fixed offsets from here on; skipped ranges
							// are bytes this parser does not use.
							offset = 11;

							//Get Host Info
							//End of host info (4 bytes) - 11 in our case = begin of server info
							IPAddress ip = IPAddress.Parse(buffer[offset] + "." + buffer[offset+1].ToString() + "." + buffer[offset+2].ToString() + "." + buffer[offset+3].ToString());
							// The address takes 4 bytes; the step of 8 also skips the next 4
							// bytes.
							offset += 8;
						
							//SERVER INFORMATION
							//port 
							int port = (int) readInverseUInt(buffer, offset, 2);
							offset += 2;

							int worldIndexKey = (int) readInverseUInt(buffer, offset, 2);
							offset += 2;

							string modName = readString(buffer, offset, 20);
							offset += 20;

							string gameName = readString(buffer, offset, 28);

							// A game whose name starts with testDummyHost and is a valid file name
							// has its raw record written to the working folder as that name plus
							// the first unused number and .dat, such as 1 then 2.
							if(gameName != null && gameName.StartsWith("testDummyHost" ) && gameName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
							{
								int nummer = 1;

								// Counts up from 1 until no file with that number exists;
								// CreateNew then throws if one appeared in between.
								for( ; new FileInfo(gameName + nummer.ToString() + ".dat").Exists; nummer++ );
								FileStream fs = new FileStream(gameName + nummer.ToString() + ".dat", FileMode.CreateNew);
								fs.Write(buffer, 0, (int) lengthOfGameMessage);
								fs.Close();
							}
							offset += 28;

							string trackName = readString(buffer, offset, 32);
							offset += 32;

							offset += 96;

							// Each set bit adds one aid; a mask of 1025 (1024 + 1) yields
							// AutoPitstop and TractionControl.
							uint engineOptionsMask = readInverseUInt(buffer, offset, 2);

							RFactorAids aids = RFactorAids.None;

							if((engineOptionsMask & 1024) > 0)
								aids = aids | RFactorAids.AutoPitstop;
							if((engineOptionsMask & 512) > 0)
								aids = aids | RFactorAids.SpinRecovery;
							if((engineOptionsMask & 256) > 0)
								aids = aids | RFactorAids.BrakingHelp;
							if((engineOptionsMask & 128) > 0)
								aids = aids | RFactorAids.SteeringHelp;
							if((engineOptionsMask & 64) > 0)
								aids = aids | RFactorAids.OppositeLock;
							if((engineOptionsMask & 32) > 0)
								aids = aids | RFactorAids.Invulnerability;
							if((engineOptionsMask & 16) > 0)
								aids = aids | RFactorAids.AutoClutch;
							if((engineOptionsMask & 8) > 0)
								aids = aids | RFactorAids.AutoShift;
							if((engineOptionsMask & 4) > 0)
								aids = aids | RFactorAids.StabilityControl;
							if((engineOptionsMask & 2) > 0)
								aids = aids | RFactorAids.AntiLockBraking;
							if((engineOptionsMask & 1) > 0)
								aids = aids | RFactorAids.TractionControl; //Muss nicht TC sein

							offset += 2;

							//Globale Ping, why does the server know this at all??
							int globalPing = (int) readInverseUInt(buffer, offset, 2);
							// A reported value of 0 is stored as -1.
							if(globalPing == 0)
								globalPing = -1;
							// Steps over the 2 bytes just read plus 2 more.
							offset += 4;

							//Anzahl Spieler
							int numberOfPlayers = buffer[offset++];

							//Max Players
							int numberOfMaxPlayers = buffer[offset++];

							//Anzahl AI
							int numberOfAI = buffer[offset++];

							// One byte carries both the session in its high four bits and flags in
							// its low bits.
							byte sessionSetup = buffer[offset++];
							//New in RF-Version 08.05.07: Higher bits shows racecast status
							byte racecastStatus = (byte) (sessionSetup >> 4);
							RFactorSession session;

							// High nibble to session: 1 Practice, 5 Qualify, 6 Warmup, 7 Race,
							// anything else Unknown; a byte of 0x76 gives 7, so Race.
							switch (racecastStatus)
							{
								case 1:
									session = RFactorSession.Practice;
									break;
								case 5:
									session = RFactorSession.Qualify;
									break;
								case 6:
									session = RFactorSession.Warmup;
									break;
								case 7:
									session = RFactorSession.Race;
									break;
								default:
									session = RFactorSession.Unknown;
									break;
							}

							// Bit 2 marks a password and bit 4 racecast; for 0x76 both are set.
							bool passworded = (sessionSetup & 2) > 0;
							bool racecast = (sessionSetup & 4) > 0;

							offset += 2;

							string carFilterClassesString = readString(buffer, offset, 400);

							// Moves past the 400-byte class string plus 4 more bytes.
							offset += 404;

							//Time left and Laps left (GreenFlagTime < Time less than green flag time == time left; GreenFlag Time > Time less than green flagg time = laps left) packet 2nd last/last entry.
							int timeLeft = (int)readInverseUInt(buffer, offset, 2);
							offset+=2;
							// Decoded by read2ByteInverseFloatToInt from the next two bytes.
							int lapsLeft = read2ByteInverseFloatToInt(buffer, offset);

							// The class string is split on | into its parts.
							string[] carFilterClasses = getCarFilterClasses(carFilterClassesString);

							ServerKey key = new ServerKey(ip, port);

							RFactorServerInfo info;
							// An existing entry is updated in place so references held elsewhere,
							// such as by buddies, see the new values.
							if(_servers.ContainsKey(key))
							{
								info = (RFactorServerInfo) _servers[key];
							}
							else
							{
								info = new RFactorServerInfo(ip, port, worldIndexKey);
								info.ObjectObsoleteChanged += new EventHandler(serverInfo_ObjectObsoleteChanged);
							}
						
							info.LastRefresh = DateTime.Now;
							// Records the server as seen in this reply; a second record with the
							// same address and port throws here and aborts the fetch.
							actualServers.Add(key, null);

							info.ModName = modName;
							info.GameName = gameName;
							info.TrackName = trackName;
							info.NumberOfPlayers = numberOfPlayers;
							info.NumberOfAi = numberOfAI;
							info.MaximumNumberOfPlayers = numberOfMaxPlayers;
							info.SetCarFilterClasses(carFilterClasses);
							info.Passworded = passworded;
							info.TimeLeft = timeLeft;
							info.LapsLeft = lapsLeft;

							info.Session = session;
							info.Racecast = racecast;
							info.GlobalPing = globalPing;
							info.Aids = aids;

							// A new server is added under the lock and announced; a known server
							// that was offline is announced again as added.
							if(!_servers.ContainsKey(key))
							{
								lock(_servers)
								{
									_servers.Add(key, info);
								}
								onRFactorServerInfoAdded(new RFactorServerInfoEventArgs(info));
							}
							else if(!info.Online)
							{
								info.Online = true;
								onRFactorServerInfoAdded(new RFactorServerInfoEventArgs(info));
							}

							info.Online = true;
						}
						else
						{
							throw new ParseException("Data returned from match server doesn't seem valid - couldn't retrieve all server data.");
						}
					}
				}
				else
				{
					throw new ParseException("Data returned from match server doesn't seem valid - couldn't retrieve the initial 4 bytes.");
				}

				// Any server that was online but absent from this reply is marked offline and
				// announced as removed; its entry stays in _servers.
				ArrayList serverInfosToRemove = new ArrayList();
				lock(_servers)
				{
					foreach(RFactorServerInfo info in _servers.Values)
					{
						if(info.Online && !actualServers.ContainsKey(new ServerKey(info.Ip, info.Port)))
							serverInfosToRemove.Add(info);
					}
				}

				foreach(RFactorServerInfo info in serverInfosToRemove)
				{
					info.LastRefresh = DateTime.Now;
					info.Online = false;
					onRFactorServerInfoRemoved(new RFactorServerInfoEventArgs(info));
				}

			}
			finally
			{
				matchServer.Close();
			}
		}

		/// <summary>
		/// Splits on | and ignores text before the first bar: "|GT|F1" gives GT and F1, "||A" gives
		/// an empty string and A, and a trailing bar adds nothing.
		/// </summary>
		private string[] getCarFilterClasses(string carFilterClassesString)
		{
			ArrayList carFilterClasses = new ArrayList();

			int index = carFilterClassesString.IndexOf("|", 0);
			while(index != -1)
			{
				int endIndex = carFilterClassesString.IndexOf("|", index+1);
				string s = null;

				if(endIndex != -1)
				{
					s = carFilterClassesString.Substring(index+1, endIndex - (index + 1));
				}
				else if(carFilterClassesString.Length > (index+1))
				{
					s = carFilterClassesString.Substring(index + 1);
				}

				if(s != null)
					carFilterClasses.Add(s);

				index = endIndex;
			}

			return (string[]) carFilterClasses.ToArray(typeof(string));
		}

		/// <summary>
		/// Asks the match server where each buddy is; the reply for every buddy is collected first
		/// and applied only after the connection is closed.
		/// </summary>
		private void refreshBuddiesInfo()
		{
			TcpClient matchServer = new TcpClient(Constants.MatchUrl, Constants.MatchBuddyQueryPort);

			Hashtable actualBuddies = new Hashtable();

			try
			{
				NetworkStream stream = matchServer.GetStream();

				try
				{
					// A copy, as the UI thread adds and removes buddies meanwhile.
					RFactorBuddyInfo[] buddies = GetBuddyInfos();
					// The count and every name length are sent as single bytes, followed by each
					// name.
					stream.WriteByte((byte) buddies.Length);

					int buddyIndex=0;
					foreach(RFactorBuddyInfo buddy in buddies)
					{
						// Each name character is cast to one byte and a zero byte ends it, so the
						// length sent is the name length plus one.
						stream.WriteByte((byte) (buddy.RegisteredName.Length + 1));		//Write the length of the next package => NetStream::putString()	where NetStream::buf is the buffer sent
						byte[] buffer = new byte[buddy.RegisteredName.Length + 1];		//buffer that will be send by the network stream channel (TCP)
						for(int i=0; i<buddy.RegisteredName.Length; i++)
							buffer[i] = (byte) buddy.RegisteredName[i];
						buffer[buffer.Length-1] = (byte) 0;								//So this is why there's a +1 somewhere above...NetStream::putString writes a 0 at the end. So rfpow needs to know where the end of a string is...
						stream.Write(buffer, 0, buffer.Length);

						buffer = new byte[6];
						int readlength = 0;
						int offset = 0;
						// Reads a 6-byte reply per buddy; the loop stops when one read returns all
						// 6, when the remainder is filled, or when the stream closes.
						while( readlength != 6 && (readlength = stream.Read(buffer, offset, 6-offset)) > 0)
						{
							offset += readlength;
						}

						// A short reply throws, so no buddy from this fetch is updated.
						if( offset == 6 )
						{
							actualBuddies.Add(buddy, buffer);
						}
						else
						{
							throw new ParseException("Data returned from match server doesn't seem valid - couldn't retrieve buddy data.");
						}

						buddyIndex++;
					}
				}
				finally
				{
					stream.Close();
				}
			}
			finally
			{
				matchServer.Close();
			}

			// Reply layout: four address bytes then a little-endian port; an all-zero address
			// means the buddy is offline.
			foreach(RFactorBuddyInfo buddy in actualBuddies.Keys)
			{
				bool oldOnlineStatus = buddy.IsOnline;
				RFactorServerInfo oldRFactorInfo = buddy.Server;

				byte[] buffer = (byte[]) actualBuddies[buddy];
				{
					if(buffer[0] != 0 || buffer[1] != 0 || buffer[2] != 0 || buffer[3] != 0)
					{
						IPAddress ip = IPAddress.Parse(buffer[0] + "." + buffer[1] + "." + buffer[2] + "." + buffer[3]);
						int port = (int) readInverseUInt(buffer, 4, 2);

						// Only when the address or port differs is the server re-resolved; a
						// server not in _servers leaves Server null and keeps the raw address and
						// port instead.
						if(buddy.Server == null || buddy.Server.Ip != ip || buddy.Server.Port != port)
						{
							ServerKey key = new ServerKey(ip, port);
							if(_servers.ContainsKey(key))
							{
								buddy.Server = (RFactorServerInfo) _servers[key];
							}
							else
							{
								buddy.Server = null;
								buddy.ServerIp = ip;
								buddy.ServerPort = port;
							}
						}

						buddy.IsOnline = true;
					}
					else
					{
						buddy.Server = null;
						buddy.IsOnline = false;
					}

					// Events fire only when the state read before this update differs from the
					// state after it.
					if(oldOnlineStatus != buddy.IsOnline)
						onRFactorBuddyInfoOnlineStatusChanged(new RFactorBuddyInfoEventArgs(buddy));

					if(oldRFactorInfo != buddy.Server)
						onRFactorBuddyInfoServerChanged(new RFactorBuddyInfoEventArgs(buddy));
				}
			}
		}
		/// <summary>
		/// Reads bytes as characters until a zero byte, maxLength characters or the array end;
		/// returns null when index is past the array or the first byte is zero.
		/// </summary>
		private string readString(byte[] array, int index, int maxLength)
		{
			if(array.Length <= index)
				return null;

			if(array[index] != 0x00)
			{
				StringBuilder retval = new StringBuilder(maxLength);
				while(retval.Length < maxLength && array.Length > index && array[index] != 0)
				{
					// Each byte becomes the char with the same code, so values above 127 map to
					// the first 256 Unicode code points.
					retval.Append((char) array[index]);
					index++;
				}

				return retval.ToString();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Combines length bytes in little-endian order: bytes 0x34, 0x12 give 0x1234, which is
		/// 4660.
		/// </summary>
		private uint readInverseUInt(byte[] array, int index, int length)
		{
			if(array.Length >= index + length)
			{
				uint retval = 0;
				uint multiplicant = 1;

				for(int i=index; i<index+length; i++)
				{
					retval = retval + array[i]*multiplicant;
					multiplicant = multiplicant * 256;
				}

				return retval;
			}
			else
			{
				// Out-of-range reads return uint.MaxValue instead of throwing.
				return uint.MaxValue;
			}
		}

		/// <summary>
		/// Builds the value from the high nibble of the first byte plus 16 times the second byte:
		/// 0x30 and 0x02 give 3 + 32 = 35; a high nibble of 15 with a second byte of 255 gives -1.
		/// </summary>
		private int read2ByteInverseFloatToInt(byte[] array, int index)
		{
			if(array.Length >= index + 1)
			{
				if((array[index] >> 4) == 15 && array[index + 1] == 255)
					return -1;
				int retval = 0;
				retval = (array[index+1])*16;
				retval += array[index] >> 4;
				return retval;
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// Body of the periodic thread and of the one-shot thread started by Refresh.
		/// </summary>
		private void updateThreadMethod()
		{
			// The one-shot thread survives one pass because _manualRefreshRequested is true on
			// entry and is cleared inside the fetch.
			while(_isRunning || _manualRefreshRequested)
			{
				if(!_fetchingRaceList)
				{
					if(!_suspendUpdates || _manualRefreshRequested)
					{
						_fetchingRaceList = true;
						_manualRefreshRequested = false;
						onRaceListFetchStarted(new EventArgs());

						bool fetchedGames = false;
						Exception serversException = null;
						bool fetchedBuddies = false;
						Exception buddiesException = null;

						// Servers are fetched first so the buddy pass can resolve buddy servers
						// against the updated table; each half catches its own failure so one does
						// not block the other.
						try
						{
							refreshServersInfo();
							_latestServerListUpdateTime = DateTime.Now;
							fetchedGames = true;
						}
						catch(Exception ex)
						{
							serversException = ex;
						}

						try
						{
							refreshBuddiesInfo();
							_lastestBuddiesUpdateTime = DateTime.Now;
							fetchedBuddies = true;
						}
						catch(Exception ex)
						{
							buddiesException = ex;
						}

						// Cleared before the ended event so handlers calling Refresh are not
						// ignored.
						_fetchingRaceList = false;
						onRaceListFetchEnded(new RaceListFetchEndedEventArgs(fetchedGames, fetchedBuddies, serversException, buddiesException));
					}
				}

				if(_isRunning)
				{
					Monitor.Enter(_autoRefreshThreadLock);
					// Waits interval times 1000 ms, 120000 ms by default, or less if Refresh, Stop
					// or SuspendUpdates pulses the lock.
					Monitor.Wait(_autoRefreshThreadLock, _updateInterval * 1000);
					Monitor.Exit(_autoRefreshThreadLock);
				}
			}
		}

		/// <summary>
		/// Queues each server at most once per _minimumTimeBetweenPings; a server pinged 30 s ago
		/// is skipped, one pinged 51 s ago is queued.
		/// </summary>
		private void pingServers(RFactorServerInfo[] servers)
		{
			foreach(RFactorServerInfo server in servers)
			{
				lock(_pingServer)
				{
					if(server.LocalPingInfo.LatestPingTimeStamp == DateTime.MinValue || DateTime.Now > server.LocalPingInfo.LatestPingTimeStamp.AddMilliseconds(_minimumTimeBetweenPings))
					{
						// The timestamp is set when the ping is queued, not when it returns, so a
						// ping that never answers still holds the server back for the full
						// interval.
						server.LocalPingInfo.LatestPingTimeStamp = DateTime.Now;
						_pingServer.AddServer(server);
					}
				}
			}
		}

		/// <summary>
		/// Polls the process list every 30 seconds and raises started or stopped only on a change.
		/// </summary>
		private void monitorRFactorThreadMethod()
		{
			while(_isRunning)
			{
				// Matches processes by the name rFactor, without the .exe extension.
				Process[] rFactorProcesses = Process.GetProcessesByName("rFactor");
				if(rFactorProcesses.Length > 0 && !_rFactorRunning)
				{
					_rFactorRunning = true;
					onRFactorStarted(new EventArgs());
				}
				else if(rFactorProcesses.Length == 0 && _rFactorRunning)
				{
					_rFactorRunning = false;
					onRFactorStopped(new EventArgs());
				}

				if(_isRunning)
				{
					Monitor.Enter(_monitorRFactorThreadLock);
					Monitor.Wait(_monitorRFactorThreadLock, rFactorMonitorInterval * 1000);
					Monitor.Exit(_monitorRFactorThreadLock);
				}
			}
		}


		/// <summary>
		/// Same little-endian composition as readInverseUInt but into an int and without a range
		/// check.
		/// </summary>
		private static int readInverseValue(byte[] buffer, int offset, int length)
		{
			int retval = 0;
			int multiplicant = 1;

			for(int i=0; i<length; i++)
			{
				retval += buffer[offset + i]  * multiplicant;
				multiplicant = multiplicant * 256;
			}

			return retval;
		}

		/// <summary>
		/// Each raise method invokes handlers on the calling thread, which for fetch and monitor
		/// events is a worker thread, not the UI thread.
		/// </summary>
		protected void onRFactorBuddyInfoOnlineStatusChanged(RFactorBuddyInfoEventArgs e)
		{
			if(_rFactorBuddyInfoOnlineStatusChanged != null)
				_rFactorBuddyInfoOnlineStatusChanged(this, e);
		}

		protected void onRFactorBuddyInfoNameChanged(RFactorBuddyInfoEventArgs e)
		{
			if(_rFactorBuddyInfoNameChanged != null)
				_rFactorBuddyInfoNameChanged(this, e);
		}

		protected void onRFactorBuddyInfoAdded(RFactorBuddyInfoEventArgs e)
		{
			if(_rFactorBuddyInfoAdded != null)
				_rFactorBuddyInfoAdded(this, e);
		}

		protected void onRFactorBuddyInfoRemoved(RFactorBuddyInfoEventArgs e)
		{
			if(_rFactorBuddyInfoRemoved != null)
				_rFactorBuddyInfoRemoved(this, e);
		}

		protected void onRFactorServerInfoAdded(RFactorServerInfoEventArgs e)
		{
			if(_rFactorServerInfoAdded != null)
				_rFactorServerInfoAdded(this, e);
		}

		protected void onRFactorServerInfoRemoved(RFactorServerInfoEventArgs e)
		{
			if(_rFactorServerInfoRemoved != null)
				_rFactorServerInfoRemoved(this, e);
		}

		protected void onRFactorBuddyInfoServerChanged(RFactorBuddyInfoEventArgs e)
		{
			if(_rFactorBuddyInfoServerChanged != null)
				_rFactorBuddyInfoServerChanged(this, e);
		}

		protected void onRaceListFetchStarted(EventArgs e)
		{
			if(_raceListFetchStarted != null)
				_raceListFetchStarted(this, e);
		}

		protected void onRaceListFetchEnded(RaceListFetchEndedEventArgs e)
		{
			if(_raceListFetchEnded != null)
				_raceListFetchEnded(this, e);
		}

		protected void onRFactorStarted(EventArgs e)
		{
			if(_rFactorStarted != null)
				_rFactorStarted(this, e);
		}

		protected void onRFactorStopped(EventArgs e)
		{
			if(_rFactorStopped != null)
				_rFactorStopped(this, e);
		}

		/// <summary>
		/// Both name changes are reported through the single name-changed event.
		/// </summary>
		private void buddy_DisplayNameChanged(object sender, EventArgs e)
		{
			onRFactorBuddyInfoNameChanged(new RFactorBuddyInfoEventArgs((RFactorBuddyInfo) sender));
		}

		private void buddy_RegisteredNameChanged(object sender, EventArgs e)
		{
			onRFactorBuddyInfoNameChanged(new RFactorBuddyInfoEventArgs((RFactorBuddyInfo) sender));
		}

		/// <summary>
		/// Drops the server from the table once it reports itself obsolete; the key is rebuilt from
		/// its address and port.
		/// </summary>
		private void serverInfo_ObjectObsoleteChanged(object sender, EventArgs e)
		{
			RFactorServerInfo info = (RFactorServerInfo) sender;

			if(info.ObjectObsolete)
			{
				lock(_servers)
				{
					_servers.Remove(new ServerKey(info.Ip, info.Port));
				}
			}
		}

		/// <summary>
		/// Only successful pings are recorded on the server.
		/// </summary>
		private void _pingServer_endPing(object sender, NewPingEventArgs args)
		{
			if(args.ping.status == PingStatus.OK)
			{
				args.server.AddLocalPing(args.ping.ping);
			}
		}
		/// <summary>
		/// Does nothing on a filter change; GetFilteredServerInfos reads the filters at call time.
		/// </summary>
		private void _filter_FilterUpdated(object sender, EventArgs e)
		{
		}
	}
}
