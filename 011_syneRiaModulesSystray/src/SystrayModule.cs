/*
 * Puts a tray icon and a shared right-click menu on screen for a module host. The menu merges
 * per-module submenus with fixed About and Exit items, and modules may also show their own tray
 * icons. Registered submenus live in _moduleMenuItems, and their display order lives in
 * _moduleMenuItemsOrder. Saved positions come from a settings tree that a configuration module
 * supplies once it loads; positions for modules not yet registered are parked by module id until
 * those modules register. refreshContextMenu rebuilds the whole menu from these tables.
 * InitializeModule must run before any icon call, because it stores _framework and creates the
 * default icon and the menu.
 */
namespace syneRia.Modules.Systray {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using syneRia.Framework.Bases;
    using syneRia.Framework.Interfaces;
        using syneRia.Modules.Systray.Gui;
    
    using syneRia.Modules.Configuration;
    using syneRia.Modules.Configuration.Interfaces;

    public class SystrayModule : ModuleBase, Interfaces.ISystray {
    	private static string id = "systrayModule";
        private static string name = "Systray";
        private static string description = "Display systray icon and menu";
        private static double version = 1.0;
        
        /// <summary>
        /// Shared by every instance and reloaded by each constructor from an embedded
        /// "mainicon.ico" resource resolved against SystrayModule's namespace; it is used for the
        /// default tray icon and the About dialog.
        /// </summary>
        private static Icon defaultIcon = null;

        private IFramework _framework = null;
        /// <summary>
        /// Visible only while no module icon exists: setSystrayIcon hides it, and removeSystrayIcon
        /// shows it again when the last module icon is removed.
        /// </summary>
        private NotifyIconEx _defaultNotifyIcon = null;
        /// <summary>
        /// One menu is shared by the default icon and every module icon; it stays null until
        /// initGuiElements runs, so refreshContextMenu does nothing before then.
        /// </summary>
        private ContextMenu _contextMenu = null;

        private IConfiguration _configurationModule = null;
		/// <summary>
		/// Starts as an empty tree under this module's id and is replaced by the configuration
		/// module's stored tree when one exists.
		/// </summary>
		private SettingsTree _settingsTree = null;

        /// <summary>
        /// A value type, so reading it from the Hashtable yields a copy; changes made through its
        /// reference fields (the MenuItem and the ArrayList) still reach the stored entry, but
        /// reassigning a field of the copy would not.
        /// </summary>
        private struct ModuleMenuItem {
			public IModule OwnerModule;
			public MenuItem RootMenuItem;
			/// <summary>
			/// Records every handler attached to RootMenuItem.Click, so the same delegate is never
			/// attached twice and RemoveSystrayMenu can detach them all.
			/// </summary>
			public ArrayList RootMenuItemClickEventHandlers;

			public ModuleMenuItem(IModule ownerModule, MenuItem rootMenuItem) {
				RootMenuItemClickEventHandlers = new ArrayList();
				OwnerModule = ownerModule;
				RootMenuItem = rootMenuItem;
			}
		}

		/// <summary>
		/// Holds the state one module wants its tray icon to show, plus dirty flags; setSystrayIcon
		/// copies only the flagged values onto the NotifyIconEx and then clears the flags. Setters
		/// raise a flag only when the new value differs, by reference for the icon and by value for
		/// the string.
		/// </summary>
		private class IconDisplay {
			private bool _iconChanged = false;
			private bool _tooltipTextChanged = false;
			private bool _iconClickEventHandlerChanged = false;

			private IModule _ownerModule;
			private Icon _icon; 
			private string _tooltipText;
			private EventHandler _iconClickEventHandler;

			private NotifyIconEx _notifyIcon;
			/// <summary>
			/// A fixed forwarder attached to the icon's Click; it calls whatever handler is current
			/// at click time, so replacing the module's handler needs no resubscription.
			/// </summary>
			private EventHandler _iconMouseUpEventHandler;


