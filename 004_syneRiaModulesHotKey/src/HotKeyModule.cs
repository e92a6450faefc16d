using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using syneRia.Framework.Bases;
using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.HotKey.Interfaces;

namespace syneRia.Modules.HotKey
{
	/// <summary>
	/// Registers the hotkeys bound to other modules' actions with the system and runs an action
	/// when its key combination is pressed.
	/// </summary>
	public class HotKeyModule : ModuleBase, IHotKey
	{
		[DllImport("user32.dll")]
		private static extern int RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

		[DllImport("user32.dll")]
		private static extern int UnregisterHotKey(IntPtr hWnd, int id);

		private const int WM_HOTKEY = 0x0312;
		private const uint MOD_ALT = 0x1;
		private const uint MOD_CONTROL = 0x2;
		private const uint MOD_SHIFT = 0x4;
		private const uint MOD_WIN = 0x8;

		private delegate void delHotKeyBinding(HotKeyBinding hotKeyBinding);

		/// <summary>
		/// Hidden window (a control without a parent) that owns the registered hotkeys and
		/// receives WM_HOTKEY.
		/// </summary>
		private class HotKeyWindow : Control
		{
			private HotKeyModule _module;

			public HotKeyWindow(HotKeyModule module)
			{
				_module = module;
				CreateHandle();
			}

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == WM_HOTKEY)
					_module.hotKeyPressed((int) m.WParam);
				base.WndProc(ref m);
			}
		}

		private IFramework _framework = null;
		private IConfiguration _configurationModule = null;
		private SettingsTree _settingsTree = null;
		private GUI.CtrlConfiguration _ctrlConfiguration = null;
		private HotKeyWindow _window = null;
		private EventHandler _configurationModulePreSaveEventHandler;

		/// <summary>
		/// Keyed by the registering IModule; each value is a ModuleHotKeyBinding.
		/// </summary>
		private Hashtable _moduleHotKeyBindings;
		/// <summary>
		/// System hotkey id (int) -> the HotKeyBinding registered under it. The tab changes the
		/// HotKey objects in place, so the ids are what gets unregistered.
		/// </summary>
		private Hashtable _registeredHotKeys;
		private int _nextHotKeyId = 1;

		public HotKeyModule()
		{
			_moduleHotKeyBindings = new Hashtable();
			_registeredHotKeys = new Hashtable();
			_configurationModulePreSaveEventHandler = new EventHandler(_configurationModule_PreSave);
		}

		#region ModuleBase methods implementation
		public override string GetModuleId()
		{
			return Constants.ModuleId;
		}

		public override string GetModuleName()
		{
			return Constants.ModuleName;
		}

		public override void InitializeModule(IFramework framework)
		{
			_framework = framework;
			_framework.InvokeOnBaseThread(new MethodInvoker(createWindow), new object[0]);
			_framework.RequestImplementingModule(this, "IConfiguration");
		}

		public override void IModuleLoaded(string requestedInterface, IModule module)
		{
			if (requestedInterface == "IConfiguration")
				setConfigurationModule((IConfiguration) module);
		}

		public override void IModuleUnloaded(string requestedInterface, IModule module)
		{
			if (requestedInterface == "IConfiguration")
				setConfigurationModule(null);
		}

		public override void ShutdownModule(bool frameworkShutdown)
		{
			unregisterHotKeys();
			_framework.InvokeOnBaseThread(new MethodInvoker(destroyWindow), new object[0]);
			if (!frameworkShutdown)
				setConfigurationModule(null);
		}
		#endregion

		#region IHotKey
		public void RegisterAction(IModule module, HotKeyAction action)
		{
			removeHotKeyBindings(module, action);
			ModuleHotKeyBinding moduleHotKeyBinding = (ModuleHotKeyBinding) _moduleHotKeyBindings[module];
			if (moduleHotKeyBinding == null)
			{
				moduleHotKeyBinding = new ModuleHotKeyBinding(module);
				_moduleHotKeyBindings.Add(module, moduleHotKeyBinding);
			}
			HotKeyBinding hotKeyBinding = new HotKeyBinding(getStoredHotKey(module, action), action);
			moduleHotKeyBinding.HotKeyBindings.Add(hotKeyBinding);
			registerHotKey(hotKeyBinding);
		}

		public IEnumerator GetRegisteredActions(IModule module)
		{
			ArrayList actions = new ArrayList();
			ModuleHotKeyBinding moduleHotKeyBinding = (ModuleHotKeyBinding) _moduleHotKeyBindings[module];
			if (moduleHotKeyBinding != null)
			{
				foreach (HotKeyBinding hotKeyBinding in moduleHotKeyBinding.HotKeyBindings)
					actions.Add(hotKeyBinding.HotKeyAction);
			}
			return actions.GetEnumerator();
		}

		/// <summary>
		/// The stored setting of the action stays, so registering it again brings its key back.
		/// </summary>
		public void UnregisterAction(IModule module, HotKeyAction action)
		{
			removeHotKeyBindings(module, action);
		}

		public void UnregisterActions(IModule module)
		{
			removeHotKeyBindings(module, null);
		}
		#endregion

		/// <summary>
		/// Removes the module's bindings equal to the action (all of them when action is null)
		/// and unregisters their keys; a module left without bindings leaves the table.
		/// </summary>
		private void removeHotKeyBindings(IModule module, HotKeyAction action)
		{
			ModuleHotKeyBinding moduleHotKeyBinding = (ModuleHotKeyBinding) _moduleHotKeyBindings[module];
			if (moduleHotKeyBinding != null)
			{
				foreach (HotKeyBinding hotKeyBinding in moduleHotKeyBinding.HotKeyBindings.ToArray())
				{
					if (action == null || hotKeyBinding.HotKeyAction.Equals(action))
					{
						unregisterHotKey(hotKeyBinding);
						moduleHotKeyBinding.HotKeyBindings.Remove(hotKeyBinding);
					}
				}
				if (moduleHotKeyBinding.HotKeyBindings.Count == 0)
					_moduleHotKeyBindings.Remove(module);
			}
		}

		#region System hotkeys
		private void createWindow()
		{
			_window = new HotKeyWindow(this);
		}

		private void destroyWindow()
		{
			_window.Dispose();
		}

		private void registerHotKey(HotKeyBinding hotKeyBinding)
		{
			if (hotKeyBinding.HotKey != null)
				_framework.InvokeOnBaseThread(new delHotKeyBinding(registerHotKeyOnWindowThread), new object[] {hotKeyBinding});
		}

		private void registerHotKeyOnWindowThread(HotKeyBinding hotKeyBinding)
		{
			uint modifiers = 0;
			if ((hotKeyBinding.HotKey.ModifierKeys & HotKey.Modifiers.Alt) > 0)
				modifiers |= MOD_ALT;
			if ((hotKeyBinding.HotKey.ModifierKeys & HotKey.Modifiers.Control) > 0)
				modifiers |= MOD_CONTROL;
			if ((hotKeyBinding.HotKey.ModifierKeys & HotKey.Modifiers.Shift) > 0)
				modifiers |= MOD_SHIFT;
			if ((hotKeyBinding.HotKey.ModifierKeys & HotKey.Modifiers.Win) > 0)
				modifiers |= MOD_WIN;

			int id = _nextHotKeyId++;
			// A combination another program holds is not registered and so does nothing.
			if (RegisterHotKey(_window.Handle, id, modifiers, (uint) hotKeyBinding.HotKey.Key) != 0)
				_registeredHotKeys.Add(id, hotKeyBinding);
		}

		private void unregisterHotKey(HotKeyBinding hotKeyBinding)
		{
			_framework.InvokeOnBaseThread(new delHotKeyBinding(unregisterHotKeyOnWindowThread), new object[] {hotKeyBinding});
		}

		/// <summary>
		/// With null, every registered hotkey is unregistered.
		/// </summary>
		private void unregisterHotKeyOnWindowThread(HotKeyBinding hotKeyBinding)
		{
			foreach (int id in new ArrayList(_registeredHotKeys.Keys))
			{
				if (hotKeyBinding == null || _registeredHotKeys[id] == hotKeyBinding)
				{
					UnregisterHotKey(_window.Handle, id);
					_registeredHotKeys.Remove(id);
				}
			}
		}

		private void registerHotKeys()
		{
			foreach (ModuleHotKeyBinding moduleHotKeyBinding in _moduleHotKeyBindings.Values)
			{
				foreach (HotKeyBinding hotKeyBinding in moduleHotKeyBinding.HotKeyBindings)
					registerHotKey(hotKeyBinding);
			}
		}

		private void unregisterHotKeys()
		{
			unregisterHotKey(null);
		}

		/// <summary>
		/// Called from the hidden window's WndProc, so the action runs on the base thread.
		/// </summary>
		private void hotKeyPressed(int id)
		{
			HotKeyBinding hotKeyBinding = (HotKeyBinding) _registeredHotKeys[id];
			if (hotKeyBinding != null)
				hotKeyBinding.HotKeyAction.Action(hotKeyBinding.HotKeyAction);
		}
		#endregion

		#region Settings
		private void setConfigurationModule(IConfiguration module)
		{
			if (module != null && _configurationModule == null)
			{
				_configurationModule = module;
				_settingsTree = _configurationModule.GetSettings(this);
				if (_settingsTree == null)
				{
					_settingsTree = new SettingsTree(this.GetModuleId());
					_configurationModule.SetSettings(this, _settingsTree);
				}
				setSettings();
				_configurationModule.PreSave += _configurationModulePreSaveEventHandler;

				_ctrlConfiguration = new GUI.CtrlConfiguration();
				_ctrlConfiguration.Initialise(this, _moduleHotKeyBindings);
				_ctrlConfiguration.SettingsSaved += new EventHandler(_ctrlConfiguration_SettingsSaved);
				_configurationModule.SetConfigurationPanel(this, _ctrlConfiguration);
			}
			else if (_configurationModule != null && module == null)
			{
				_configurationModule.SetConfigurationPanel(this, null);
				_configurationModule.PreSave -= _configurationModulePreSaveEventHandler;
				_configurationModule = null;
			}
		}

		/// <summary>
		/// The option of an action's setting: owner module id, separator, action id.
		/// </summary>
		private string getSettingOption(IModule module, HotKeyAction action)
		{
			return module.GetModuleId() + Constants.SettingSeperator + action.Id;
		}

		private HotKey getStoredHotKey(IModule module, HotKeyAction action)
		{
			if (_settingsTree != null)
			{
				IEnumerator settings = _settingsTree[Constants.SettingHotKey];
				while (settings.MoveNext())
				{
					Setting setting = (Setting) settings.Current;
					if (setting.Option == getSettingOption(module, action) && setting.Value != null)
						return HotKey.Parse(setting.Value);
				}
			}
			return null;
		}

		/// <summary>
		/// Gives the actions registered before the settings arrived their stored keys.
		/// </summary>
		private void setSettings()
		{
			unregisterHotKeys();
			foreach (ModuleHotKeyBinding moduleHotKeyBinding in _moduleHotKeyBindings.Values)
			{
				foreach (HotKeyBinding hotKeyBinding in moduleHotKeyBinding.HotKeyBindings)
					hotKeyBinding.HotKey = getStoredHotKey(moduleHotKeyBinding.Module, hotKeyBinding.HotKeyAction);
			}
			registerHotKeys();
		}

		/// <summary>
		/// Rewrites the settings of the registered actions, one per bound action; the settings of
		/// actions not registered in this run stay.
		/// </summary>
		private void syncSettings()
		{
			Hashtable hotKeys = new Hashtable();
			foreach (ModuleHotKeyBinding moduleHotKeyBinding in _moduleHotKeyBindings.Values)
			{
				foreach (HotKeyBinding hotKeyBinding in moduleHotKeyBinding.HotKeyBindings)
					hotKeys[getSettingOption(moduleHotKeyBinding.Module, hotKeyBinding.HotKeyAction)] = hotKeyBinding.HotKey;
			}

			IEnumerator settings = _settingsTree[Constants.SettingHotKey];
			while (settings.MoveNext())
			{
				Setting setting = (Setting) settings.Current;
				if (setting.Option != null && hotKeys.ContainsKey(setting.Option))
					_settingsTree.RemoveSetting(setting);
			}
			foreach (string option in hotKeys.Keys)
			{
				if (hotKeys[option] != null)
					_settingsTree.AddSetting(new Setting(Constants.SettingHotKey, option, hotKeys[option].ToString()));
			}
		}

		private void _configurationModule_PreSave(object sender, EventArgs e)
		{
			syncSettings();
		}

		private void _ctrlConfiguration_SettingsSaved(object sender, EventArgs e)
		{
			unregisterHotKeys();
			registerHotKeys();
			syncSettings();
		}
		#endregion
	}
}
