using System;
using System.Windows.Forms;
using System.Collections;
using Calnerix.Xml.XmlObject;
using syneRia.Framework.Interfaces;
using syneRia.Framework.Bases;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.Systray.Interfaces;

namespace syneRia.Modules.Configuration
{
	/// <summary>
	/// Keeps each module's settings tree in memory keyed by module ID, loads them from an XML file
	/// in the program directory at start-up and writes them back when the framework shuts down.
	/// </summary>
	public class ConfigurationModule : ModuleBase, IConfiguration
	{
		private IFramework _framework = null;
		private ISystray _systrayModule = null;
		private Hashtable _rootSettingsTrees;
		private Hashtable _configurationPanels;
		private bool _configurationPanelOpen = false;
		private EventHandler _menuClickHandler;
		private ConfigurationPanel _openPanel = null;

//////////////////////////////////////////////////////
//// constructors								  ////
//////////////////////////////////////////////////////
		public ConfigurationModule()
		{
			_rootSettingsTrees = new Hashtable();
			_configurationPanels = new Hashtable();
			_menuClickHandler = new EventHandler(_systrayModule_Click);
		}

//////////////////////////////////////////////////////
//// private methods							  ////
//////////////////////////////////////////////////////
		private void _systrayModule_Click(object sender, EventArgs args)
		{
			this.showPanel(null);
		}

		private void loadConfig()
		{
			XmlBaseElement elementData = XmlBaseElement.ReadElement(_framework.GetProgramDirectory().FullName + "\\" + Constants.XmlFileName);
			if (elementData != null)
			{
				foreach (XmlBaseElement element in elementData[Constants.XmlSettingsTreeElementName])
				{
					SettingsTree tree = readSettingsTreeElement(element);
					// A target already in the table keeps its first tree; later trees in the file
					// for the same target are dropped.
					if (tree != null && !_rootSettingsTrees.ContainsKey(tree.Target))
					{
						// Loaded trees start as not updated, so they are written back only once
						// their module reads them or replaces them.
						_rootSettingsTrees.Add(tree.Target, new SettingsTreeStatus(tree));
					}
				}
			}
		}

		private SettingsTree readSettingsTreeElement(XmlBaseElement element)
		{
			// A tree with no target element cannot be keyed, so it and everything nested in it is
			// skipped.
			if (element[Constants.XmlSettingsTreeTargetElementName] == null || element[Constants.XmlSettingsTreeTargetElementName].Length == 0)
			{
				return null;
			}
			SettingsTree tree = new SettingsTree(element[Constants.XmlSettingsTreeTargetElementName][0].Value);

			foreach (XmlBaseElement settingElement in element[Constants.XmlSettingElementName])
			{
				// Option and value stay null when their elements are absent, and
				// writeSettingsTreeElement then leaves them out again.
				string id = null, opt = null, val = null;
				if (settingElement[Constants.XmlSettingIdElement] == null || settingElement[Constants.XmlSettingIdElement].Length == 0)
				{
					// This is a break, not a continue: the first setting without an id ends the
					// reading of all settings of this tree, but child trees are still read.
					break;
				}
				id = settingElement[Constants.XmlSettingIdElement][0].Value;
				if (settingElement[Constants.XmlSettingOptionElement] != null && settingElement[Constants.XmlSettingOptionElement].Length > 0)
				{
					opt = settingElement[Constants.XmlSettingOptionElement][0].Value;
				}
				if (settingElement[Constants.XmlSettingValueElement] != null && settingElement[Constants.XmlSettingValueElement].Length > 0)
				{
					val = settingElement[Constants.XmlSettingValueElement][0].Value;
				}
				tree.AddSetting(new Setting(id, opt, val));
			}

			foreach (XmlBaseElement childElement in element[Constants.XmlSettingsTreeElementName])
			{
				SettingsTree childTree = readSettingsTreeElement(childElement);
				if (childTree != null)
				{
					tree.AddSettingsTree(childTree);
				}
			}

			return tree;
		}

		/// <summary>
		/// PreSave is raised first so listeners can push their latest trees before the file is
		/// built.
		/// </summary>
		private bool writeConfig()
		{
			this.OnPreSave(new EventArgs());

			XmlBaseElement xml = new XmlBaseElement(Constants.XmlRootElementName);

			// Only trees that were fetched or set in this run are written; the file is rewritten
			// whole, so a tree no module asked for is not kept in it.
			foreach (SettingsTreeStatus treeStatus in _rootSettingsTrees.Values)
			{
				if (treeStatus.Updated && treeStatus.SettingsTree != null)
				{
					xml.AddChildElement(writeSettingsTreeElement(treeStatus.SettingsTree));
				}
			}

			// The write goes through WriteElement and its result is returned.
			return XmlBaseElement.WriteElement(xml, _framework.GetProgramDirectory().FullName + "\\" + Constants.XmlFileName);
		}

