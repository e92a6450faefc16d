/*
 * Holds the shared names and settings of the plugin manager module: its identity, setting keys,
 * the file names used by the update process, and its command-line argument names.
 */
namespace syneRia.Modules.PluginManager {
	public class Constants {
      public static string ModuleId = "pluginManagerModule";
      public static string ModuleName = "Plugin manager";
      public static string ModuleDescription = "Manager for the plugins.";
      public static double ModuleVersion = 1;

      public static string SettingLoadModule = "loadModule";
      public static string SettingAutoUpdateOnStartup = "autoUpdateOnStartup";

      /// <summary>
      /// Base location for update downloads, and the file names below are the names of files
      /// fetched from and stored near it.
      /// </summary>
      public static string AutoUpdateBaseUrl = "http://updates.example/Downloads/AutoUpdate/";
      public static string AutoUpdateExe = "AutoUpdate.exe";
      public static string XmlProgramStatus = "programStatus.xml";
      public static string XmlApplicationSpecification = "applicationSpecification.xml";
      public static string XmlApplicationDefinition = "applicationDefinition.xml";

      public static string CmdArgProgramStatusLocation = "pluginManager_programStatusLocation";
      public static string CmdArgForceFullAutoUpdate = "pluginManager_forceFullAutoUpdate";
   }
}
