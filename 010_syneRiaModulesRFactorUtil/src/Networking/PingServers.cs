using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections;
using System.Text;
using System.Net.Sockets;
using System.Threading;




namespace syneRia.Modules.RFactorUtil.Networking
{
	/// <summary>
	/// Measures latency of queued servers on up to ten worker threads, raising startPing before and
	/// endPing after each attempt.
	/// </summary>
	public class PingServers
	{
		private const int amountOfConcurrentPings=10;
		private int threadsRunning=0;
		private bool _stopRunning=false;
		private Queue queue;
		public event StartPingEventHandler startPing;
		public event EndPingEventHandler endPing;

		public PingServers()
		{
			queue = new Queue();
		}
		public void AddServer(RFactorServerInfo server)
		{
			// Under the queue's lock, which the workers take to dequeue and to count themselves
			// out.
			lock(queue)
			{
				// Duplicates are rejected by Contains, so a server is pinged once per queue pass;
				// entries with no Ip are dropped.
				if(server!=null && server.Ip!=null && !queue.Contains(server))
				{
					queue.Enqueue(server);
				}
				// Workers are started only when none are running; servers added while workers are
				// active are picked up by those workers.
				if(threadsRunning==0)
				{
					startThread();
				}
			}
		}
		/// <summary>
		/// Only sets a flag; each worker stops after its current ping finishes, and the flag is
		/// reset when workers are started again.
		/// </summary>
		public void stopPings()
		{
			_stopRunning=true;			
		}
		public void emptyQueue()
		{
			lock(queue)
			{
				queue.Clear();
			}
		}
		/// <summary>
		/// Worker loop: takes servers from the shared queue under its lock until it is empty or
		/// stopping is requested.
		/// </summary>
		public void pingServers()
		{
			RFactorServerInfo server;
			lock(queue)
			{
				if(queue.Count==0)
				{
					server=null;
					// Counted out under the lock that found the queue empty, so a server added
					// after this starts workers again.
					threadsRunning--;
				}
				else 
				{
					server=(RFactorServerInfo)queue.Dequeue();
				}
			}
			while(!_stopRunning && server!=null)
			{	
				try
				{
					// Exceptions from event handlers are swallowed so that one failure does not
					// end the worker.
					onStartPing(new NewPingEventArgs(server,new Ping(PingStatus.Pinging)));

					// Sends 40 data bytes, one attempt, 5000 ms timeout; -1 means no reply or an
					// error, as does a ping that throws (e.g. no right to open a raw socket).
					int ping;
					try
					{
						ping=PingUtil.PingHost(server.Ip.ToString(),40,1,5000);
					}
					catch
					{
						ping=-1;
					}
					if(ping==-1)
					{
						onEndPing(new NewPingEventArgs(server,new Ping(PingStatus.TimeOut)));
					}
					else
					{
						onEndPing(new NewPingEventArgs(server,new Ping(ping,PingStatus.OK)));
					}
				}
				catch
				{}
				lock(queue)
				{
					if(queue.Count==0)
					{
						server=null;
						threadsRunning--;
					}
					else 
					{
						server=(RFactorServerInfo)queue.Dequeue();
					}
				}
			}
			// A worker stopped with a server taken has not been counted out yet.
			if(server!=null)
			{
				lock(queue)
				{
					threadsRunning--;
				}
			}
		}
		private void startThread()
		{
			if(threadsRunning!=amountOfConcurrentPings)
			{
				_stopRunning=false;
				// Starts at most ten threads, and none if the queue is already empty.
				for(int i=0;queue.Count!=0 && i<amountOfConcurrentPings;i++)
				{
					Thread pingThread = new Thread(new ThreadStart(pingServers));
					pingThread.Start();
					threadsRunning++;
				}
			}
		}
		private void onStartPing(NewPingEventArgs e)
		{
			if(startPing!=null)
			{
				startPing(this,e);
			}
		}
		private void onEndPing(NewPingEventArgs e)
		{
			if(endPing!=null)
			{
				endPing(this,e);
			}
		}
	}
	public class NewPingEventArgs:System.EventArgs
	{
		public RFactorServerInfo server;
		public syneRia.Modules.RFactorUtil.Networking.Ping ping;
		public NewPingEventArgs(RFactorServerInfo _server,syneRia.Modules.RFactorUtil.Networking.Ping _ping)
		{
			server=_server;				
			ping=_ping;
		}
	}
	/// <summary>
	/// Result of one ping; ping is -1 whenever status is not OK.
	/// </summary>
	public struct Ping
	{
		public int ping;
		public PingStatus status;
		public Ping(PingStatus _status)
			:this(-1,_status)
		{				
		}
		public Ping(int _ping,PingStatus _status)
 		{
			ping=_ping;
			status=_status;
 		}
	}
	class PingUtil
	{
		private const int SOCKET_ERROR = -1;
		private const int ICMP_ECHO = 8;
		private static System.Random random=null;

