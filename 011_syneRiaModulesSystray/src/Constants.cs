using System;

namespace syneRia.Modules.Systray
{
	/// <summary>
	/// Setting keys of the systray module.
	/// </summary>
	public class Constants
	{
		/// <summary>
		/// One setting per module menu entry: option = module id, value = position.
		/// </summary>
		public static String SettingsModuleMenuOrder = "moduleMenuOrder";
	}
}
