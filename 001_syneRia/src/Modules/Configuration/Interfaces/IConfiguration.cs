using System;
using syneRia.Framework.Interfaces;

namespace syneRia.Modules.Configuration.Interfaces
{
	/// <summary>
	/// Represents the methods of ICongiruation
	/// </summary>
	public interface IConfiguration
	{
		/// <summary>
		/// Sets the configuration panel user control, this panel will be used when ShowConfigurationPanel is called
		/// the implementing module must declare an own class that inherits PanelBase, because PanelBase
		/// declares some important methods that is vital to the configuration module, so the user can
		/// configure the module from within the configuration environment
		/// </summary>
		/// <param name="module">The module setting the panel</param>
		/// <param name="panel">The panel to show inside the global configuration</param>
		void SetConfigurationPanel(IModule module, PanelBase panel);

		/// <summary>
		/// Requests that the configuration module shows the module configuration settings
		/// for the given module. This method will return when done.
		/// </summary>
		/// <param name="module">The module related to the panelbase</param>
		/// <returns>Whether or not the configuration was saved (true), otherwise canceled or permission denied (false)</returns>
		bool ShowConfigurationPanel(IModule module);

		/// <summary>
		/// Returns the configuration settings for the given module
		/// </summary>
		/// <param name="module">The module requesting the configuration</param>
		/// <returns>The module's SettingsTree</returns>
		SettingsTree GetSettings(IModule module);

		/// <summary>
		/// Sets the configuration settings for the given module
		/// </summary>
		/// <param name="module">The module requesting the configuration</param>
		/// <param name="settings">The module's SettingsTree</param>
		void SetSettings(IModule module, SettingsTree settings);


		/// <summary>
		/// Raised just before the configurationfile will be saved when the SetSettings
		/// method has been invoked. this is the most appriorate place to execute some settings changes
		/// that needs to be ran through a specific channel, such as setting HotKeys through a COM object.
		/// </summary>
		event EventHandler PreSave;
	}
}
