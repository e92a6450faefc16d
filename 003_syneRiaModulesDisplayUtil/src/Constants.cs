/*
 * Holds the module's id, name, description and version, and the prefix for its hotkey action ids.
 */
namespace syneRia.Modules.DisplayUtil {
    public class Constants {
        public static string ModuleId = "displayUtilModule";
        public static string ModuleName = "Display utilities";
        public static string ModuleDescription = "Display utilities";
        public static double ModuleVersion = 1.0;

        public static string HotKeyActionIdSetPrimaryScreen = "setPrimaryScreen";
    }
}