		public class IcmpPacket
		{
			public byte Type;
			public byte SubCode;
			public ushort CheckSum;
			public ushort Identifier;
			public ushort SequenceNumber;
			public byte[] Data;
		}

		/// <summary>
		/// Sends raw ICMP echo requests and returns the largest round-trip time in milliseconds, or
		/// -1 on failure. lngPingCount 0 repeats forever.
		/// </summary>
		public static int PingHost(string strPingHost,int iPingBytes,uint lngPingCount,uint lngPingTimeout)
		{
			IPHostEntry hpThisDestination, hpMyComputer;
			int iCount = 0;
			int lngTickCount = 0;
			int lngTimeCount = 0;
			long lngPingTime = 0;
			// Min starts high and max starts at -1 so the first successful reply replaces both; with
			// no reply the method returns -1.
			long lngMinTime = Int32.MaxValue;
			long lngMaxTime = -1;
			long lngSentPackets = 0;
			long lngSuccessPackets = 0;
			long lngRepeatCount = 0;
			bool lngForever = false;

			try
			{
				hpThisDestination = Dns.GetHostByName(strPingHost);
			}
			catch(Exception)
			{
				return -1;
			}

			// Only the first resolved address is used.
			IPEndPoint ThisDest = new IPEndPoint(hpThisDestination.AddressList[0], 0);
			EndPoint RemoteEnd = ThisDest;

			hpMyComputer = Dns.GetHostByName(Dns.GetHostName());

			IPEndPoint SenderEnd = new IPEndPoint(hpMyComputer.AddressList[0],0);
			EndPoint SenderEndPoint = SenderEnd;

			int TotalPacketSize = 0;  // iPingBytes + 8 = Total Size of the packet to be sent
                       
			// Create an instance of our ICMP packet
			IcmpPacket OutPacket = new IcmpPacket();

			#region Create Packet
			// Build the packet to send
			OutPacket.Type = ICMP_ECHO;  // 8 = Echo request
			OutPacket.SubCode = 0;
			// Checksum must be zero while the checksum itself is computed.
			OutPacket.CheckSum = ushort.Parse("0");
			ushort id;
			// The workers share one Random, which is not thread-safe.
			lock(typeof(PingUtil))
			{
				if(random==null)
				{
					random=new Random();
				}
				// Random identifier lets replies to this request be recognised among other ICMP
				// traffic.
				id = (ushort)random.Next();
			}
			OutPacket.Identifier = id;
			OutPacket.SequenceNumber = ushort.Parse("0");

			OutPacket.Data= new byte[iPingBytes];
	
			// Fill the data with value #35 (Pound Sign)
			for (int DataBytes=0;DataBytes < iPingBytes;DataBytes++) 
			{
				OutPacket.Data[DataBytes] = 35;
			}
			#endregion
        
			// Calc the total packet size...
			TotalPacketSize = iPingBytes + 8;
		
			// Create the byte array to send
			byte[] SendBuf = new byte[TotalPacketSize];

			// Serialize returns the # of bytes put into the array,
			// We'll keep it and use it as the packet size if an error occurs
			int iSizeOfPacket = 0;
			iSizeOfPacket = Serialize(OutPacket, SendBuf, TotalPacketSize, iPingBytes);

			// if Serialize returned an error...
			if (iSizeOfPacket == SOCKET_ERROR) 
			{
				return -1; 
			}

			// Splits the packet into 16-bit words; 48 bytes give 24 words.
			UInt16[] ChkSumArray = new UInt16[System.Convert.ToInt32(System.Math.Ceiling(System.Convert.ToDouble(iSizeOfPacket)/2))];
			int j=0;
			for (int i=0;i<ChkSumArray.Length;i++)
			{
				ChkSumArray[i]= System.BitConverter.ToUInt16(SendBuf,j);
				j+=2;
			}
	
			OutPacket.CheckSum = CheckSum(ChkSumArray);
			// repeated because we've updated the checksum
			SendBuf = new byte[TotalPacketSize];
	
			// Serialised again so the send buffer carries the computed checksum.
			iSizeOfPacket = Serialize(OutPacket, SendBuf, TotalPacketSize, iPingBytes);
	
			// if Serialize returned an error...
			if (iSizeOfPacket == SOCKET_ERROR) 
			{
				return SOCKET_ERROR; 
			}
	
			if (lngPingCount == 0) lngForever = true;
			while (lngForever | (lngRepeatCount < lngPingCount))
			{
				bool controlReceive;
				Socket m_Socket;
				// Raw sockets normally need administrator rights on Windows, otherwise this
				// throws.
				m_Socket=new Socket(AddressFamily.InterNetwork,SocketType.Raw,ProtocolType.Icmp); 
				// The timeout applies to each receive call, in milliseconds.
				m_Socket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,int.Parse(lngPingTimeout.ToString()));
				m_Socket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.SendTimeout,int.Parse(lngPingTimeout.ToString()));
				byte[] bytesReceived=new byte[65535];
				lngTickCount = Environment.TickCount;
				lngSentPackets ++;
				try
				{
					iSizeOfPacket = m_Socket.SendTo(SendBuf, TotalPacketSize, 0, RemoteEnd);
				}
				catch
				{
					m_Socket.Close();
					throw;
				}
				iCount = 0;