			#region Properties
			public IModule OwnerModule {
				get {
					return _ownerModule;
				}
				set {
					_ownerModule = value;
				}
			}

			public Icon Icon {
				get {
					return _icon;
				}
				set {
					if (_icon != value) {
						_icon = value;
						_iconChanged = true;
					}
				}
			}

			public string TooltipText {
				get {
					return _tooltipText;
				}
				set {
					if (_tooltipText != value) {
						_tooltipText = value;
						_tooltipTextChanged = true;
					}
				}
			}

			public EventHandler IconClickEventHandler {
				get {
					return _iconClickEventHandler;
				}
				set {
					if (_iconClickEventHandler != value) {
						_iconClickEventHandler = value;
						_iconClickEventHandlerChanged = true;
					}
				}
			}

			public NotifyIconEx NotifyIcon {
				get {
					return _notifyIcon;
				}
				set {
					// Detaching from the old icon before attaching to the new one keeps the
					// forwarder from firing for two icons.
					if (_notifyIcon != null) {
						_notifyIcon.Click -= _iconMouseUpEventHandler;
					}
					_notifyIcon = value;
					if (_notifyIcon != null) {
						_notifyIcon.Click += _iconMouseUpEventHandler;
					}
				}
			}

			public bool IconChanged {
				get {
					return _iconChanged;
				}
			}

			public bool TooltipTextChanged {
				get {
					return _tooltipTextChanged;
				}
			}

			public bool IconClickEventHandlerChanged {
				get {
					return _iconClickEventHandlerChanged;
				}
			}
			#endregion

			/// <summary>
			/// The forwarder must exist before the NotifyIcon setter subscribes it. The remaining
			/// fields are assigned directly, and all flags are set, so the first setSystrayIcon
			/// pass pushes the icon and tooltip.
			/// </summary>
			public IconDisplay(IModule ownerModule, NotifyIconEx notifyIcon, Icon icon, string tooltipText, EventHandler iconClickEventHandler) {
				_iconMouseUpEventHandler = new EventHandler(_notifyIcon_MouseUp);
				
				_ownerModule = ownerModule;
				this.NotifyIcon = notifyIcon;
				_icon = icon;
				_tooltipText = tooltipText;
				_iconClickEventHandler = iconClickEventHandler;

				_iconChanged = true;
				_tooltipTextChanged = true;
				_iconClickEventHandlerChanged = true;
			}

			/// <summary>
			/// Passes the tray icon on as the sender; clicks are ignored while no handler is set.
			/// </summary>
			private void _notifyIcon_MouseUp(object sender, EventArgs e) {
				if (_iconClickEventHandler != null) {
					_iconClickEventHandler(sender, e);
				}
			}

			public void ClearChangedIndicators() {
				_iconChanged = false;
				_tooltipTextChanged = false;
				_iconClickEventHandlerChanged = false;
			}
		}


		#region Events
		/// <summary>
		/// Raised each time the shared menu opens from any tray icon, letting modules adjust their
		/// items just before they are shown.
		/// </summary>
		public event EventHandler SystrayMenuPopup;
		#endregion

		/// <summary>
		/// Maps each IModule to its ModuleMenuItem.
		/// </summary>
		private Hashtable _moduleMenuItems = null;
		/// <summary>
		/// ModuleMenuItemOrder entries; a new entry is inserted before the first entry with a
		/// larger Position.
		/// </summary>
		private ArrayList _moduleMenuItemsOrder = null;
		/// <summary>
		/// Maps a module id string to a boxed int position, kept for modules that have no menu
		/// registered right now.
		/// </summary>
		private Hashtable _unboundModuleMenuItemsOrder = null;
		/// <summary>
		/// Maps each IModule to its IconDisplay; also used as the lock object in setSystrayIcon.
		/// </summary>
		private Hashtable _moduleIconDisplay = null;




