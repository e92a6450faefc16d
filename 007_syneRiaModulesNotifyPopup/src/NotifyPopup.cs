using syneRia.Framework.Bases;
using syneRia.Framework.Interfaces;
using syneRia.Modules.NotifyPopup.Interfaces;
using syneRia.Modules.NotifyPopup.Gui;
using syneRia.Modules.HotKey.Interfaces;
using syneRia.Modules.Configuration.Interfaces;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using syneRia.Modules.HotKey;
using syneRia.Modules.Configuration;

namespace syneRia.Modules.NotifyPopup
{
    /// <summary>
    /// The popups module: it reads its settings from the configuration module, registers a test
    /// hotkey, and runs each popup on its own thread.
    /// </summary>
    public class NotifyPopupModule : syneRia.Framework.Bases.ModuleBase, syneRia.Modules.NotifyPopup.Interfaces.INotifyPopup
    {
        #region Variables

        /// <summary>The saved settings entry for the configuration module</summary>
        private SettingsTree _settingsTree;

        /// <summary>The event handler for _settingsTreeSettingsTreeChanged</summary>
        private EventHandler _settingsTreeSettingsTreeChangedEventHandler;

        /// <summary>HotKey module</summary>
        private IHotKey _hotKey = null;

        /// <summary>The configuration module</summary>
        private IConfiguration _configurationModule = null;

        /// <summary>Stores extra informations that belong to a certain instance of the form. We need to save this extra information to keep the framework object independent of the form</summary>
        private Hashtable _formsShownExtraInfo;

        /// <summary>The framework object that we get by initialising</summary>
        private IFramework _framework;

        /// <summary>The display handler that displays all popup dialogues</summary>
        private DisplayHandler _displayHandler;

        /// <summary>The current screen index that is stored for during the no-module-dependent part of the initialization when we don't have a IConfiguration module reference yet.  This value is reqadjusted to the value stored in _settingsTree</summary>
        private int _currentScreenIndex = 0;

        /// <summary>The suppress setting that is stored for during the no-module-dependent part of the intialisaition when we don't have a IConfiguration module reference yet.  This value is readjusted to the value stored in _settingsTree</summary>
        private SurpressNotificationsSetting _surpressNotificationsSetting = SurpressNotificationsSetting.surpressWhenSameScreenFullscreenApp;

        #endregion
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public NotifyPopupModule()
        {
            // The defaults cover the time before the configuration module is loaded; they are
            // replaced by stored settings if any exist.
            this.initDefaultSettingsTree();
            _settingsTreeSettingsTreeChangedEventHandler = new System.EventHandler(this._settingsTree_SettingsTreeChanged);
            _formsShownExtraInfo = Hashtable.Synchronized(new Hashtable());
        }


        /// <summary>
        /// Sets the default _settingsTree.  This is called in the constructor or after shutdowns
        /// </summary>
        private void initDefaultSettingsTree()
        {
            _settingsTree = new SettingsTree(this.GetModuleId());
            _settingsTree.AddSetting(
                new Setting(Constants.SettingScreenSelection, null, "0")
                );
            _settingsTree.AddSetting(
                new Setting(Constants.SettingSurpressPopups, null, SurpressNotificationsSetting.surpressWhenSameScreenFullscreenApp.ToString())
                );
        }

