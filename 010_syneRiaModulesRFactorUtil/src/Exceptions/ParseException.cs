using System;

namespace syneRia.Modules.RFactorUtil.Exceptions
{
	/// <summary>
	/// This exceptions is thrown whenever parsing fails.
	/// </summary>
	public class ParseException : Exception
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		public ParseException(string message) : this(message, null)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		/// <param name="innerException">The inner exception.</param>
		public ParseException(string message, Exception innerException): base(message, innerException)
		{
		}
	}
}
