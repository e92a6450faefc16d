/*
 * Shared identifiers for the popup module: its id, display name, description and version, plus the
 * two setting names that the configuration panel reads and writes.
 */
namespace syneRia.Modules.NotifyPopup
{
    /// <summary>
    /// Summary description for Constants.
    /// </summary>
    public class Constants
    {
        #region Constants

        public static string ModuleId = "notifyPopupModule";
        public static string ModuleName = "Notify popup";
        public static string ModuleDescription = "Show sliding popups to notify the user.";
        public static double ModuleVersion = 1.0;

        public static string SettingScreenSelection = "screenSelection";
        public static string SettingSurpressPopups = "surpressPopups";

        #endregion
    }
}