        /// <summary>
        /// Sets this class and loaded modules to the state that exists in _settingsTree
        /// </summary>
        private void setSettings()
        {
            // Settings are read as enumerators of entries; a missing key yields null and is
            // skipped.
            System.Collections.IEnumerator st = _settingsTree[Constants.SettingScreenSelection];
            if(st != null) 
                while(st.MoveNext())
                {
                    Setting s = (Setting) st.Current;
                    try
                    {
                        int id = int.Parse(s.Value);
                        // A new handler is created only for a valid index that points to a
                        // different screen; an invalid or unparsable value is ignored.
                        if(id >= 0 && id < Screen.AllScreens.Length && _displayHandler.Screen != Screen.AllScreens[id])
                        {
                            // The old handler hides its forms and is then dropped; forms it still
                            // held are not moved to the new handler. The lock keeps a popup made
                            // meanwhile from going to the old handler after it closed.
                            lock (this)
                            {
                                _displayHandler.Close();
                                _currentScreenIndex = id;
                                _displayHandler = new DisplayHandler(id);
                            }
                        }
                    }
                    catch (Exception)
                    {}
                }
            st = _settingsTree[Constants.SettingSurpressPopups];
            if(st != null) 
                while(st.MoveNext())
                {
                    Setting s = (Setting) st.Current;
                    try
                    {
                        // Unknown names make Enum.Parse throw; the current setting is then kept.
                        this._surpressNotificationsSetting = (SurpressNotificationsSetting)Enum.Parse(typeof(SurpressNotificationsSetting), s.Value, true);
                    }
                    catch
                    {}
                }
        }

        #endregion
        #region ModuleBase implementation

        public override string GetModuleId()
        {
            return Constants.ModuleId;
        }
		
        /// <summary>
        /// Returns the module name.
        /// </summary>
        public override string GetModuleName()
        {
            return Constants.ModuleName;
        }
		
        /// <summary>
        /// Initializes the module. Register the exported modules and save the
        /// framework object.
        /// </summary>
        /// <param name="framework">The corresponding framework object.</param>
        public override void InitializeModule(IFramework framework)
        {
            this._formsShownExtraInfo.Clear();
            // The handler starts on the primary screen until the configuration module supplies the
            // stored screen index.
            this._displayHandler = new DisplayHandler(-1);
            _framework = framework;

            framework.RequestImplementingModule(this,"IHotKey");
            framework.RequestImplementingModule(this,"IConfiguration");
        }

		
        /// <summary>
        /// The function is called if a the module for a requested interface is loaded.
        /// If interface isn't implemented by any other module, this function is never
        /// called.
        /// </summary>
        /// <param name="requestedInterface">Certain interface.</param>
        /// <param name="module">Module that implements the interface.</param>
        public override void IModuleLoaded( string requestedInterface, IModule module )
        {
            if ( requestedInterface == "IHotKey" )
            {
                this.setHotKeyModule((IHotKey) module);
            }
            else if ( requestedInterface=="IConfiguration" )
            {
                this.setConfigurationModule((IConfiguration) module);
            }
        }
		
        /// <summary>
        /// Is called if a loaded module is unloaded.
        /// </summary>
        /// <param name="requestedInterface">Requested interface.</param>
        /// <param name="module">Module that is unloaded.</param>
        public override void IModuleUnloaded( string requestedInterface, IModule module )
        {
            if ( requestedInterface == "IHotKey" )
            {
                this.setHotKeyModule(null);
            }
            else if ( requestedInterface == "IConfiguration" )
            {
                this.setConfigurationModule(null);
            }
        }
		
        /// <summary>
        /// Called if MainFramework shuts down.
        /// </summary>
        /// <param name="frameworkShutdown">true, if complete framework is unloaded.</param>
        public override void ShutdownModule( bool frameworkShutdown )
        {
            // On a full framework shutdown the other modules are torn down anyway, so only a
            // partial unload detaches the hotkey and configuration links.
            if (!frameworkShutdown)
            {
                setConfigurationModule(null);
                setHotKeyModule(null);
            }
            // code here is executed in any case i.e. when framework is unloaded, too

            // make sure all popups are removed so the application can actually quit
            this._displayHandler.Close();

        }

        #endregion


        #region Module sets