				controlReceive = false;
				while (controlReceive == false)
				{
					try
					{
						iCount = m_Socket.ReceiveFrom(bytesReceived,bytesReceived.Length,0,ref SenderEndPoint);
					}
					catch
					{
						controlReceive = false;
						break;
					}
					if (iCount == SOCKET_ERROR) 
					{
						controlReceive = false;
						break;
					}
					if (iCount > 0) 
					{
						controlReceive = true;
						// The identifier is read at this position counting back from the end of
						// the reply; with 40 data bytes and 68 received, it is byte 24.
						int DataPos = iCount - iPingBytes - 4; 
						if (DataPos > 0)
						{
							// Identifier compared as little-endian, matching BitConverter on the
							// sending side. Only an echo reply (type 0, after the IP header) counts,
							// not the request itself, which a raw socket also sees on loopback, nor
							// an error message (e.g. host unreachable) that quotes it.
							if (bytesReceived[(bytesReceived[0] & 0x0F) * 4] == 0 && bytesReceived[DataPos] + bytesReceived[DataPos + 1] * 256 == id)
							{
								lngTimeCount = Environment.TickCount - lngTickCount;
								if (lngTimeCount>lngPingTimeout)
								{
									controlReceive = false;
									break;
								}
								// On a match controlReceive stays true, so continue leaves the
								// inner loop.
								continue;
							}
							else
							{
								controlReceive = false;
							}
						}
						else
						{
							m_Socket.Close();
							return SOCKET_ERROR;
						}
					}
				}
				if (controlReceive)
				{
					lngSuccessPackets ++;
					lngPingTime += lngTimeCount;
					if (lngTimeCount > lngMaxTime)
					{
						lngMaxTime = lngTimeCount;
					}
					if (lngTimeCount < lngMinTime)
					{
						lngMinTime = lngTimeCount;
					}
				}
				lngRepeatCount ++;
				// Waits one second between repeats, but only after a successful reply.
				if ((lngForever | (lngRepeatCount < lngPingCount)) && controlReceive)
				{
					System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000)); 
				}
				m_Socket.Shutdown(SocketShutdown.Both);
				m_Socket.Close();
			}
		
			return (int)lngMaxTime;
		}
	
		/// <summary>
		/// Writes the 8-byte header and data into Buffer; returns the byte count, or -1 if it does
		/// not equal PacketSize.
		/// </summary>
		public static int Serialize(IcmpPacket ThisPacket, byte[] Buffer, int PacketSize, int PingData)
		{
			int ReturnValue = 0;
			int Cursor = 0;  // position in tracking buffer

			byte[] b_type	= {1};
			b_type[0] = ThisPacket.Type;

			byte[] b_code	= {1};
			b_code[0] = ThisPacket.SubCode;

			byte[] b_cksum	= BitConverter.GetBytes(ThisPacket.CheckSum);
			byte[] b_id	= BitConverter.GetBytes(ThisPacket.Identifier);
			byte[] b_seq	= BitConverter.GetBytes(ThisPacket.SequenceNumber);


			// Copy the data into the return buffer
			Array.Copy(b_type,	0, Buffer, Cursor, b_type.Length);
			Cursor+=b_type.Length;
			Array.Copy(b_code,0,Buffer,Cursor,b_code.Length);
			Cursor+=b_code.Length;
			Array.Copy(b_cksum, 0, Buffer, Cursor, b_cksum.Length);
			Cursor+=b_cksum.Length;
			Array.Copy(b_id,0,Buffer,Cursor,b_id.Length);
			Cursor+=b_id.Length;
			Array.Copy(b_seq,0,Buffer,Cursor,b_seq.Length);
			Cursor+=b_seq.Length;
			Array.Copy(ThisPacket.Data,0,Buffer,Cursor,PingData);
			Cursor+=PingData;
			if (Cursor != PacketSize) 
			{
				ReturnValue = SOCKET_ERROR;
				return ReturnValue; 
			}
			ReturnValue = Cursor;
			return ReturnValue;
		}

		/// <summary>
		/// Ones' complement sum of 16-bit words with the carries folded back in, then inverted.
		/// </summary>
		public static UInt16 CheckSum(UInt16[] BufferToChecksum)
		{
			
			Int32 Checksum = 0;

			for (uint Index = 0; Index < BufferToChecksum.Length; Index++)
			{
				Checksum += System.Convert.ToInt32(BufferToChecksum[Index]);
			}

			// Two folds are needed because the first fold can produce another carry.
			Checksum = (Checksum >> 16) + (Checksum & 0xffff);

			Checksum += (Checksum >>16);

			return (UInt16)(~Checksum);
		}
	}


}
