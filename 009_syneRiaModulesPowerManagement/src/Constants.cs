/*
 * Holds the module's identity values and the setting keys its settings tree is read by; the last
 * three are the values that map a power scheme to a tray icon.
 */
using System;

namespace syneRia.Modules.PowerManagement
{
	public class Constants
	{
		public static String ModuleId = "powerManagementModule";
		public static String ModuleName = "Power management";
		public static String ModuleDescription = "Handle power schemes";
		public static double ModuleVersion = 1.0;

		public static String SettingPeriodicPowerSchemeCheck = "periodicPowerSchemeCheck";
		public static String SettingPeriodicPowerSchemeCheckInterval = "periodicPowerSchemeCheckInterval";
		public static String SettingUsedPowerScheme = "usedPowerScheme";
		public static String SettingIconPowerScheme = "iconPowerScheme";

		/// <summary>
		/// Matched exactly against a setting's value; any other value gives that scheme no icon
		/// entry.
		/// </summary>
		public static String SettingIconLow = "low";
		public static String SettingIconMedium = "medium";
		public static String SettingIconHigh = "high";
	}
}