        private void setConfigurationModule(IConfiguration module)
        {
            // The module is only set once; a second non-null module is ignored until the first one
            // is unset.
            if(module != null && _configurationModule == null)
            {
                this._configurationModule = module;
                syneRia.Modules.Configuration.SettingsTree newSettingsTree = this._configurationModule.GetSettings(this);

                // use the stored settings if there are any, else store the default settings
                if(newSettingsTree != null) // yes we have settings
                {
                    this._settingsTree = newSettingsTree;
                    this.setSettings();
                }
                else
                {
                    // When nothing is stored yet, the defaults are saved so the configuration
                    // module has an entry for this module.
                    this._configurationModule.SetSettings(this, this._settingsTree);
                }

                // The handler field is kept so the same delegate instance can be removed again in
                // the unload branch.
                this._settingsTree.SettingsTreeChanged += this._settingsTreeSettingsTreeChangedEventHandler;
                
                // create the configuration panel and register it
                CtrlConfiguration panel = new CtrlConfiguration();
                panel.Initialise(this, this._settingsTree);
                this._configurationModule.SetConfigurationPanel(this, panel);
            }
            else if(_configurationModule != null && module == null)
            {
                _settingsTree.SettingsTreeChanged -= _settingsTreeSettingsTreeChangedEventHandler;

                this._configurationModule.SetConfigurationPanel(this, null);
                this._configurationModule = null;
            }
        }


        private void setHotKeyModule(IHotKey module)
        {
            if(module != null && this._hotKey == null)
            {
                this._hotKey = module;
                this._hotKey.RegisterAction(this, new HotKeyAction("notifyPopupTest", "Notify popup test", "-", this.actionHandler, null, this));
            }
            else if(this._hotKey != null && module == null)
            {
                this._hotKey.UnregisterActions(this);
                this._hotKey = null;
            }

        }

        private void actionHandler(HotKeyAction action)
        {
            if(action.Id == "notifyPopupTest")
            {
                // The seed comes from the clock so repeated test presses give different display
                // times between 5 and 19 seconds.
                Random rnd = new Random((int) DateTime.Now.Ticks);
                int sec = rnd.Next(5,20);
                this.ShowNotifyPopup(null, "Test", "Just a test popup. Should be displayed for about " + sec.ToString() + " seconds.", sec, new PopupGraphicSettings());
            }
        }


        #endregion
        #region Implementing Popup Interface Subs

        /// <summary>
        /// Shows a popup dialog
        /// </summary>
        /// <param name="icon">The icon aturally</param>
        /// <param name="title">The title aturally</param>
        /// <param name="text">The text aturally</param>
        /// <param name="timeout">the seconds the popup shall stay on the screen</param>
        public void ShowNotifyPopup(Bitmap icon, string title, string text, int timeout)
        {
            this.ShowNotifyPopup(icon, title, text, timeout, null, null, null, null, null);
        }

        /// <summary>
        /// Shows a popup dialog
        /// </summary>
        /// <param name="icon">The icon aturally</param>
        /// <param name="title">The title aturally</param>
        /// <param name="text">The text aturally</param>
        /// <param name="timeout">the seconds the popup shall stay on the screen</param>
        /// <param name="settings">but some presets to overwrite the default settings</param>
        public void ShowNotifyPopup(Bitmap icon, string title, string text, int timeout, PopupGraphicSettings settings)
        {
            this.ShowNotifyPopup(icon, title, text, timeout, settings, null, null, null, null);

        }

        /// <summary>
        /// Shows a popup dialog
        /// </summary>
        /// <param name="icon">The icon aturally</param>
        /// <param name="title">The title aturally</param>
        /// <param name="text">The text aturally</param>
        /// <param name="timeout">the seconds the popup shall stay on the screen</param>
        /// <param name="click">the handler that is invoked when the popup is clicked</param>
        /// <param name="clickUserObject">a user defined object that is added as eventargs of the click event handler</param>
        /// <param name="doubleClick">the handler for double clicking the popup</param>
        /// <param name="doubleClickUserObject">same as above for the double click event handler</param>
        public void ShowNotifyPopup(Bitmap icon, string title, string text, int timeout, EventHandler click, object clickUserObject, EventHandler doubleClick, object doubleClickUserObject)
        {
            this.ShowNotifyPopup(icon, title, text, timeout, null, click, clickUserObject, doubleClick, doubleClickUserObject);
        }