		private XmlBaseElement writeSettingsTreeElement(SettingsTree settingsTree)
		{
			XmlBaseElement element = new XmlBaseElement(Constants.XmlSettingsTreeElementName);
			XmlBaseElement targetElement = new XmlBaseElement(Constants.XmlSettingsTreeTargetElementName);
			targetElement.Value = settingsTree.Target;
			element.AddChildElement(targetElement);

			IEnumerator settings = settingsTree.Settings;
			while (settings.MoveNext())
			{
				Setting setting = (Setting) settings.Current;
				XmlBaseElement settingsElement = new XmlBaseElement();
				settingsElement.Name = Constants.XmlSettingElementName;
				
				XmlBaseElement settingsIdElement = new XmlBaseElement();
				settingsIdElement.Name = Constants.XmlSettingIdElement;
				settingsIdElement.Value = setting.Id;
				settingsElement.AddChildElement(settingsIdElement);

				if (setting.Option != null)
				{
					XmlBaseElement settingsOptionElement = new XmlBaseElement();
					settingsOptionElement.Name = Constants.XmlSettingOptionElement;
					settingsOptionElement.Value = setting.Option;
					settingsElement.AddChildElement(settingsOptionElement);
				}

				if (setting.Value != null)
				{
					XmlBaseElement settingsValueElement = new XmlBaseElement();
					settingsValueElement.Name = Constants.XmlSettingValueElement;
					settingsValueElement.Value = setting.Value;
					settingsElement.AddChildElement(settingsValueElement);
				}
				
				element.AddChildElement(settingsElement);
			}

			// The settings are written before the child trees, in the order
			// readSettingsTreeElement expects them.
			settings = settingsTree.SettingsTrees;
			while (settings.MoveNext())
			{
				SettingsTree childTree = (SettingsTree) settings.Current;
				element.AddChildElement(writeSettingsTreeElement(childTree));
			}
			
			return element;
		}

//////////////////////////////////////////////////////
//// public methods								  ////
//////////////////////////////////////////////////////
		/// <summary>
		/// Returns the module ID, a non-empty string.
		/// </summary>
		/// <returns>Module ID string</returns>
		public override string GetModuleId()
		{
			return Constants.ModuleId;
		}
		
		/// <summary>
		/// Returns the module name, a non-empty string.
		/// </summary>
		/// <returns>Module name string</returns>
		public override string GetModuleName()
		{
			return Constants.ModuleName;
		}
		
		/// <summary>
		/// Returns the module class MODULE or COMMUNICATION_MODULE.
		/// </summary>
		/// <returns>Module type of MODULE or COMMUNICATION_MODULE</returns>
		public override ModuleClass GetModuleClass()
		{
			return ModuleClass.System;
		}

		/// <summary>
		/// Passes the framework object to the module the first time the module is loaded.
		/// Framework value is set prior to this method being called.
		/// </summary>
		/// <param name="framework">IFramework object</param>
		public override void InitializeModule(IFramework framework)
		{
			_framework = framework;
			_framework.ShuttingDownFramework += new EventHandler(_framework_ShuttingDownFramework);
			// The tables are cleared so that a module initialised again starts from the file and
			// not from the state of an earlier run.
			_rootSettingsTrees.Clear();
			_configurationPanels.Clear();
			// The Systray module arrives later through IModuleLoaded, so the menu entry is added
			// only once that module exists.
			framework.RequestImplementingModule(this, "ISystray");
			loadConfig();
		}

		/// <summary>
		/// Notifies the module that a module it requested to be loaded has now been loaded.
		/// </summary>
		/// <param name="requestedInterface">interface of the module being passed</param>
		/// <param name="module">newly loaded module</param>
		public override void IModuleLoaded(string requestedInterface, IModule module)
		{
			if (requestedInterface.Equals("ISystray")) { setSystrayModule((ISystray) module); }
		}

		/// <summary>
		/// Notifies the module that a module that has been registered as listening to has now closed.
		/// Can also be called when a module that has been registered as listening to has been unloaded.
		/// </summary>
		/// <param name="requestedInterface">identifier for the interface that was being listened to</param>
		/// <param name="module">module being unloaded</param>
		public override void IModuleUnloaded(string requestedInterface, IModule module)
		{
			if (requestedInterface.Equals("ISystray")) { setSystrayModule(null); }
		}

		/// <summary>
		/// Notifies the module that it is shutting down, allowing it a few seconds to save sate or close
		/// connections. The module should expect to have ShutdownModule called shortly after this method
		/// is called. The frameworkShutdown parameter should be used to determine if every module needs to
		/// close their connections to each other, which is not an issuer when only one module is shutting down.
		/// </summary>
		/// <param name="frameworkShutdown">true if the framework is closing down, false if only the module is shutting down</param>
		public override void ShutdownModule(bool frameworkShutdown)
		{
			// On a full framework shutdown the tray is left alone; only when this module alone
			// shuts down does it remove its menu and icon.
			if (!frameworkShutdown)
			{
				setSystrayModule(null);
			}
		}