		/// <summary>
		/// Only data structures and the About item are built here; tray GUI objects wait for
		/// InitializeModule.
		/// </summary>
		public SystrayModule() {
        	defaultIcon = new Icon(typeof(SystrayModule), "mainicon.ico");
        	
			_moduleMenuItems = new Hashtable();
			_moduleMenuItemsOrder = new ArrayList();
			_unboundModuleMenuItemsOrder = new Hashtable();
			_moduleIconDisplay = new Hashtable();
			_aboutMenuItem = new MenuItem("About...", new System.EventHandler(_aboutMenuItem_onClick));

			initDefaultSettingsTree();
		}

		private void initDefaultSettingsTree() {
			_settingsTree = new SettingsTree(this.GetModuleId());
		}

		/// <summary>
		/// The final refresh adds any menus that modules registered before initialization.
		/// </summary>
		private void initGuiElements() {
            _defaultNotifyIcon = new NotifyIconEx();
            _defaultNotifyIcon.Icon = defaultIcon;
            _defaultNotifyIcon.Text = "syneRia";
            _defaultNotifyIcon.Visible = true;

            _contextMenu = new ContextMenu();
			_contextMenu.Popup += new EventHandler(_contextMenu_Popup);
            _defaultNotifyIcon.ContextMenu = _contextMenu;

            refreshContextMenu();
		}

		/// <summary>
		/// Rebuilds from scratch. First come menus that have an order entry, in list order, then
		/// registered menus without one, in Hashtable order, then a separator, About, another
		/// separator and Exit. For example, with order entries A(1) and B(5) and menus for B, C and
		/// D, the menu shows B, then C and D, then the fixed items.
		/// </summary>
		private void refreshContextMenu() {
			if (_contextMenu != null) {
				_contextMenu.MenuItems.Clear();
				Hashtable processedModuleMenuItems = new Hashtable();
				foreach (ModuleMenuItemOrder moduleMenuItemOrder in _moduleMenuItemsOrder) {
					if (_moduleMenuItems.ContainsKey(moduleMenuItemOrder.Module)) {
						ModuleMenuItem moduleMenuItem = (ModuleMenuItem) _moduleMenuItems[moduleMenuItemOrder.Module];
						_contextMenu.MenuItems.Add(moduleMenuItem.RootMenuItem);
						processedModuleMenuItems.Add(moduleMenuItemOrder.Module, null);
					}
				}
				foreach (IModule module in _moduleMenuItems.Keys) {
					if (!processedModuleMenuItems.ContainsKey(module)) {
						ModuleMenuItem moduleMenuItem = (ModuleMenuItem) _moduleMenuItems[module];
						_contextMenu.MenuItems.Add(moduleMenuItem.RootMenuItem);
					}
				}

				_contextMenu.MenuItems.Add(new MenuItem("-"));
				_contextMenu.MenuItems.Add(_aboutMenuItem);
				_contextMenu.MenuItems.Add(new MenuItem("-"));
				_contextMenu.MenuItems.Add(new MenuItem("Exit", new EventHandler(_contextMenu_Click)));
			}
		}

        private void _contextMenu_Click(object sender, EventArgs args) {
            this._framework.ShutdownFramework();
        }

		private void onSystrayMenuPopup() {
			if (SystrayMenuPopup != null) {
				SystrayMenuPopup(this, new EventArgs());
			}
		}

