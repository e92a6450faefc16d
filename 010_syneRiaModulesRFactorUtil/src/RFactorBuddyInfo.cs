/*
 * Represents one buddy: a registered name that fixes its identity, a display name, online and
 * checked flags, and the server, address and port it is on. Both name setters reject null or empty
 * values through RFactorCommon.IsUsernameValid and raise a change event only after storing. The
 * constructor assigns both names through those setters, so it throws on an empty name. Equality
 * and hash code use only the registered name, so two buddies with different display names still
 * count as one in a Hashtable.
 */
using System;
using System.Net;
using System.ComponentModel;
namespace syneRia.Modules.RFactorUtil
{	
	public class RFactorBuddyInfo:ICloneable
	{
		private string _registeredName;
		private string _displayName;
		private bool _isOnline;
		private bool _isStatusChecked;
		private RFactorServerInfo _server;
		private IPAddress _serverIp;
		private int _serverPort;
		public event EventHandler RegisteredNameChanged;
		public event EventHandler DisplayNameChanged;

		public System.Net.IPAddress ServerIp
		{
			get
			{
				return _serverIp;
			}
			set
			{
				_serverIp=value;
			}
		}
		public int ServerPort
		{
			get
			{
				return _serverPort;
			}
			set
			{
				_serverPort=value;
			}
		}
		public string RegisteredName
		{
			get
			{
				return _registeredName;
			}
			set
			{
				if(RFactorCommon.IsUsernameValid(value))
				{
					_registeredName=value;
					// Raised on every accepted assignment, even when the name is unchanged; during
					// construction no handler can be attached yet, so nothing fires.
					onRegisteredNameChanged(new System.EventArgs());
				}
				else 
				{
					throw new System.ArgumentException("RegisteredName cannot be null or have length 0","Name");
				}
			}
		}
		public string DisplayName
		{
			get
			{								
				return _displayName;
			}
			set
			{
				if(RFactorCommon.IsUsernameValid(value))
				{
					_displayName=value;
					onDisplayNameChanged(new System.EventArgs());
				}
				else 
				{
					throw new System.ArgumentException("DisplayName cannot be null or have length 0","Name");
				}
			}
		}
		public bool IsOnline
		{
			get
			{
				return _isOnline;
			}
			set
			{
				_isOnline=value;
			}
		}
		public bool IsStatusChecked
		{
			get
			{
				return _isStatusChecked;
			}
			set
			{
				_isStatusChecked=value;
			}
		}
		public RFactorServerInfo Server
		{
			get
			{
				return _server;
			}
			set
			{
				_server=value;
			}
		}
		public RFactorBuddyInfo(string registeredName)
			:this(registeredName,registeredName)
		{
		}
		public RFactorBuddyInfo(string registeredName,string displayName)
		{
			RegisteredName=registeredName;
			DisplayName=displayName;
			_isOnline=false;
			_isStatusChecked=false;
			_server=null;
			_serverIp=null;
			// -1 marks that no server port is known yet.
			_serverPort=-1;
		}
		public override bool Equals(System.Object obj)
		{
			// Compares registered names with case-sensitive ordinal string equality; the display
			// name plays no part.
			return _registeredName.Equals(((RFactorBuddyInfo)obj)._registeredName);
		}
		public override int GetHashCode()
		{
			return _registeredName.GetHashCode();
		}
		public override string ToString()
		{
			// For display "Racer" and registered "racer01" this yields "Racer (racer01)"; when
			// both names are equal only the name is shown.
			return _displayName+(_displayName==_registeredName?"":" ("+_registeredName+")");
		}		
		protected void onRegisteredNameChanged(EventArgs e)
		{
			if(RegisteredNameChanged!=null)
			{
				RegisteredNameChanged(this,e);
			}
		}
		protected void onDisplayNameChanged(EventArgs e)
		{
			if(DisplayNameChanged!=null)
			{
				DisplayNameChanged(this,e);
			}
		}

		#region ICloneable Members

		/// <summary>
		/// Copies the names and both status flags only; Server, ServerIp and ServerPort keep the
		/// constructor's null, null and -1, and event handlers are not carried over.
		/// </summary>
		public object Clone()
		{
			RFactorBuddyInfo clone=new RFactorBuddyInfo(this.RegisteredName,this.DisplayName);
			clone._isOnline=this._isOnline;
			clone._isStatusChecked=this._isStatusChecked;
			return clone;
		}

		#endregion
	}
}
