using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;

using syneRia.Modules.LfsUtil.Exceptions;

namespace syneRia.Modules.LfsUtil
{
	/// <summary>
	/// Keeps buddies and servers keyed by name, and runs two background threads. One fetches the
	/// host list every UpdateInterval seconds. The other polls for the LFS process every
	/// lfsMonitorInterval seconds. Events are raised on those threads, not on the UI thread.
	/// </summary>
	public class LfsUtil
	{
		private const int defaultUpdateInterval = 120;
		private const int lfsMonitorInterval = 60;

		public event LfsBuddyInfoEventHandler LfsBuddyInfoOnlineStatusChanged;
		public event LfsBuddyInfoEventHandler LfsBuddyInfoNameChanged;
		public event LfsBuddyInfoEventHandler LfsBuddyInfoAdded;
		public event LfsBuddyInfoEventHandler LfsBuddyInfoRemoved;

		public event LfsServerInfoEventHandler LfsServerInfoAdded;
		public event LfsServerInfoEventHandler LfsServerInfoRemoved;

		public event EventHandler LfsStarted;
		public event EventHandler LfsStopped;

		public event EventHandler RaceListFetchStarted;
		public event RaceListFetchEndedEventHandler RaceListFetchEnded;

		private bool _fetchingRaceList = false;
		private bool _manualRefreshRequested = false;
		private bool _lfsRunning = false;

		private int _updateInterval;
		private DateTime _latestUpdateTime = DateTime.MinValue;

		private Hashtable _buddies;
		private Hashtable _servers;

		private bool _suspendUpdates = false;

		private object _monitorLfsThreadLock;
		private object _autoRefreshThreadLock;

		private bool _isRunning = false;

		public int UpdateInterval
		{
			get
			{
				return _updateInterval;
			}
			set
			{	// if you don't want auto refresh, set SuspendUpdates to true
				// Negative values are ignored, and the previous interval is kept.
				if(value >= 0)
				{
					_updateInterval = value;
				}
			}
		}

		public bool PeriodicCheckRunning
		{
			get
			{
				return _isRunning;
			}
		}

		public DateTime LatestUpdateTime
		{
			get
			{
				return _latestUpdateTime;
			}
		}

		public bool SuspendUpdates
		{
			get
			{
				return _suspendUpdates;
			}
			set
			{
				if(_suspendUpdates != value)
				{
					_suspendUpdates = value;
					if(_suspendUpdates == false && _fetchingRaceList == false)
					{
						// Wakes the update thread so it fetches now instead of waiting out the
						// rest of the interval.
						Monitor.Enter(_autoRefreshThreadLock);
						Monitor.Pulse(_autoRefreshThreadLock);
						Monitor.Exit(_autoRefreshThreadLock);
					}
				}
			}
		}

		public LfsUtil()
		{
			// initialize
			_buddies = new Hashtable();
			_servers = new Hashtable();
			_autoRefreshThreadLock = false;
			_monitorLfsThreadLock = false;
			_updateInterval = defaultUpdateInterval;

			// defaults
			_updateInterval = defaultUpdateInterval;

			// delegate that need to be created only once
			buddyDisplayNameChanged = new EventHandler(buddy_DisplayNameChanged);
			buddyRegisteredNameChanged = new EventHandler(buddy_RegisteredNameChanged);
		}

		public void Start()
		{
			if(_isRunning == false)
			{
				_isRunning = true;

				Thread monitorLfsThread = new Thread(new ThreadStart(monitorLfsThreadMethod));
				monitorLfsThread.Name = "syneRia.LfsUtil.monitorLfsThread";
				monitorLfsThread.Start();

				Thread periodicOnlineBuddiesCheckThread = new Thread(new ThreadStart(updateThreadMethod));
				periodicOnlineBuddiesCheckThread.Name = "syneRia.LfsUtil.periodicOnlineBuddiesCheckThread";
				periodicOnlineBuddiesCheckThread.Start();
			}
		}