        private delegate void CreatePopupDelegate(Bitmap icon, string title, string text, int timeout, PopupGraphicSettings settings, EventHandler click, object clickUserObject, EventHandler doubleClick, object doubleClickUserObject);

        /// <summary>
        /// Shows a popup dialog
        /// </summary>
        /// <param name="icon">The icon aturally</param>
        /// <param name="title">The title aturally</param>
        /// <param name="text">The text aturally</param>
        /// <param name="timeout">the seconds the popup shall stay on the screen</param>
        /// <param name="settings">but some presets to overwrite the default settings</param>
        /// <param name="click">the handler that is invoked when the popup is clicked</param>
        /// <param name="clickUserObject">a user defined object that is added as eventargs of the click event handler</param>
        /// <param name="doubleClick">the handler for double clicking the popup</param>
        /// <param name="doubleClickUserObject">same as above for the double click event handler</param>

        public void ShowNotifyPopup(Bitmap icon, string title, string text, int timeout, PopupGraphicSettings settings, EventHandler click, object clickUserObject, EventHandler doubleClick, object doubleClickUserObject)
        {
            CreatePopupDelegate cpd = new CreatePopupDelegate(this.createPopup);
            // BeginInvoke runs createPopup on a thread-pool thread, so the caller returns at once
            // while the popup runs its own message loop.
            cpd.BeginInvoke(icon, title, text, timeout, settings, click, clickUserObject, doubleClick, doubleClickUserObject, null,null);
        }

        private void createPopup(Bitmap icon, string title, string text, int timeout, PopupGraphicSettings settings, EventHandler click, object clickUserObject, EventHandler doubleClick, object doubleClickUserObject)
        {
            // check for suppression reasons
            if(this._surpressNotificationsSetting == SurpressNotificationsSetting.alwaysSurpress) 
                return;

            if  (this._surpressNotificationsSetting == SurpressNotificationsSetting.surpressWhenSameScreenFullscreenApp 
                        && this.fullscreenWindowExists(true)) 
                return;
            if  (this._surpressNotificationsSetting == SurpressNotificationsSetting.surpressWhenFullScreenApp && this.fullscreenWindowExists(false)) 
                return;

            FrmPopup f = new FrmPopup();
            _formsShownExtraInfo.Add(f, new object[] {click, clickUserObject, doubleClick, doubleClickUserObject});
            // Reading Handle forces the window to be created on this thread, which then owns its
            // message loop in Application.Run.
            IntPtr handle = f.Handle; // make sure the handle is created on this thread
            f.Initialise(icon, title, text);
            f.Click +=new EventHandler(this.popup_Click);
            f.DoubleClick +=new EventHandler(this.popup_DoubleClick);

            if (settings != null)
            {
                if (settings.IsTitleColorOverriden())
                    f.CtrlContainer.TitleColor = settings.TitleColor;
                if (settings.IsTitleFontOverriden())
                    f.CtrlContainer.TitleFont = settings.TitleFont;
                if (settings.IsTextColorOverriden())
                    f.CtrlContainer.TextColor = settings.TextColor;
                if (settings.IsTextFontOverriden())
                    f.CtrlContainer.TextFont = settings.TextFont;
                if (settings.IsBackgroundColor1Overriden())
                    f.CtrlContainer.BackgroundColor1 = settings.BackgroundColor1;
                if (settings.IsBackgroundColor2Overriden())
                    f.CtrlContainer.BackgroundColor2 = settings.BackgroundColor2;
                if (settings.IsBackgroundStyleOverriden())
                    f.CtrlContainer.BackgroundStyle = settings.BackgroundStyle;
            }

            // Timeout is in seconds; for example 12 becomes a TimeSpan of 00:00:12.
            lock (this)
                this._displayHandler.AddForm(new DisplayHandler.PopupForm(f, new TimeSpan(0, 0, timeout)));
            // Application.Run blocks this pool thread until the popup closes, whether through its
            // timeout or through DisplayHandler.Close.
            Application.Run(f);
            // The extra info is dropped after the loop ends, so click lookups stop once the form
            // is gone.
            _formsShownExtraInfo.Remove(f);
        }
        #endregion
        #region Configuration module event handler
        private void _settingsTree_SettingsTreeChanged(object sender, EventArgs e)
        {
            this.setSettings();
        }

