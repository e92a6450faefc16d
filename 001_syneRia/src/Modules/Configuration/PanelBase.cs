using System;
using System.Windows.Forms;

namespace syneRia.Modules.Configuration
{
	/// <summary>
	/// Base panel for the configuration module
	/// All user configuration panels should inherit this class,
	/// in order to compile, the class must implement the methods
	/// LoadSettings, SaveSettings, and GetPanelName
	/// </summary>
	public abstract class PanelBase : UserControl
	{
		/// <summary>
		/// Raised only through OnConfigurationChanged, with this panel as sender and empty event
		/// args.
		/// </summary>
		public event EventHandler ConfigurationChanged;


		/// <summary>
		/// Returns the name of of the panel, this is used to present
		/// a name in the configuration tabs
		/// </summary>
		/// <returns>The name for the configuration panel</returns>
		public abstract string GetPanelName();

		/// <summary>
		/// Used to load the configuration presented in the panel
		/// </summary>
		public abstract void LoadSettings();

		/// <summary>
		/// Used to save the configuration presented in the panel
		/// </summary>
		public abstract void SaveSettings();


		/// <summary>
		/// Used to validate the data again before any changes are actualy applied
		/// </summary>
		/// <returns>Returns false if one or More settings are incorrect,
		/// applying the changes can is then blocked untill all setting are correct</returns>
		public virtual bool ValidateData()
		{
			// The default accepts every panel, so a derived panel only needs to override this when
			// it can hold invalid input.
			return true;
		}

		/// <summary>
		/// Called when the configuration module has finished saving all settings, 
		/// this is mainly used in the current implementation to enable some
		/// GUI elements again to indicate they can be saved
		/// </summary>
		public virtual void EndSettings()
		{
		}


		/// <summary>
		/// Makes it possible for derived classes to signal to the caller an configuration changes occured
		/// </summary>
		public void OnConfigurationChanged()
		{
			// With no handler attached this does nothing, so a panel may signal changes before
			// anyone listens.
			if (ConfigurationChanged != null)
				ConfigurationChanged(this, new EventArgs());
		}
	}
}