		/// <summary>
		/// Each SettingsModuleMenuOrder setting holds a module id in Option and a position in
		/// Value. A module with a registered menu either gets a new order entry or has its existing
		/// entry's Position updated in place without moving it. Positions for unknown ids are
		/// parked. A parse failure or a duplicate parked id throws, and the catch below skips that
		/// one setting.
		/// </summary>
		private void setSettings() {
			IEnumerator settings = _settingsTree[Constants.SettingsModuleMenuOrder];
			if (settings != null) {
				while (settings.MoveNext()) {
					Setting setting = (Setting) settings.Current;
					
					try {
						string moduleId = setting.Option;
						int order = Int32.Parse(setting.Value);
		
						if (moduleId != null && order >= 0) {
							IModule module = null;
							IEnumerator moduleMenuItemKeyEnumerator = _moduleMenuItems.Keys.GetEnumerator();
							while (module == null && moduleMenuItemKeyEnumerator.MoveNext()) {
								IModule currModule = (IModule) moduleMenuItemKeyEnumerator.Current;
								if (currModule.GetModuleId() == moduleId) {
									module = currModule;
								}
							}
							if (module != null) {
								IEnumerator moduleMenuItemOrderEnumerator = _moduleMenuItemsOrder.GetEnumerator();
								int insertPos = -1;
								int count = 0;
								ModuleMenuItemOrder moduleMenuItemOrderRef = null;
								while ((moduleMenuItemOrderRef == null || insertPos == -1) && moduleMenuItemOrderEnumerator.MoveNext()) {
									ModuleMenuItemOrder currModuleMenuItemOrderRef = (ModuleMenuItemOrder) moduleMenuItemOrderEnumerator.Current;
									if (currModuleMenuItemOrderRef.Module == module) {
										moduleMenuItemOrderRef = currModuleMenuItemOrderRef;
									}
									// The insert index is that of the first entry with a larger
									// Position. For example, with positions [2, 7] and order 5,
									// the index is 1.
									if (insertPos == -1 && currModuleMenuItemOrderRef.Position > order) {
										insertPos = count;
									}
									count++;
								}
								if (insertPos == -1) {
									insertPos = _moduleMenuItemsOrder.Count;
								}
								if (moduleMenuItemOrderRef == null) {
									_moduleMenuItemsOrder.Insert(insertPos, new ModuleMenuItemOrder(module, order));
								} else {
									moduleMenuItemOrderRef.Position = order;
								}
							} else {
								// Hashtable.Add throws if this id is already parked, so the first
								// parked value wins.
								_unboundModuleMenuItemsOrder.Add(moduleId, order);
							}
						}
					} catch (Exception) {
					}
				}

				refreshContextMenu();
			}
		}

		/// <summary>
		/// Rewrites the tree as one setting per order entry, with the module id as Option and the
		/// position as Value; nested trees are dropped too.
		/// </summary>
		private void syncSettings() {
			_settingsTree.ClearSettings();
			_settingsTree.ClearSettingsTrees();
			foreach (ModuleMenuItemOrder moduleMenuItemOrder in _moduleMenuItemsOrder) {
				_settingsTree.AddSetting(new Setting(Constants.SettingsModuleMenuOrder, moduleMenuItemOrder.Module.GetModuleId(), moduleMenuItemOrder.Position.ToString()));
			}
		}


		#region Public methods
		#region Module
        public override string GetModuleId() {
            return id;
        }

        public override string GetModuleName() {
            return name;
        }

        public override ModuleClass GetModuleClass() {
        	return ModuleClass.System;
        }

        /// <summary>
        /// The IConfiguration implementer arrives later through IModuleLoaded.
        /// </summary>
        public override void InitializeModule(IFramework framework) {
            _framework = framework;

			_framework.RequestImplementingModule(this, "IConfiguration");

            initGuiElements();
        }
        
        public override void IModuleLoaded(string requestedInterface, IModule module) {
            if (requestedInterface == "IConfiguration") {
                setConfigurationModule((IConfiguration) module);
            }
        }

        public override void IModuleUnloaded(string requestedInterface, IModule module) {
            if (requestedInterface == "IConfiguration") {
                setConfigurationModule(null);
            }
        }

        /// <summary>
        /// Configuration is detached only when this module alone shuts down. All tray icons are
        /// hidden and disposed so none lingers in the notification area.
        /// </summary>
        public override void ShutdownModule(bool frameworkShutdown) {
			if (!frameworkShutdown) {
				setConfigurationModule(null);
			}
			
			foreach (IconDisplay iconDisplay in _moduleIconDisplay.Values) {
				iconDisplay.NotifyIcon.Visible = false;
				iconDisplay.NotifyIcon.Dispose();
			}
			_defaultNotifyIcon.Visible = false;
			_defaultNotifyIcon.Dispose();
        }
        
