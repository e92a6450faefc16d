/*
 * Holds the module's ID, name, description and version, and the file and element names used to
 * store settings. The file sits in the program directory. Its root element holds settingsTree
 * elements, and each of those holds a target, setting elements (an id with an optional option and
 * value) and nested settingsTree elements.
 */
namespace syneRia.Modules.Configuration
{
    public class Constants {

        // Module generic information
        public static string ModuleId = "configurationModule";
        public static string ModuleName = "Configuration";
        public static string ModuleDescription = "Persistent- and GUI configuration";
        public static double ModuleVersion = 1.0;

        public static string XmlFileName = "configuration.xml";
        public static string XmlRootElementName = "configuration";
        public static string XmlSettingsTreeElementName = "settingsTree";
        public static string XmlSettingsTreeTargetElementName = "target";
        public static string XmlSettingElementName = "setting";
        public static string XmlSettingIdElement = "id";
        public static string XmlSettingOptionElement = "option";
        public static string XmlSettingValueElement = "value";
	}
}
