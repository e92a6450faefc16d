namespace syneRia.Framework
{
	/// <summary>
	/// This class is a collection of constants regarding registered
	/// broadcast messages id's
	/// NOTICE that the normal editor is overriden and tab has been changed
	/// to 2 spaces, please use the same when changing or adding more constants
	/// </summary>
	public class MessageConstants
	{
		/// <summary>
		/// Is the id a module should use if it wish to change the global
		/// utilisation level when it's at ease
		/// </summary>
		public const string SetUtilisationLevel = "setUtilisationLevel";
	}
}