        /// <summary>
        /// Only the first non-null configuration module is accepted while none is attached. Its
        /// stored tree, if any, replaces ours and is applied through setSettings; otherwise our
        /// tree is handed to it. The panel receives the live _moduleMenuItemsOrder list, and saving
        /// it triggers configPanel_SettingsSaved.
        /// </summary>
        private void setConfigurationModule(IConfiguration module) {
			if (module != null && _configurationModule == null) {
				_configurationModule = module;
				SettingsTree settingsTree = _configurationModule.GetSettings(this);
				if (settingsTree != null) {
					_settingsTree = settingsTree;
					setSettings();
				} else {
					_configurationModule.SetSettings(this, _settingsTree);
				}

				CtrlConfiguration ctrlSettings = new CtrlConfiguration();
				ctrlSettings.Initialise(this, _moduleMenuItemsOrder);
				
				ctrlSettings.SettingsSaved += new EventHandler(configPanel_SettingsSaved);
				
				_configurationModule.SetConfigurationPanel(this, ctrlSettings);
				
			} else if (_configurationModule != null && module == null) {
				_configurationModule.SetConfigurationPanel(this, null);
				_configurationModule = null;
			}
		}
        #endregion
        
		#region Systray
		#region System
		/// <summary>
		/// Reuses or creates the root item, titled with the module name, and replaces its subitems.
		/// A parked position is consumed; otherwise Int32.MaxValue places the module after all
		/// others. With an order entry already present, nothing is re-sorted and no refresh runs,
		/// since the same root item is already in the menu. Example: parked 3 with positions [1, 4]
		/// inserts at index 1.
		/// </summary>
		public void SetSystrayMenu(IModule module, MenuItem[] items) {
			ModuleMenuItem moduleMenuItem;
			
			if (_moduleMenuItems.ContainsKey(module)) {
				moduleMenuItem = (ModuleMenuItem) _moduleMenuItems[module];
				moduleMenuItem.RootMenuItem.MenuItems.Clear();
			} else {
				moduleMenuItem = new ModuleMenuItem(module, new MenuItem(module.GetModuleName()));
				_moduleMenuItems.Add(module, moduleMenuItem);
			}
			if (items != null) {
				moduleMenuItem.RootMenuItem.MenuItems.AddRange(items);
			}

			int feasibleOrder;
			if (_unboundModuleMenuItemsOrder.ContainsKey(module.GetModuleId())) {
				feasibleOrder = (int) _unboundModuleMenuItemsOrder[module.GetModuleId()];
				_unboundModuleMenuItemsOrder.Remove(module.GetModuleId());
			} else {
				feasibleOrder = Int32.MaxValue;
			}

			IEnumerator moduleMenuItemOrderEnumerator = _moduleMenuItemsOrder.GetEnumerator();
			int insertPos = -1;
			int count = 0;
			bool moduleMenuItemOrderFound = false;
			// Stops once the module is found and an insert index is known.
			while ((!moduleMenuItemOrderFound || insertPos == -1) && moduleMenuItemOrderEnumerator.MoveNext()) {
				ModuleMenuItemOrder moduleMenuItemOrderRef = (ModuleMenuItemOrder) moduleMenuItemOrderEnumerator.Current;
				if (moduleMenuItemOrderRef.Module == module) {
					moduleMenuItemOrderFound = true;
				}
				if (insertPos == -1 && moduleMenuItemOrderRef.Position > feasibleOrder) {
					insertPos = count;
				}
				count++;
			}
			if (!moduleMenuItemOrderFound) {
				if (insertPos == -1) {
					insertPos = _moduleMenuItemsOrder.Count;
				}
				_moduleMenuItemsOrder.Insert(insertPos, new ModuleMenuItemOrder(module, feasibleOrder));
				refreshContextMenu();
			}
		}