		public void Stop()
		{
			// Cleared before pulsing, so each woken thread sees the flag and leaves its loop.
			_isRunning = false;

			// pulse any sleeping thread
			Monitor.Enter(_monitorLfsThreadLock);
			Monitor.Pulse(_monitorLfsThreadLock);
			Monitor.Exit(_monitorLfsThreadLock);

			// pulse any sleeping thread
			Monitor.Enter(_autoRefreshThreadLock);
			Monitor.Pulse(_autoRefreshThreadLock);
			Monitor.Exit(_autoRefreshThreadLock);
		}

		public void AddBuddy(LfsBuddyInfo buddy)
		{
			// Keyed by RegisteredName at the time of adding, and duplicates are ignored. The
			// name-changed handlers only raise an event; they do not re-key the table.
			if(buddy != null
				&& _buddies.ContainsKey(buddy.RegisteredName) == false)
			{
				lock(_buddies)
				{
					_buddies.Add(buddy.RegisteredName, buddy);
				}

				buddy.DisplayNameChanged += buddyDisplayNameChanged;
				buddy.RegisteredNameChanged += buddyRegisteredNameChanged;

				this.onLfsBuddyInfoAdded(new LfsBuddyInfoEventArgs(buddy));

				// check if already online
				LfsServerInfo server = getBuddyServer(buddy);
				// Online status here comes from the servers of the last fetch, not from a new
				// request.
				if(server != null)
				{
					buddy.IsOnline = true;
					buddy.Server = server;
					this.onLfsBuddyInfoOnlineStatusChanged(new LfsBuddyInfoEventArgs(buddy));
				}
			}
		}

		public void RemoveBuddy(LfsBuddyInfo buddy)
		{
			if(buddy != null
				&& _buddies.ContainsKey(buddy.RegisteredName) == true)
			{
				lock(_buddies)
				{
					_buddies.Remove(buddy.RegisteredName);
				}

				buddy.DisplayNameChanged -= buddyDisplayNameChanged;
				buddy.RegisteredNameChanged -= buddyRegisteredNameChanged;

				this.onLfsBuddyInfoRemoved(new LfsBuddyInfoEventArgs(buddy));
			}
		}

		public LfsBuddyInfo[] GetBuddyInfos()
		{
			// A snapshot array, taken under the table's lock, so callers can enumerate it while
			// another thread adds or removes buddies.
			lock(_buddies)
			{
				return (LfsBuddyInfo[])(new ArrayList(_buddies.Values)).ToArray(typeof(LfsBuddyInfo));
			}
		}

		public LfsServerInfo[] GetServerInfos()
		{
			// return a copy because server infos can be removed from the Hashtable
			ArrayList list;
			lock(_servers)
			{
				list = new ArrayList(_servers.Values);
			}
			// Offline servers stay in _servers until they are marked obsolete, so they are
			// filtered out here.
			ArrayList indicesToRemove = new ArrayList();

			for(int i=0; i<list.Count; i++)
			{
				if(((LfsServerInfo)list[i]).Online == false)
				{
					indicesToRemove.Add(i);
				}
			}

			// Removing from the highest index first keeps the remaining stored indices valid.
			for(int i=indicesToRemove.Count-1;i>=0;i--)
			{	// go in reverse order
				list.RemoveAt((int)indicesToRemove[i]);
			}

			return (LfsServerInfo[])list.ToArray(typeof(LfsServerInfo));
		}

		public void Refresh()
		{
			// Requests made while a fetch is in progress are ignored.
			if(_isRunning == true && _fetchingRaceList == false)
			{
				_manualRefreshRequested = true;
				Monitor.Enter(_autoRefreshThreadLock);
				Monitor.Pulse(_autoRefreshThreadLock);
				Monitor.Exit(_autoRefreshThreadLock);
			}
			else if(_isRunning == false && _fetchingRaceList == false)
			{
				// When not running, a short-lived thread does one fetch and then exits.
				_manualRefreshRequested = true;
				Thread periodicOnlineBuddiesCheckThread = new Thread(new ThreadStart(updateThreadMethod));
				periodicOnlineBuddiesCheckThread.Name = "syneRia.LfsUtil.periodicOnlineBuddiesCheckThread";
				periodicOnlineBuddiesCheckThread.Start();
			}
		}