        #endregion

        private void popup_Click(object sender, EventArgs e)
        {
            // Forms without an entry, such as ones already removed, are ignored.
            if (this._formsShownExtraInfo.ContainsKey(sender))
            {
                object[] data = (object[]) this._formsShownExtraInfo[sender];
                EventHandler handler = (EventHandler) data[0];
                object user = data[1];
                if(handler != null && this._framework != null)
                    this._framework.InvokeOnBaseThread(new delExecuteEventHandler(this.executeEventHandler), new object[] {handler, new UserObjectEventArgs(user)});
            }
        }
        private void popup_DoubleClick(object sender, EventArgs e)
        {
            if (this._formsShownExtraInfo.ContainsKey(sender))
            {
                object[] data = (object[]) this._formsShownExtraInfo[sender];
                EventHandler handler = (EventHandler) data[2];
                object user = data[3];
                if(handler != null && this._framework != null)
                    this._framework.InvokeOnBaseThread(new delExecuteEventHandler(this.executeEventHandler), new object[] {handler, new UserObjectEventArgs(user)});
            }
        }
        private delegate void delExecuteEventHandler(EventHandler handler, EventArgs args);
        private void executeEventHandler(EventHandler handler, EventArgs args)
        {
            handler(this, args);
        }


        #region Fullscreen Window check

        [DllImport("user32", EntryPoint="GetWindowRect", CharSet=CharSet.Auto)]
        private static extern int GetWindowRect( IntPtr hWnd, ref RECT rect );
        
        /// <summary>
        /// Checks whether the main window of any process covers the bounds of a screen exactly.
        /// If onlyOnCurrentScreen is set, only the screen the popups are displayed on is checked, else all screens.
        /// </summary>
        private bool fullscreenWindowExists(bool onlyOnCurrentScreen) 
        { 
            Rectangle[] screens;
            if (onlyOnCurrentScreen)
            {
                // This uses the stored screen index, which is only updated on a valid change, so
                // it stays within the screen list unless screens are removed afterwards.
                screens = new Rectangle[] {Screen.AllScreens[this._currentScreenIndex].Bounds};
            }
            else
            {
                int count = Screen.AllScreens.Length;
                screens = new Rectangle[count];
                for (int i=0; i<count; i++)
                    screens[i] = Screen.AllScreens[i].Bounds;
            }
            // A process without a main window gives a zero handle; GetWindowRect then returns 0
            // and the process is skipped.
            foreach(System.Diagnostics.Process proc in System.Diagnostics.Process.GetProcesses())
            {
                RECT rect = new RECT();
                IntPtr mainWindowHandle = proc.MainWindowHandle;
                proc.Dispose();
                if (GetWindowRect(mainWindowHandle, ref rect) != 0)
                {        
                    foreach(Rectangle r in screens)
                    {
                        // Only an exact match with the screen bounds counts; a maximized window
                        // within the working area with a visible taskbar does not suppress popups.
                        if (rect.Left == r.Left &&
                            rect.Right == r.Right &&
                            rect.Top == r.Top &&
                            rect.Bottom == r.Bottom)
                        {
							return true;
                        }
                    }
                }
            }
            return false; 
        } 

        /// <summary>
        /// The field order must match the Win32 RECT layout of left, top, right and bottom for
        /// GetWindowRect to fill it correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
            public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        #endregion


    }

    /// <summary>
    /// The names are parsed from stored settings, so renaming a member makes stored values fail to
    /// parse and leaves the current setting in place.
    /// </summary>
    public enum SurpressNotificationsSetting
    {
        noSurpress = 0,
        surpressWhenSameScreenFullscreenApp = 1,
        surpressWhenFullScreenApp = 2,
        alwaysSurpress = 3
    };
}
