/*
 * Models one buddy as a registered name and a display name, plus an online flag, a status-checked
 * flag and a server reference. Both names pass through LfsCommon.IsUsernameValid, so each must be
 * non-null and non-empty, and each accepted assignment raises its change event. Identity rests on
 * the registered name alone, which is what Equals and GetHashCode use.
 */
using System;

namespace syneRia.Modules.LfsUtil
{
	public class LfsBuddyInfo : ICloneable
	{
		private string _registeredName;
		private string _displayName;
		private bool _isOnline;
		private bool _isStatusChecked;
		private LfsServerInfo _server;

		public event EventHandler RegisteredNameChanged;
		public event EventHandler DisplayNameChanged;

		public string RegisteredName
		{
			get { return _registeredName; }
			set
			{
				if (LfsCommon.IsUsernameValid(value))
				{
					_registeredName = value;
					onRegisteredNameChanged(new EventArgs());
				}
				else
				{
					// The constructor assigns through this setter, so a null or empty name also
					// makes construction throw.
					throw new ArgumentException("RegisteredName cannot be null or have length 0", "Name");
				}
			}
		}

		public string DisplayName
		{
			get { return _displayName; }
			set
			{
				if (LfsCommon.IsUsernameValid(value))
				{
					_displayName = value;
					onDisplayNameChanged(new EventArgs());
				}
				else
				{
					throw new ArgumentException("DisplayName cannot be null or have length 0", "Name");
				}
			}
		}

		public bool IsOnline
		{
			get { return _isOnline; }
			set { _isOnline = value; }
		}

		public bool IsStatusChecked
		{
			get { return _isStatusChecked; }
			set { _isStatusChecked = value; }
		}

		public LfsServerInfo Server
		{
			get { return _server; }
			set { _server = value; }
		}

		/// <summary>
		/// The one-argument form uses the registered name as the display name too.
		/// </summary>
		public LfsBuddyInfo(string registeredName) : this(registeredName, registeredName) { }
		public LfsBuddyInfo(string registeredName, string displayName)
		{
			// Going through the setters applies validation. The change events fire here, but no
			// handler can be attached yet.
			RegisteredName = registeredName;
			DisplayName = displayName;
			_isOnline = false;
			_isStatusChecked = false;
			_server = null;
		}

		/// <summary>
		/// Compares registered names only, so two buddies with different display names are equal;
		/// null or an object of another type is never equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			LfsBuddyInfo other = obj as LfsBuddyInfo;
			return other != null && _registeredName.Equals(other._registeredName);
		}

		public override int GetHashCode()
		{
			// Hashes the same field Equals compares, so buddies that are equal also share a hash
			// code.
			return _registeredName.GetHashCode();
		}

		public override string ToString()
		{
			// Example: display 'Bob' and registered 'bob1' give 'Bob (bob1)'; equal names give
			// just 'Bob'.
			return _displayName + (_displayName == _registeredName ? "" : " (" + _registeredName + ")");
		}

		#region Event handler Calls
		// calls

		protected void onRegisteredNameChanged(EventArgs e)
		{
			if (RegisteredNameChanged != null)
			{
				RegisteredNameChanged(this, e);
			}
		}

		protected void onDisplayNameChanged(EventArgs e)
		{
			if (DisplayNameChanged != null)
			{
				DisplayNameChanged(this, e);
			}
		}
		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// Copies both names and both flags, but leaves Server null and carries over no event
			// subscribers.
			LfsBuddyInfo clone = new LfsBuddyInfo(RegisteredName, DisplayName);
			clone._isOnline = _isOnline;
			clone._isStatusChecked = _isStatusChecked;
			return clone;
		}

		#endregion
	}
}