		/// <summary>
		/// Join LFS by starting a new LFS process
		/// </summary>
		/// <param name="server"></param>
		public void JoinServer(LfsServerInfo server)
		{
			if(server != null)
			{
				try
				{
					Process.Start("lfs://|" + server.Name + "|" + (((int)server.Rules & (int)LfsRules.Private) > 0 ? "1" : "0") + "|" + (server.Type == LfsServerType.S2 ? "S2" : "S1") + "|");
					// Set here so the monitor thread does not raise LfsStarted again when it finds
					// the process.
					_lfsRunning = true;
					onLfsStarted(new EventArgs());
				}
				catch(Exception ex)
				{
					MessageBox.Show("An exception occured when trying to start LFS. "
											+ "The LFS protocol needs to be registered "
											+ "for this to work. The program \"LFSJoin\" "
											+ "takes care of this, which you can find at "
											+ "http://www.liveforspeed.net/file_lfs.php?name=LFSJoin.zip."
											+ Environment.NewLine + Environment.NewLine
											+ "Exception:" + Environment.NewLine
											+ ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Check if a buddy is on any server
		/// </summary>
		/// <param name="buddy"></param>
		/// <returns></returns>
		private LfsServerInfo getBuddyServer(LfsBuddyInfo buddy)
		{	// we don't use Hashtable here because we want to the buddy's server info set in the info of that buddy
			// The update thread adds and removes servers meanwhile, so the table is looked through
			// under its lock.
			lock(_servers)
			{
				foreach(LfsServerInfo server in _servers.Values)
				{
					if(server.Online == true)
					{
						string[] racers = server.GetRacers();
						for(int i=0; i<racers.Length; i++)
						{
							if(racers[i].Equals(buddy.RegisteredName) == true)
							{
								return server;
							}
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Fetch hosts file and update information
		/// </summary>
		private void refreshBuddiesInfo()
		{
			BinaryReader reader = getHostsFile();			
			
			Hashtable serversInfoSpecialBuddies = new Hashtable();
			foreach(LfsBuddyInfo buddy in GetBuddyInfos())
			{	// copy buddies into new Hashtable with all their IsOnline values set to false
				// Every copy starts offline, so only buddies seen in this fetch end up online.
				// Comparing these copies with the live objects afterwards detects status changes.
				serversInfoSpecialBuddies.Add(buddy.RegisteredName, new LfsBuddyInfo(buddy.RegisteredName, buddy.DisplayName));
			}

			Hashtable currentServers = new Hashtable();

			try
			{
				byte[] serverNameBuffer;
				// Each record is a 32-byte zero-padded server name, 20 bytes of server info, one
				// racer-count byte, then that many 24-byte racer names. The loop ends when fewer
				// than 32 bytes remain, so a short trailing chunk ends the list without an error.
				while((serverNameBuffer = reader.ReadBytes(32)).Length == 32)
				{
					// possible exceptions
					// End of Stream when server name has been read but not the 20 bytes of server info following the name
					StringBuilder serverName = new StringBuilder(32);
					foreach(byte b in serverNameBuffer)
					{
						if(b == 0) {break;}

						serverName.Append((char)b);
					}
					if(serverName.Length == 0)
					{
						throw new ParseException("Server name length = 0");
					}

					// the stats page returns this text instead of the list when it is fetched again too quickly
					string serverNameValue = serverName.ToString();
					// The name field holds at most 32 characters, so the server's text message
					// arrives cut to exactly these 32 characters.
					if(serverNameValue.Equals("can't reload this page that quic") == true)
					{
						throw new ParseException("Can't reload this info again that quickly.");
					}

					// Find corresponding LfsServerInfo object, or create new one
					LfsServerInfo serverInfo;
					if(_servers.ContainsKey(serverNameValue))
					{
						serverInfo = (LfsServerInfo)_servers[serverNameValue];
					}
					else
					{
						serverInfo = new LfsServerInfo(serverNameValue);
						serverInfo.ObjectObsoleteChanged += new EventHandler(serverInfo_ObjectObsoleteChanged);
					}
					serverInfo.LastRefresh = DateTime.Now;

					// Hashtable.Add throws if the same server name appears twice in one list. That
					// aborts the whole refresh, which is then reported through RaceListFetchEnded
					// as a failure.
					currentServers.Add(serverInfo.Name, null);

					// "base url"
					byte[] serverInfoBuffer = reader.ReadBytes(20);
					if(serverInfoBuffer.Length != 20)
					{
						throw new ParseException("Unexpected end of stream");
					}

					serverInfo.Type = EnumUtil.IntToLfsServerType(serverInfoBuffer[0]);
					// For example, a byte of 56 becomes version 5.6.
					serverInfo.VersionNumber = (((float)serverInfoBuffer[1])/10);
					serverInfo.VersionLetter = (char)serverInfoBuffer[2];
					serverInfo.TestId = serverInfoBuffer[3];
					serverInfo.Track = LfsTrackInfo.FromRawData(serverInfoBuffer[4],	// track
																					  serverInfoBuffer[5],	// major version
																					  serverInfoBuffer[6] == 1 ? LfsTrackDirection.Reversed : LfsTrackDirection.Normal);	// direction
					serverInfo.MaximumPlayers = serverInfoBuffer[7];

					// Bytes are least significant first. For example, 01 02 00 00 gives 1 + 2*256
					// = 513.
					int allowedCarsValue = readInverseValue(serverInfoBuffer, 8, 4);
					serverInfo.AllowedCars = (LfsCars)allowedCarsValue;

					int rulesValue = readInverseValue(serverInfoBuffer, 12, 4);
					serverInfo.Rules = (LfsRules)rulesValue;

					int raceLengthValue = (int)(serverInfoBuffer[16]);
					// Worked values: 50 gives 50 laps, 105 gives 100+5*10 = 150 laps, 190 gives
					// 1000 laps, and 200 gives a time length of 10. Values above 238 match no
					// branch, so RaceLength and RaceLengthMode keep whatever the previous refresh
					// set.
					if(raceLengthValue <= 100)			// RG_LAPS [0,100]
					{
						serverInfo.RaceLength = raceLengthValue;
						serverInfo.RaceLengthMode = LfsRaceLengthMode.ByLaps;
					}
					else if(raceLengthValue > 100 && raceLengthValue <= 190)		// RG_LAPS [101, 190]
					{
						serverInfo.RaceLength = 100 + (raceLengthValue-100)*10;
						serverInfo.RaceLengthMode = LfsRaceLengthMode.ByLaps;
					}
					else if(raceLengthValue > 190 && raceLengthValue <= 238)		// RG_TIME [191, 238]
					{
						serverInfo.RaceLength = raceLengthValue - 190;
						serverInfo.RaceLengthMode = LfsRaceLengthMode.ByTime;
					}

					serverInfo.QualifyMinutes = (int)(serverInfoBuffer[17]);

					// "racers"
					serverInfo.RemoveRacers(serverInfo.GetRacers());

					int racersCount;
					try
					{
						racersCount = reader.ReadByte();
					}
					catch(EndOfStreamException ex)
					{
						throw new ParseException("Unexpected end of stream", ex);
					}

					for(int i=0;i<racersCount;i++)
					{
						byte[] racerNameBuffer = reader.ReadBytes(24);
						if(racerNameBuffer.Length < 24)
						{
							throw new ParseException("Unexpected end of stream");
						}

						StringBuilder racerName = new StringBuilder(32);
						foreach(byte b in racerNameBuffer)
						{
							if(b == 0) {break;}

							racerName.Append((char)b);
						}
						if(racerName.Length == 0)
						{
							throw new ParseException("Racer name length = 0");
						}

						string racerNameValue = racerName.ToString();
						serverInfo.AddRacer(racerNameValue);

						if(serversInfoSpecialBuddies.ContainsKey(racerNameValue))
						{
							((LfsBuddyInfo)serversInfoSpecialBuddies[racerNameValue]).IsOnline = true;
							((LfsBuddyInfo)serversInfoSpecialBuddies[racerNameValue]).Server = serverInfo; // set it now for speed
						}
					}

					// A new server enters _servers only after its racers parse. If parsing fails
					// earlier, that server object is dropped, but servers already processed in
					// this pass keep their new values.
					if(_servers.ContainsKey(serverInfo.Name) == false)
					{
						lock(_servers)
						{
							_servers.Add(serverInfo.Name, serverInfo);
						}

						this.onLfsServerInfoAdded(new LfsServerInfoEventArgs(serverInfo));
					}
					else if(serverInfo.Online == false)
					{	// reset to online
						this.onLfsServerInfoAdded(new LfsServerInfoEventArgs(serverInfo));
					}

					// Online is set only after the checks above, so they still see the state from
					// the previous refresh.
					serverInfo.Online = true;
				}

				// now handle serverInfos removed
				ArrayList offlineServers = new ArrayList();
				lock(_servers)
				{
					foreach(LfsServerInfo serverInfo in _servers.Values)
					{
						if(currentServers.ContainsKey(serverInfo.Name) == false)
						{
							offlineServers.Add(serverInfo);
						}
					}
				}

				// Offline servers are collected first and marked afterwards. An
				// ObjectObsoleteChanged handler can remove entries from _servers, and changing a
				// Hashtable while enumerating it throws.
				foreach(LfsServerInfo serverInfo in offlineServers)
				{
					serverInfo.LastRefresh = DateTime.Now;
					// A server already offline but still held (e.g. by its open window) was
					// reported removed when it went offline.
					if(serverInfo.Online == true)
					{
						serverInfo.Online = false;
						this.onLfsServerInfoRemoved(new LfsServerInfoEventArgs(serverInfo));
					}
				}

				// Check for special buddies status
				foreach(LfsBuddyInfo buddy in GetBuddyInfos())
				{
					// Every buddy is marked as checked, including those whose status did not
					// change.
					buddy.IsStatusChecked = true;
					if(serversInfoSpecialBuddies.ContainsKey(buddy.RegisteredName))
					{
						LfsBuddyInfo newInfo = (LfsBuddyInfo)serversInfoSpecialBuddies[buddy.RegisteredName];
						if(buddy.IsOnline != newInfo.IsOnline || (newInfo.IsOnline && buddy.Server != newInfo.Server))
						{
							buddy.IsOnline = newInfo.IsOnline;
							if(buddy.IsOnline == true)
							{
								buddy.Server = newInfo.Server;
							}
							else
							{
								buddy.Server = null;
							}

							onLfsBuddyInfoOnlineStatusChanged(new LfsBuddyInfoEventArgs(buddy));
						}
					}
				}

				// Only reached when the whole list parsed, so LatestUpdateTime is the time of the
				// last successful fetch.
				_latestUpdateTime = DateTime.Now;
			}
			finally
			{
				// Closes the response stream even when parsing throws.
				reader.Close();
			}
		}

		/// <summary>
		/// Fetch the Hosts file
		/// </summary>
		/// <returns></returns>
		private BinaryReader getHostsFile()
		{
			HttpWebRequest hostsRequest = (HttpWebRequest)WebRequest.Create(Constants.StatsUrl
																												   + '?'
																												   + Constants.StatsUrlKeyAction
																												   + '='
																												   + Constants.StatsUrlActionValueHosts);
			hostsRequest.Method = "GET";

			HttpWebResponse hostsResponse = (HttpWebResponse)hostsRequest.GetResponse();

			return new BinaryReader(hostsResponse.GetResponseStream());
		}

		// this thread will end when LfsUtil is stopped, if LfsUtil isn't stopped, it will continue checking for races
		// when any exception it will continue checking for races until LfsUtil is stopped
		private void updateThreadMethod()
		{
			// A manual refresh keeps the loop alive for one pass even when the util is not
			// running.
			while(_isRunning == true || _manualRefreshRequested == true)
			{
				if(_fetchingRaceList == false)
				{
					if(_suspendUpdates == false || _manualRefreshRequested == true)
					{
						// Set before raising the event, so Refresh and SuspendUpdates see a fetch
						// in progress and do not start or pulse another.
						_fetchingRaceList = true;
						_manualRefreshRequested = false;

						onRaceListFetchStarted(new EventArgs());

						try
						{
							refreshBuddiesInfo();

							// now race list should be fetched

							_fetchingRaceList = false;
							onRaceListFetchEnded(new RaceListFetchEndedEventArgs());
						}
						catch(Exception ex)
						{
							// stop race fetch
							_fetchingRaceList = false;

							onRaceListFetchEnded(new RaceListFetchEndedEventArgs(false, ex));
							// don't stop the thread here
						}
					}
				}

				// When not running there is no wait, so a one-off manual refresh thread exits
				// right after its single fetch.
				if(_isRunning == true)
				{	// allow the thread to wake up also when no buddy names are known
					Monitor.Enter(_autoRefreshThreadLock);
					// With an interval of 0 the wait returns at once, and fetches run back to
					// back. A pulse from Refresh, SuspendUpdates or Stop ends the wait early.
					Monitor.Wait(_autoRefreshThreadLock, _updateInterval*1000);
					Monitor.Exit(_autoRefreshThreadLock);
				}
			}
		}

		// stop this thread when LfsUtil stops
		private void monitorLfsThreadMethod()
		{
			while(_isRunning)
			{
				// Matches processes named exactly "LFS". Starting and stopping are only noticed at
				// each poll, up to 60 seconds late.
				Process[] lfsProcs = Process.GetProcessesByName("LFS");

				if(lfsProcs.Length > 0 && _lfsRunning == false)
				{
					_lfsRunning = true;

					onLfsStarted(new EventArgs());
				}
				else if(lfsProcs.Length == 0 && _lfsRunning == true)
				{
					_lfsRunning = false;

					onLfsStopped(new EventArgs());
				}

				Monitor.Enter(_monitorLfsThreadLock);
				Monitor.Wait(_monitorLfsThreadLock, lfsMonitorInterval*1000);
				Monitor.Exit(_monitorLfsThreadLock);
			}
		}

		#region misc methods
		/// <summary>
		/// Reads all bytes from the buffer as an int. The bytes are "inverse", in the sense that the value should be 
		/// read "reverse".
		/// </summary>
		/// <param name="offset">Index to start at in buffer</param>
		/// <param name="length">Number of bytes to read from buffer</param>
		/// <returns>The value in the buffer as an integer</returns>
		private static int readInverseValue(byte[] buffer, int offset, int length)
		{
			// Little-endian sum of length bytes. With length 4 and a top byte of 128 or more, the
			// int arithmetic wraps to a negative value, because C# is unchecked by default.
			int number = 0;
			int multiplier = 1;
			for(int i=0;i<length;i++)
			{
				number += buffer[offset+i]*multiplier;
				multiplier *= 256;
			}
			return number;
		}
		#endregion

		#region event management methods
		protected void onLfsBuddyInfoOnlineStatusChanged(LfsBuddyInfoEventArgs e)
		{
			if(LfsBuddyInfoOnlineStatusChanged != null)
			{
				LfsBuddyInfoOnlineStatusChanged(this, e);
			}
		}

		protected void onLfsBuddyInfoNameChanged(LfsBuddyInfoEventArgs e)
		{
			if(LfsBuddyInfoNameChanged != null)
			{
				LfsBuddyInfoNameChanged(this, e);
			}
		}

		protected void onLfsBuddyInfoAdded(LfsBuddyInfoEventArgs e)
		{
			if(LfsBuddyInfoAdded != null)
			{
				LfsBuddyInfoAdded(this, e);
			}
		}

		protected void onLfsBuddyInfoRemoved(LfsBuddyInfoEventArgs e)
		{
			if(LfsBuddyInfoRemoved != null)
			{
				LfsBuddyInfoRemoved(this, e);
			}
		}

		protected void onLfsServerInfoAdded(LfsServerInfoEventArgs e)
		{
			if(LfsServerInfoAdded != null)
			{
				LfsServerInfoAdded(this, e);
			}
		}

		protected void onLfsServerInfoRemoved(LfsServerInfoEventArgs e)
		{
			if(LfsServerInfoRemoved != null)
			{
				LfsServerInfoRemoved(this, e);
			}
		}

		protected void onRaceListFetchStarted(EventArgs e)
		{
			if(RaceListFetchStarted != null)
			{
				RaceListFetchStarted(this, e);
			}
		}

		protected void onRaceListFetchEnded(RaceListFetchEndedEventArgs e)
		{
			if(RaceListFetchEnded != null)
			{
				RaceListFetchEnded(this, e);
			}
		}

		protected void onLfsStarted(EventArgs e)
		{
			if(LfsStarted != null)
			{
				LfsStarted(this, e);
			}
		}

		protected void onLfsStopped(EventArgs e)
		{
			if(LfsStopped != null)
			{
				LfsStopped(this, e);
			}
		}

		private EventHandler buddyDisplayNameChanged;
		private EventHandler buddyRegisteredNameChanged;
		private void buddy_DisplayNameChanged(object sender, EventArgs e)
		{
			onLfsBuddyInfoNameChanged(new LfsBuddyInfoEventArgs((LfsBuddyInfo)sender));
		}

		private void buddy_RegisteredNameChanged(object sender, EventArgs e)
		{
			onLfsBuddyInfoNameChanged(new LfsBuddyInfoEventArgs((LfsBuddyInfo)sender));
		}
		#endregion

		/// <summary>
		/// Fetch stats url and return true if no exceptions occur and contents does not contain the string
		/// "no valid username".
		/// </summary>
		/// <param name="name"></param>
		/// <returns>True if no exceptions occur and contents does not contain the string
		/// "no valid username"</returns>
		public static bool IsBuddyNameExistant(string name)
		{
			TextReader reader = getUserInfo(name);

			try
			{
				string contents = reader.ReadToEnd();
				// Any page without that phrase counts as an existing name. Network and timeout
				// errors propagate to the caller.
				return contents.IndexOf("no valid username") == -1;
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Fetch player info page
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private static TextReader getUserInfo(string name)
		{
			HttpWebRequest statsUrlRequest = (HttpWebRequest)WebRequest.Create(Constants.StatsUrl
																													 + '?'
																													 + Constants.StatsUrlKeyAction
																													 + '='
																													 + Constants.StatsUrlActionValuePlayerInfo
                                                           + '&' +
                                                          Constants.StatsUrlKeyRacer
																													 + '='
																													 + Uri.EscapeDataString(name));
			statsUrlRequest.Method = "GET";
			// Timeout is in milliseconds, so this is 3 seconds.
			statsUrlRequest.Timeout = 3000; // prevent taking too long if url has changed (don't want to send 20MB just to check if this url worked again)

			HttpWebResponse statsUrlResponse = (HttpWebResponse)statsUrlRequest.GetResponse();

			return new StreamReader(statsUrlResponse.GetResponseStream());
		}

		private void serverInfo_ObjectObsoleteChanged(object sender, EventArgs e)
		{
			LfsServerInfo serverInfo = (LfsServerInfo)sender;
			if(serverInfo.ObjectObsolete == true)
			{	// permanently remove
				// Obsolete servers leave the table, so a later list with the same name creates a
				// fresh object.
				lock(_servers)
				{
					_servers.Remove(serverInfo.Name);
				}
			}
		}
	}

	public class LfsBuddyInfoEventArgs : EventArgs
	{
		private LfsBuddyInfo _buddy;

		public LfsBuddyInfo Buddy
		{
			get
			{
				return _buddy;
			}
		}

		public LfsBuddyInfoEventArgs(LfsBuddyInfo buddy)
		{
			_buddy = buddy;
		}
	}

	public class LfsServerInfoEventArgs : EventArgs
	{
		private LfsServerInfo _server;

		public LfsServerInfo Server
		{
			get
			{
				return _server;
			}
		}

		public LfsServerInfoEventArgs(LfsServerInfo server)
		{
			_server = server;
		}
	}

	public class RaceListFetchEndedEventArgs : EventArgs
	{
		private bool _fetchSuccesfull;
		private Exception _exception;

			/// <summary>
			/// A property returning true if race was fetched successfully or false otherwise
			/// </summary>
			public bool FetchSuccesFull
			{
				get
				{
					return _fetchSuccesfull;
				}
			}

			/// <summary>
			/// Exception that occured while fetching race
			/// </summary>
			public Exception Exception
			{
				get
				{
					return _exception;
				}
			}

		/// <summary>
		/// The parameterless form means a successful fetch with no exception.
		/// </summary>
		public RaceListFetchEndedEventArgs()
			: this(true, null)
		{	// call another constructor, with true as fetchSuccesFull parameter and null as exception parameter
		}

		public RaceListFetchEndedEventArgs(bool fetchSuccesFull, Exception exception)
		{
			_fetchSuccesfull = fetchSuccesFull;
			_exception = exception;
		}
	}
}