		private void setSystrayModule(ISystray module)
		{
			// A second Systray module is ignored while one is already attached, and detaching
			// twice does nothing.
			if (module != null && _systrayModule == null)
			{
				// set Systray object
				_systrayModule = module;

				// add menu
				_systrayModule.SetSystrayMainMenuItem(this, "Settings...", true, _menuClickHandler);
			}
			else if (module == null && _systrayModule != null)
			{
				// remove systray menu
				_systrayModule.RemoveSystrayMenu(this);
				_systrayModule.RemoveSystrayIcon(this);

				// remove systray module reference
				_systrayModule = null;
			}
		}

//////////////////////////////////////////////////////
//// implemented methods						  ////
//////////////////////////////////////////////////////
		public event EventHandler PreSave;

		public void SetConfigurationPanel(IModule module, PanelBase panel)
		{
			if (module != null)
			{
				if (panel != null)
				{
					if (_configurationPanels.ContainsKey(module.GetModuleId()))
					{
						_configurationPanels.Remove(module.GetModuleId());
					}
					_configurationPanels.Add(module.GetModuleId(), panel);
				}
				else
				{
					if (_configurationPanels.ContainsKey(module.GetModuleId()))
					{
						_configurationPanels.Remove(module.GetModuleId());
					}
				}
			}
		}

		public bool ShowConfigurationPanel(IModule module)
		{
			// Returns true only when the dialog was opened on that module's page; false if the
			// module has no panel or the dialog is already open.
			if (!_configurationPanelOpen && module != null)
			{
				if (_configurationPanels.ContainsKey(module.GetModuleId()))
				{
					PanelBase activePanel = (PanelBase) _configurationPanels[module.GetModuleId()];
					showPanel(activePanel);
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				// When the dialog is already open the open form is brought to the top instead of
				// opening a second one.
				if (module != null) { _openPanel.Activate(); }
				return false;
			}
		}

		public SettingsTree GetSettings(IModule module)
		{
			if (_rootSettingsTrees.ContainsKey(module.GetModuleId()))
			{
				SettingsTreeStatus status = (SettingsTreeStatus) _rootSettingsTrees[module.GetModuleId()];
				// Handing out a tree marks it as updated, because the caller may change it in
				// place and it must then be saved.
				status.Updated = true;
				return status.SettingsTree;
			}
			else
			{
				return null;
			}
		}

		public void SetSettings(IModule module, SettingsTree settings)
		{
			if (_rootSettingsTrees.ContainsKey(module.GetModuleId()))
			{
				_rootSettingsTrees.Remove(module.GetModuleId());
			}
			// Setting a tree replaces any earlier one for the module and marks it for saving.
			_rootSettingsTrees.Add(module.GetModuleId(), new SettingsTreeStatus(settings, true));
		}

//////////////////////////////////////////////////////
//// protected methods							  ////
//////////////////////////////////////////////////////
		protected void OnPreSave(EventArgs e)
		{
			if (PreSave != null) { this.PreSave(this, new EventArgs()); }
		}

//////////////////////////////////////////////////////
//// private methods							  ////
//////////////////////////////////////////////////////
		private void panel_Closed(object sender, EventArgs e)
		{
			this.setConfigurationPanelOpen(false);
		}

		private void showPanel(PanelBase activePanel)
		{
			this.setConfigurationPanelOpen(true);
			_openPanel = new ConfigurationPanel();
			_openPanel.Closed += new EventHandler(panel_Closed);
			_openPanel.Initialise((PanelBase[]) new ArrayList(_configurationPanels.Values).ToArray(typeof(PanelBase)));
			if (activePanel != null)
			{
				_openPanel.SetActivePanel(activePanel);
			}
			// ShowDialog blocks until the dialog closes; the Closed handler then re-enables the
			// menu entry and forgets the dialog, which is disposed here.
			ConfigurationPanel openPanel = _openPanel;
			openPanel.ShowDialog();
			openPanel.Dispose();
		}

		private void setConfigurationPanelOpen(bool value)
		{
			// Without a Systray module the open flag is never set, so ShowConfigurationPanel
			// cannot tell that a dialog is already open.
			if (_systrayModule != null)
			{
				_configurationPanelOpen = value;
				if (value)
				{
					// The menu entry is disabled while the dialog is open so that only one dialog
					// can be open at a time.
					_systrayModule.SetSystrayMainMenuItem(this, "Settings...", false, _menuClickHandler);
				}
				else
				{
					_systrayModule.SetSystrayMainMenuItem(this, "Settings...", true, _menuClickHandler);
					_openPanel = null;
				}
			}
		}
//////////////////////////////////////////////////////
//// event handler								  ////
//////////////////////////////////////////////////////
		private void _framework_ShuttingDownFramework(object sender, EventArgs e)
		{
			if (this.ModuleRunning)
			{
				this.writeConfig();
			}
		}

		/// <summary>
		/// Pairs a tree with the flag that decides whether writeConfig saves it.
		/// </summary>
		private class SettingsTreeStatus
		{
			public SettingsTree SettingsTree;
			public bool Updated;
			public SettingsTreeStatus(SettingsTree settingsTree) : this(settingsTree, false) { }
			public SettingsTreeStatus(SettingsTree settingsTree, bool updated)
			{
				this.SettingsTree = settingsTree;
				this.Updated = updated;
			}
		}
	}
}