		/// <summary>
		/// Shares the root item with SetSystrayMenu and also clears its subitems. Text changes only
		/// when a name is given, while Enabled is always set. Because no order entry is created,
		/// such a menu appears after the ordered ones.
		/// </summary>
		public void SetSystrayMainMenuItem(IModule module, String mainMenuEntryName, bool enabled, EventHandler mainModuleMenuItemClick) {
			ModuleMenuItem moduleMenuItem;

			if (_moduleMenuItems.ContainsKey(module)) {
				moduleMenuItem = (ModuleMenuItem) _moduleMenuItems[module];
				moduleMenuItem.RootMenuItem.MenuItems.Clear();
			} else {
				moduleMenuItem = new ModuleMenuItem(module, new MenuItem(module.GetModuleName()));
				_moduleMenuItems.Add(module, moduleMenuItem);
			}
			if (mainMenuEntryName != null) {
				moduleMenuItem.RootMenuItem.Text = mainMenuEntryName;
			}
			moduleMenuItem.RootMenuItem.Enabled = enabled;
			// Contains compares delegates by target and method, so the same handler is attached
			// once.
			if (mainModuleMenuItemClick != null && !moduleMenuItem.RootMenuItemClickEventHandlers.Contains(mainModuleMenuItemClick)) {
				moduleMenuItem.RootMenuItem.Click += mainModuleMenuItemClick;
				moduleMenuItem.RootMenuItemClickEventHandlers.Add(mainModuleMenuItemClick);
			}
			
			refreshContextMenu();
		}

		/// <summary>
		/// Detaches the recorded click handlers and drops the menu. Its order entry, matched by
		/// module id, is removed and its position parked, so a later SetSystrayMenu call from that
		/// id regains its old slot.
		/// </summary>
		public void RemoveSystrayMenu(IModule module) {
			if (_moduleMenuItems.ContainsKey(module)) {
				ModuleMenuItem moduleMenuItem = (ModuleMenuItem) _moduleMenuItems[module];
				foreach (EventHandler eventHandler in moduleMenuItem.RootMenuItemClickEventHandlers) {
					moduleMenuItem.RootMenuItem.Click -= eventHandler;
				}
				moduleMenuItem.RootMenuItem.MenuItems.Clear();
				_moduleMenuItems.Remove(module);
				
				IEnumerator moduleMenuItemOrderEnumerator = _moduleMenuItemsOrder.GetEnumerator();
				ModuleMenuItemOrder moduleMenuItemOrderRef = null;
				while (moduleMenuItemOrderRef == null && moduleMenuItemOrderEnumerator.MoveNext()) {
					ModuleMenuItemOrder currModuleMenuItemOrderRef = (ModuleMenuItemOrder) moduleMenuItemOrderEnumerator.Current;
					if (currModuleMenuItemOrderRef.Module.GetModuleId() == module.GetModuleId()) {
						moduleMenuItemOrderRef = currModuleMenuItemOrderRef;
					}
				}
				if (moduleMenuItemOrderRef != null) {
					_moduleMenuItemsOrder.Remove(moduleMenuItemOrderRef);
					_unboundModuleMenuItemsOrder.Add(moduleMenuItemOrderRef.Module.GetModuleId(), moduleMenuItemOrderRef.Position);
				}

				refreshContextMenu();
			}
		}

		public void SetSystrayIcon(IModule module, Icon icon, string tooltip, EventHandler clickEventHandler) {
			// Tray changes take effect on the base thread, whose message loop gets the icon's clicks.
			_framework.InvokeOnBaseThread(new delSetSystrayIcon(setSystrayIcon), new object[] {module, icon, tooltip, clickEventHandler});
		}

