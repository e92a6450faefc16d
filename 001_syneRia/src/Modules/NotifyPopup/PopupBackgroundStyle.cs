namespace syneRia.Modules.NotifyPopup
{
	/// <summary>
	/// The way the background of a popup is painted
	/// </summary>
	public enum PopupBackgroundStyle
	{
		/// <summary>
		/// The numbers are set explicitly, so keep them stable if the values are stored or compared
		/// as integers.
		/// </summary>
		Flat = 0,
		FullGradient = 1,
		Combine = 2
	}
}
