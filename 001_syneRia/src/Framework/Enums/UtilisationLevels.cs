namespace syneRia.Framework.Enums
{
	/// <summary>
	/// Utilisation modes, these are used in the system so all modules has a
	/// uniform way of determining the level of utilisation,
	/// Ex if someone is using Word heavily playing videos or running around in games
	/// the modules isn't a distraction for the user or further to slow down the PC,
	/// and instead a more lightweight profile could be load which is normally
	/// configured by the user
	/// </summary>
	public enum UtilisationLevels
	{
		/// <summary>
		/// Listed from least to most restricted.
		/// </summary>
		normal,
		medium,
		minimum
	}
}
