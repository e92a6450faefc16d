/*
 * Runs as a framework module that shows the active Windows power scheme as a tray icon, offers the
 * schemes in a tray menu and as hotkeys, and switches schemes on request. At initialization it
 * starts a background thread that polls the active scheme, then asks the framework for tray,
 * configuration, hotkey and popup modules, attaching to each when it arrives. Its settings tree
 * selects which schemes appear in the menu, which icon each scheme gets, and whether and how often
 * the poll runs. The tree starts with a default and is replaced by the configuration module's
 * stored tree, and every change to it reruns setSettings. _currentActivePowerScheme and the module
 * references are shared between the UI thread and the polling thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using System.Collections;
using System.Resources;

using syneRia.Framework.Bases;
using syneRia.Framework.Interfaces;
using syneRia.Modules.Systray.Interfaces;
using syneRia.Modules.Configuration;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.HotKey;
using syneRia.Modules.HotKey.Interfaces;
using syneRia.Modules.NotifyPopup.Interfaces;

namespace syneRia.Modules.PowerManagement
{
	public class PowerManagementModule : ModuleBase
	{
		private PowerManagement _powerManagement;
		private SettingsTree _settingsTree;
		UserCtrlSettings _settingsPanel;
		private EventHandler _settingsTreeSettingsTreeChangedEventHandler;
		private EventHandler _systrayModuleSystrayMenuPopupEventHandler;
		private ArrayList _powerSchemeMenuItems;
		/// <summary>
		/// Keyed by PowerScheme, whose equality and hash use only the index, so one scheme index
		/// can hold only one menu item.
		/// </summary>
		private Hashtable _PowerSchemeToMenuItem;

		private Bitmap _bitmapLow;
		private Icon _iconLow;
		private Bitmap _bitmapMedium;
		private Icon _iconMedium;
		private Bitmap _bitmapHigh;
		private Icon _iconHigh;
		private Bitmap _bitmapUnknown;
		private Icon _iconUnknown;
		private Bitmap _bitmapPowerManagementBig;

		ISystray _systrayModule = null;
		IConfiguration _configurationModule = null;
		IHotKey _hotKeyModule = null;
		INotifyPopup _notifyPopupModule = null;
		Icon _currentIconInSystray;
		Thread _iconRefresh;
		int _iconRefreshInterval = 30;
		/// <summary>
		/// Keys are boxed uint scheme indexes, so lookups must use a uint: looking up an int 3
		/// would not find a uint 3 key.
		/// </summary>
		Hashtable _powerSchemeIndexToIcon;
		PowerScheme _currentActivePowerScheme = null;

		public Bitmap BitmapLow
		{
			get{
				return _bitmapLow;
			}
		}

		public Bitmap BitmapMedium
		{
			get{
				return _bitmapMedium;
			}
		}

		public Bitmap BitmapHigh
		{
			get{
				return _bitmapHigh;
			}
		}

		public Bitmap BitmapUnknown
		{
			get{
				return _bitmapUnknown;
			}
		}

		public PowerManagementModule()
		{
			// Constructing PowerManagement here lets initDefaultSettingsTree below enumerate the
			// schemes.
			_powerManagement = new PowerManagement();
			_settingsTree = new SettingsTree(GetModuleId());
			_settingsPanel = new UserCtrlSettings();
			_powerSchemeMenuItems = new ArrayList();
			_PowerSchemeToMenuItem = new Hashtable();
			_systrayModuleSystrayMenuPopupEventHandler = new EventHandler(_systrayModule_SystrayMenuPopup);
			_settingsTreeSettingsTreeChangedEventHandler = new EventHandler(_settingsTree_SettingsTreeChanged);

			// Load bitmaps
			_bitmapLow = new Bitmap(typeof(PowerManagementModule), "low_icon.png");
			_bitmapMedium = new Bitmap(typeof(PowerManagementModule), "medium_icon.png");
			_bitmapHigh = new Bitmap(typeof(PowerManagementModule), "high_icon.png");
			_bitmapUnknown = new Bitmap(typeof(PowerManagementModule), "unknown_icon.png");
			_bitmapPowerManagementBig = new Bitmap(typeof(PowerManagementModule), "large_icon.png");

			// Convert bitmaps to icons
			_iconLow = Icon.FromHandle(_bitmapLow.GetHicon());
			_iconMedium = Icon.FromHandle(_bitmapMedium.GetHicon());
			_iconHigh = Icon.FromHandle(_bitmapHigh.GetHicon());
			_iconUnknown = Icon.FromHandle(_bitmapUnknown.GetHicon());

			_currentIconInSystray = null;
			_powerSchemeIndexToIcon = new Hashtable();

			initDefaultSettingsTree();
		}

		/// <summary>
		/// Adds one usedPowerScheme setting per enumerated scheme, so every scheme is in the tray
		/// menu until the configuration says otherwise; if enumeration fails the tree gets no such
		/// entries.
		/// </summary>
		private void initDefaultSettingsTree()
		{
			IEnumerator powerSchemes = _powerManagement.PowerSchemes;
			if(powerSchemes != null)
			{
				while(powerSchemes.MoveNext())
					_settingsTree.AddSetting(new Setting(Constants.SettingUsedPowerScheme, null, ((PowerScheme)(powerSchemes.Current)).Index.ToString()));
			}
		}

		/// <summary>
		/// refreshIconTable ends by refreshing the icon, so the new icon mapping is in place before
		/// the icon is drawn; the poll settings are applied last.
		/// </summary>
		private void setSettings()
		{
			refreshSystrayMenu();
			refreshIconTable();
			refreshPowerScheme();
			refreshPeriodicPowerSchemeCheck();
		}
		
		/// <summary>
		/// Rebuilds both collections from scratch from the usedPowerScheme settings, then replaces
		/// this module's tray menu if a tray module is attached.
		/// </summary>
		private void refreshSystrayMenu()
		{
			_powerSchemeMenuItems.Clear();
			_PowerSchemeToMenuItem.Clear();
			IEnumerator usedSettings = _settingsTree[Constants.SettingUsedPowerScheme];
			if(usedSettings != null)
			{
				while(usedSettings.MoveNext())
				{
					Setting setting = (Setting)(usedSettings.Current);
					try
					{
						// A value that does not parse or that matches no enumerated scheme makes
						// scheme null, so scheme.Name throws and the catch skips that setting; a
						// duplicate index makes Hashtable.Add throw, which also skips it.
						PowerScheme scheme = _powerManagement.GetPowerSchemeByIndex(UInt32.Parse(setting.Value));
						MenuItem item = new MenuItem(scheme.Name);
						item.Click += new EventHandler(schemeItem_Click);
						_PowerSchemeToMenuItem.Add(scheme, item);
						_powerSchemeMenuItems.Add(item);
					}
					catch{}
				}
			}

			if(_systrayModule != null)
				_systrayModule.SetSystrayMenu(this, (MenuItem[])(_powerSchemeMenuItems.ToArray(typeof(MenuItem))));
		}

		private void setHotKeys()
		{
			// unregister hotkeys
			if(_hotKeyModule != null)
			{
				// The registered actions are copied into a list first, so unregistering does not
				// happen while their enumeration is in progress.
				IEnumerator rA = _hotKeyModule.GetRegisteredActions(this);
				ArrayList actions = new ArrayList();
				if(rA != null)
					while(rA.MoveNext())
						actions.Add(rA.Current);
				foreach(HotKeyAction action in actions)
					_hotKeyModule.UnregisterAction(this, action);

				// register hotkeys
				rA = _powerManagement.PowerSchemes;
				if(rA != null)
				{
					while(rA.MoveNext())
					{
						PowerScheme scheme = (PowerScheme)(rA.Current);
						// The action id is built from the index, for example
						// "powerManagementActionActivateScheme3" for scheme 3, and the scheme
						// itself travels as the action's extra data for activatePowerSchemeHotKey.
						_hotKeyModule.RegisterAction(this, new HotKeyAction("powerManagementActionActivateScheme" + scheme.Index.ToString(), "Activate \""+scheme.Name+"\"", "Use this hotkey to activate the \""+scheme.Name+"\" power scheme", new syneRia.Modules.HotKey.Action(activatePowerSchemeHotKey), scheme, this));
					}
				}
			}
		}

		/// <summary>
		/// Setting.Option holds the scheme index and Setting.Value the icon level; an unparsable
		/// option or a second entry for the same index throws inside the try and is skipped, so the
		/// first entry wins.
		/// </summary>
		private void refreshIconTable()
		{
			_powerSchemeIndexToIcon.Clear();
			IEnumerator iconSettings = _settingsTree[Constants.SettingIconPowerScheme];
			if(iconSettings != null)
			{
				while(iconSettings.MoveNext())
				{
					Setting setting = (Setting)(iconSettings.Current);
					try
					{
						if(setting.Value == Constants.SettingIconLow)
							_powerSchemeIndexToIcon.Add(UInt32.Parse(setting.Option), _iconLow);
						else if(setting.Value == Constants.SettingIconMedium)
							_powerSchemeIndexToIcon.Add(UInt32.Parse(setting.Option), _iconMedium);
						else if(setting.Value == Constants.SettingIconHigh)
							_powerSchemeIndexToIcon.Add(UInt32.Parse(setting.Option), _iconHigh);
					}
					catch{}
				}
			}
			refreshIcon();
		}

		/// <summary>
		/// Starts from the current state, a running thread and the current interval, so missing or
		/// unparsable settings change nothing; with several entries the last parsable one wins.
		/// </summary>
		private void refreshPeriodicPowerSchemeCheck()
		{
			bool doPeriodicPowerSchemeCheck = (_iconRefresh != null);
			int iconRefreshInterval = _iconRefreshInterval;
			IEnumerator settings = _settingsTree[Constants.SettingPeriodicPowerSchemeCheck];
			if(settings != null)
			{
				while(settings.MoveNext())
				{
					Setting setting = (Setting)(settings.Current);
					try
					{
						doPeriodicPowerSchemeCheck = Boolean.Parse(setting.Value);
					}
					catch{}
				}
			}

			settings = _settingsTree[Constants.SettingPeriodicPowerSchemeCheckInterval];
			if(settings != null)
			{
				while(settings.MoveNext())
				{
					Setting setting = (Setting)(settings.Current);
					try
					{
						iconRefreshInterval = Int32.Parse(setting.Value);
					}
					catch{}
				}
			}

			setPeriodicPowerSchemeCheck(doPeriodicPowerSchemeCheck, iconRefreshInterval);
		}

		private void activatePowerSchemeHotKey(HotKeyAction action)
		{
			setActivePowerScheme((PowerScheme)action.Extra);
		}
		
		private void schemeItem_Click(object sender, EventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			// Finds the scheme again by the menu item's caption, so of two schemes whose names
			// differ only in case, both items activate the one enumerated first.
			setActivePowerScheme(_powerManagement.GetPowerSchemeByName(item.Text));
		}

		/// <summary>
		/// State and icon change only when the native call succeeds. Updating
		/// _currentActivePowerScheme here means the polling thread sees no change afterwards and
		/// shows no "other application" popup for a switch made by this module.
		/// </summary>
		private void setActivePowerScheme(PowerScheme powerScheme)
		{
			if(powerScheme != null)
			{
				if(_powerManagement.SetActivePowerScheme(powerScheme))
				{
					_currentActivePowerScheme = powerScheme;
					setIcon(powerScheme);
				}
			}
		}

		/// <summary>
		/// Rereads the active scheme when the menu opens so the check mark follows switches made
		/// elsewhere. The == compares references, which matches because every PowerScheme comes
		/// from the same cached list.
		/// </summary>
		private void _systrayModule_SystrayMenuPopup(object sender, EventArgs e)
		{
			PowerScheme curScheme = refreshPowerScheme();

			foreach(PowerScheme scheme in _PowerSchemeToMenuItem.Keys)
			{
				((MenuItem)_PowerSchemeToMenuItem[scheme]).Checked = (curScheme == scheme);
			}
		}

		private void _settingsTree_SettingsTreeChanged(object sender, EventArgs e)
		{
			setSettings();
		}

		private void iconRefreshThread()
		{
			while(true)
			{
				// The interval is reread every cycle, so a new value takes effect after the
				// current sleep. Sleeping first leaves the icon at start to the settings, which
				// the module is still loading when this thread starts.
				Thread.Sleep(_iconRefreshInterval * 1000);
				// old is compared with the value refreshIcon stores, so a popup appears only when
				// the scheme changed between polls without going through setActivePowerScheme.
				PowerScheme old = _currentActivePowerScheme;
				refreshIcon();
				// Read once, as the UI thread clears it when the popup module unloads.
				INotifyPopup notifyPopupModule = _notifyPopupModule;
				if(old != _currentActivePowerScheme && _currentActivePowerScheme != null && notifyPopupModule != null)
					notifyPopupModule.ShowNotifyPopup(_bitmapPowerManagementBig, GetModuleName(), "An other application changed the power scheme to \""+_currentActivePowerScheme.Name+"\".", 10);
			}
		}

		/// <summary>
		/// An index with no configured icon falls back to the unknown icon; the tooltip names the
		/// scheme.
		/// </summary>
		private void setIcon(PowerScheme powerScheme)
		{
			Icon icon = (Icon)_powerSchemeIndexToIcon[powerScheme.Index];
			if(icon == null)
				icon = _iconUnknown;

			if(_currentIconInSystray == null || _currentIconInSystray != icon)
			{
				// Read once, as the UI thread clears it when the tray module unloads.
				ISystray systrayModule = _systrayModule;
				if(systrayModule != null)
					systrayModule.SetSystrayIcon(this, icon, "Active powerscheme: \"" + powerScheme.Name + "\"", null);
			}
		}

		private PowerScheme refreshPowerScheme()
		{
			// Returns null when the active scheme cannot be read or is not among the enumerated
			// schemes, and stores that null too.
			return (_currentActivePowerScheme = _powerManagement.GetActivePowerScheme());
		}

		private void refreshIcon()
		{
			// An active scheme that is none of the enumerated ones leaves the icon as it is.
			PowerScheme powerScheme = refreshPowerScheme();
			if(powerScheme != null)
				setIcon(powerScheme);
		}

		/// <summary>
		/// The interval is in seconds because the thread sleeps interval * 1000 milliseconds. A
		/// value outside 10 to 120 is ignored, so 5 keeps the previous value while 60 gives a 60000
		/// ms sleep. A thread is created only when none runs, and an abort only happens when one
		/// does.
		/// </summary>
		private void setPeriodicPowerSchemeCheck(bool doCheck, int interval)
		{
			if(interval >= 10 && interval <= 120)
				_iconRefreshInterval = interval;

			if( doCheck && _iconRefresh == null)
			{
				_iconRefresh = new Thread(new ThreadStart(iconRefreshThread));
				_iconRefresh.Name = "syneRia.PowerManagementModule.PeriodicPowerManagementSchemeCheck";
				_iconRefresh.Start();
			}
			else if(!doCheck && _iconRefresh != null)
			{
				_iconRefresh.Abort();
				_iconRefresh = null;
			}
		}

		public override String GetModuleId()
		{
			return Constants.ModuleId;
		}

		public override String GetModuleName()
		{
			return Constants.ModuleName;
		}

		public override void InitializeModule(IFramework framework)
		{
			// The poll starts before any other module is attached, which is why iconRefreshThread
			// sleeps before its first refresh.
			setPeriodicPowerSchemeCheck(true, 30);
			framework.RequestImplementingModule(this, "ISystray");
			framework.RequestImplementingModule(this, "IConfiguration");
			framework.RequestImplementingModule(this, "IHotKey");
			framework.RequestImplementingModule(this, "INotifyPopup");
		}

		/// <summary>
		/// Dispatches by the requested interface name; a name not requested in InitializeModule is
		/// ignored.
		/// </summary>
		public override void IModuleLoaded(String requestedInterface, IModule module)
		{
			if(requestedInterface.Equals("ISystray"))
				setSystrayModule((ISystray)module);
			else if(requestedInterface.Equals("IConfiguration"))
				setConfigurationModule((IConfiguration)module);
			else if(requestedInterface.Equals("IHotKey"))
				setHotKeyModule((IHotKey)module);
			else if(requestedInterface.Equals("INotifyPopup"))
				setNotifyPopupModule((INotifyPopup)module);
		}

		public override void IModuleUnloaded(String requestedInterface, IModule module)
		{
			if(requestedInterface.Equals("ISystray"))
				setSystrayModule(null);
			else if(requestedInterface.Equals("IConfiguration"))
				setConfigurationModule(null);
			else if(requestedInterface.Equals("IHotKey"))
				setHotKeyModule(null);
			else if(requestedInterface.Equals("INotifyPopup"))
				setNotifyPopupModule(null);
		}

		/// <summary>
		/// On a framework shutdown the other modules are not detached, but the polling thread is
		/// aborted in both cases.
		/// </summary>
		public override void ShutdownModule(bool frameworkShutdown)
		{
			if(!frameworkShutdown)
			{
				setSystrayModule(null);
				setConfigurationModule(null);
				setHotKeyModule(null);
				setNotifyPopupModule(null);
			}
			if(_iconRefresh != null)
				_iconRefresh.Abort();
			_iconRefresh = null;
		}

		/// <summary>
		/// Only the first non-null tray module is taken; attaching reruns setSettings so the menu
		/// and icon appear at once, and detaching removes the handler, menu and icon before the
		/// field is cleared.
		/// </summary>
		private void setSystrayModule(ISystray module)
		{
			if(module != null && _systrayModule == null)
			{
				_systrayModule = module;
				_systrayModule.SystrayMenuPopup += _systrayModuleSystrayMenuPopupEventHandler;
				setSettings();
			}
			else if(module == null && _systrayModule != null)
			{
				_systrayModule.SystrayMenuPopup -= _systrayModuleSystrayMenuPopupEventHandler;
				_systrayModule.RemoveSystrayMenu(this);
				_systrayModule.RemoveSystrayIcon(this);
				_systrayModule = null;
			}
		}

		private void setConfigurationModule(IConfiguration module)
		{
			if(module != null && _configurationModule == null)
			{
				_configurationModule = module;
				// A stored tree replaces the default one and is applied immediately; without one,
				// the default tree is handed to the configuration module for storage.
				SettingsTree settingsTree = _configurationModule.GetSettings(this);
				if(settingsTree != null)
				{
					_settingsTree = settingsTree;
					setSettings();
				}
				else
					_configurationModule.SetSettings(this, _settingsTree);
				// Subscribes to whichever tree is current after the choice above, so later edits
				// rerun setSettings.
				_settingsTree.SettingsTreeChanged += _settingsTreeSettingsTreeChangedEventHandler;
				UserCtrlSettings panel = new UserCtrlSettings();
				panel.Init(_powerManagement, _settingsTree, this);
				_configurationModule.SetConfigurationPanel(this, panel);
			}
			else if(_configurationModule != null && module == null)
			{
				_settingsTree.SettingsTreeChanged -= _settingsTreeSettingsTreeChangedEventHandler;
				_configurationModule.SetConfigurationPanel(this, null);
				_configurationModule = null;
			}
		}

		private void setHotKeyModule(IHotKey module)
		{
			if(module != null && _hotKeyModule == null)
			{
				_hotKeyModule = module;
				setHotKeys();
			}
			else if(_hotKeyModule != null && module == null)
			{
				// Removes every hotkey action this module registered before the reference is
				// dropped.
				_hotKeyModule.UnregisterActions(this);
				_hotKeyModule = null;
			}
		}

		private void setNotifyPopupModule(INotifyPopup module)
		{
			if(module != null && _notifyPopupModule == null)
			{
				_notifyPopupModule = module;
			}
			else if(module == null && _notifyPopupModule != null)
			{
				_notifyPopupModule = null;
			}
		}

		public bool IsConfigurationPanelAvailable()
		{
			return true;
		}

		public UserControl GetConfigurationPanel()
		{
			// Init runs on each call so the panel always reflects the current tree, which may have
			// been replaced since the last call.
			_settingsPanel.Init(_powerManagement, _settingsTree, this);
			return _settingsPanel;
		}

		public void SaveConfigurationPanelSettings()
		{
			// The panel writes its values into the tree first; setSettings then applies them.
			_settingsPanel.SaveSettings();
			setSettings();
		}

		public void SetSettings(SettingsTree settingsTree)
		{
			// Replacing the tree applies it at once through setSettings.
			_settingsTree = settingsTree;
			setSettings();
		}

		public SettingsTree GetSettings()
		{
			return _settingsTree;
		}
	}
}
