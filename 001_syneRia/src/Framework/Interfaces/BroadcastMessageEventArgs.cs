using System;

namespace syneRia.Framework.Interfaces
{
	/// <summary>
	/// Represents an event of a broadcast message being send
	/// </summary>
	public class BroadcastMessageEventArgs : EventArgs
	{
		private string _messageId;
		/// <summary>
		/// Optional; null when the single-argument constructor is used.
		/// </summary>
		private object _value;


		/// <summary>
		/// Returns the messageId assigned for this event,
		/// the id signals what this message is all about,
		/// see MessageConstants for registered ids
		/// </summary>
		public string MessageId
		{
			get
			{
				return _messageId;
			}
		}

		/// <summary>
		/// Returns the value assigned to this message event,
		/// the value is optional and can be null
		/// </summary>
		public object Value
		{
			get
			{
				return _value;
			}
		}


		/// <summary>
		/// Creates a new instance of BroadcastMessageEventArgs with
		/// the given messageId
		/// </summary>
		/// <param name="messageId">MessageId for this event</param>
		public BroadcastMessageEventArgs(string messageId) : this(messageId, null)
		{
		}

		/// <summary>
		/// Creates a new instance of BroadcastMessageEventArgs with
		/// the given info
		/// </summary>
		/// <param name="messageId">MessageId for this event</param>
		/// <param name="value">Value of this message</param>
		public BroadcastMessageEventArgs(string messageId, object value)
		{
			// No check is made on the id; it is compared against the strings in MessageConstants.
			_messageId = messageId;
			_value = value;
		}
	}
}
