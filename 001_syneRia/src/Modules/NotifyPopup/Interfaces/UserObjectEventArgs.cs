using System;

namespace syneRia.Modules.NotifyPopup.Interfaces
{
	/// <summary>
	/// Contains the user object for the specific event
	/// </summary>
	public class UserObjectEventArgs : EventArgs
	{
		private object _userObject;
		

		/// <summary>
		/// Gets the user object assigned to the event
		/// </summary>
		public object UserObject
		{
			get
			{
				return _userObject;
			}
		}


		/// <summary>
		/// Creates a new instance of UserObjectEventArgs
		/// </summary>
		/// <param name="userObject">User object for this event</param>
		public UserObjectEventArgs(object userObject)
		{
			// The object given to ShowNotifyPopup for the click or double click, passed back
			// unchanged to the handler.
			_userObject = userObject;
		}
	}
}