		/// <summary>
		/// Signatures used to marshal the icon calls through InvokeOnBaseThread.
		/// </summary>
		private delegate void delSetSystrayIcon(IModule module, Icon icon, string tooltip, EventHandler clickEventHandler);
		private delegate void delRemoveSystrayIcon(IModule module);

		/// <summary>
		/// A null module is ignored, and a null icon for a module without an icon does nothing. The
		/// click handler is not pushed here, because the IconDisplay forwarder reads it at click
		/// time.
		/// </summary>
		private void setSystrayIcon(IModule module, Icon icon, string tooltip, EventHandler clickEventHandler) {
			if (module != null) {
				lock (_moduleIconDisplay) {
					IconDisplay iconDisplay = null;
					if (_moduleIconDisplay.ContainsKey(module)) {
						// A null icon for a module that already has one removes it; the removal is
						// queued through the public method.
						if (icon == null) {
							RemoveSystrayIcon(module);
						} else {
							iconDisplay = (IconDisplay) _moduleIconDisplay[module];
							iconDisplay.Icon = icon;
							iconDisplay.TooltipText = tooltip;
							iconDisplay.IconClickEventHandler = clickEventHandler;
						}
					} else if (icon != null) {
						// Module icons share the main context menu, so right-clicking any of them
						// shows the same menu.
						NotifyIconEx notifyIcon = new NotifyIconEx();
						notifyIcon.ContextMenu = _contextMenu;
						notifyIcon.Visible = true;
						iconDisplay = new IconDisplay(module, notifyIcon, icon, tooltip, clickEventHandler);
						_moduleIconDisplay.Add(module, iconDisplay);
					}
					
					if (iconDisplay != null) {
						// Any module icon replaces the default icon.
						if (_defaultNotifyIcon.Visible) {
							_defaultNotifyIcon.Visible = false;
						}
						if (iconDisplay.IconChanged) {
							iconDisplay.NotifyIcon.Icon = iconDisplay.Icon;
						}
						if (iconDisplay.TooltipTextChanged) {
							iconDisplay.NotifyIcon.Text = iconDisplay.TooltipText;
						}
						iconDisplay.ClearChangedIndicators();
					}
				}
			}
		}

		/// <summary>
		/// Marshalled like SetSystrayIcon.
		/// </summary>
		public void RemoveSystrayIcon(IModule module) {
			_framework.InvokeOnBaseThread(new delRemoveSystrayIcon(removeSystrayIcon), new object[] {module});
		}

		/// <summary>
		/// Removing the last module icon brings back the default icon.
		/// </summary>
		private void removeSystrayIcon(IModule module) {
			if (_moduleIconDisplay.ContainsKey(module)) {
				IconDisplay iconDisplay = (IconDisplay) _moduleIconDisplay[module];
				iconDisplay.NotifyIcon.Visible = false;
				iconDisplay.NotifyIcon.Dispose();
				_moduleIconDisplay.Remove(module);
				if (_moduleIconDisplay.Count == 0) {
					_defaultNotifyIcon.Visible = true;
				}
			}
		}
		#endregion
		#endregion
        #endregion
        
		private void _contextMenu_Popup(object sender, EventArgs e) {
			onSystrayMenuPopup();
		}

		/// <summary>
		/// The panel edits the shared order list, so the menu is rebuilt and the order is written
		/// back to the settings tree.
		/// </summary>
		private void configPanel_SettingsSaved(object sender, EventArgs e) {
			refreshContextMenu();
			syncSettings();
		}


		#region Custom menu items

		/// <summary>
		/// Created once in the constructor and re-added on every refresh.
		/// </summary>
		private MenuItem _aboutMenuItem = null;

		/// <summary>
		/// Modal dialog; it is disposed after it closes.
		/// </summary>
		private void _aboutMenuItem_onClick(object sender, EventArgs e) {
			FrmAbout frmAbout = new FrmAbout(defaultIcon);
			frmAbout.ShowDialog();
			frmAbout.Dispose();
		}

		#endregion
    }
}
