/*
 * Plugs an LfsUtil instance into the syneRia module framework. InitializeModule creates and starts
 * it, wires its buddy, start/stop and race-list events, and asks for the popup, configuration,
 * systray and hotkey modules; these arrive later through IModuleLoaded and may never arrive. Buddy
 * events raise popups and refresh a tray icon whose tooltip is a fresh count of online buddies,
 * while menu items, the icon, hotkeys and popup clicks open new forms that share the same LfsUtil.
 * Buddies, periodic refresh, the server-list filter and the notice flags round-trip through a
 * SettingsTree: setSettings reads it when the configuration module attaches, and
 * settingsToSettingsTree rewrites it on PreSave and on detach. Utilisation-level broadcasts
 * suspend or resume updates, and the LfsStarted and LfsStopped events request the minimum or the
 * normal level.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using syneRia.Framework;
using syneRia.Framework.Interfaces;
using syneRia.Framework.Bases;
using syneRia.Framework.Enums;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.Systray.Interfaces;
using syneRia.Modules.NotifyPopup.Interfaces;
using syneRia.Modules.HotKey.Interfaces;
using syneRia.Modules.Configuration;
using syneRia.Modules.LfsUtil.Gui;
using syneRia.Modules.HotKey;

namespace syneRia.Modules.LfsUtil
{
    /// <summary>
    /// Framework module that owns one LfsUtil and connects it to whichever helper modules are
    /// loaded. Every helper reference can be null at any time, so each use of one is guarded.
    /// </summary>
    public class LfsUtilModule : ModuleBase
    {
        /// <summary>
        /// Set in InitializeModule. The hotkey handlers, the LfsStarted and LfsStopped handlers and
        /// ShutdownModule all dereference it, so they depend on InitializeModule having run first.
        /// </summary>
        private IFramework _framework       = null;
        /// <summary>
        /// Attached and detached only through setNotifyPopupModule. While it is null, buddy status
        /// changes only update the tray icon and show no popup.
        /// </summary>
        private INotifyPopup _notifyPopupModule = null;
        /// <summary>
        /// Held between setConfigurationModule attach and detach. While it is set, its PreSave
        /// event is subscribed with _configurationModulePreSaveEventHandler.
        /// </summary>
        private IConfiguration _configurationModule = null;
        /// <summary>
        /// Null until the systray module attaches. Both buddy handlers and refreshSystrayMenu skip
        /// the tray calls while it is null.
        /// </summary>
        private ISystray _systrayModule = null;
        /// <summary>
        /// Holds the hotkey module whose actions were registered by configureHotKeyModule.
        /// Detaching calls UnregisterActions for this module.
        /// </summary>
        private IHotKey _hotKeyModule = null;
        /// <summary>
        /// This is the same tree object that the configuration module holds: either the one
        /// returned by GetSettings or a new one passed to SetSettings. As a result, rewriting it in
        /// settingsToSettingsTree changes what the configuration module saves. setSettings and
        /// settingsToSettingsTree do nothing while it is null.
        /// </summary>
        private SettingsTree _settingsTree  = null;
        /// <summary>
        /// Created in InitializeModule, not in the constructor. The event handlers, forms,
        /// configuration panel and settings code all use this single instance.
        /// </summary>
        private LfsUtil _lfsUtil            = null;

        /// <summary>
        /// Created in the constructor so that it exists before any settings are read. setSettings
        /// fills it, settingsToSettingsTree reads it back, and FrmServers receives this same
        /// instance.
        /// </summary>
        private LfsServerInfoFilter _lfsServerInfoFilter    = null;

        /// <summary>
        /// Defaults to true, so online notices show until a saved "False" is read by setSettings.
        /// </summary>
        private bool _showNoticeWhenBuddyOnline     = true;
        /// <summary>
        /// Same default and loading path as the online flag, but it gates popups for buddies going
        /// offline.
        /// </summary>
        private bool _showNoticeWhenBuddyOffline    = true;

        /// <summary>
        /// Set only by the refresh hotkey and cleared at the end of every race-list fetch. While it
        /// is true, a failed fetch shows an error box.
        /// </summary>
        private bool _refreshRequested              = false;

        /// <summary>
        /// One delegate, created in the constructor, that is handed to every SetSystrayIcon call
        /// that shows the icon. Clicking the icon opens the buddies form.
        /// </summary>
        private EventHandler _iconClickEventHandler;
        /// <summary>
        /// Stored so that the same delegate instance is added to PreSave on attach and removed on
        /// detach.
        /// </summary>
        private EventHandler _configurationModulePreSaveEventHandler;

        /// <summary>
        /// Loaded from an embedded resource located relative to the LfsUtil type. Icon.FromHandle
        /// turns this bitmap's HICON into _iconLfs.
        /// </summary>
        private Bitmap _bitmapLfsTransSmall = null;
        /// <summary>
        /// The larger image is passed as the picture for each buddy popup.
        /// </summary>
        private Bitmap _bitmapLfsTrans = null;
        /// <summary>
        /// Built once from the small bitmap and reused for every tray icon update. It is also
        /// exposed through IconLfs.
        /// </summary>
        private Icon _iconLfs = null;

        /// <summary>
        /// Read-only access to the same icon the tray shows, for code that holds this module.
        /// </summary>
        public Icon IconLfs
        {
            get { return _iconLfs; }
        }

        /// <summary>
        /// The popup handler reads this at the moment each event fires, so a change takes effect on
        /// the next status change. settingsToSettingsTree persists the current value.
        /// </summary>
        public bool ShowNoticeWhenBuddyOnline
        {
            get { return _showNoticeWhenBuddyOnline; }
            set { _showNoticeWhenBuddyOnline = value; }
        }

        /// <summary>
        /// Gates offline popups in the same way the online flag gates online ones, and is also
        /// persisted by settingsToSettingsTree.
        /// </summary>
        public bool ShowNoticeWhenBuddyOffline
        {
            get { return _showNoticeWhenBuddyOffline; }
            set { _showNoticeWhenBuddyOffline = value; }
        }

        /// <summary>
        /// Prepares only the delegates, images and filter. LfsUtil and all framework wiring wait
        /// for InitializeModule.
        /// </summary>
        public LfsUtilModule()
        {
            _iconClickEventHandler              = new EventHandler(systrayIconClicked);
            _configurationModulePreSaveEventHandler = new EventHandler(_configurationModule_PreSave);

            _bitmapLfsTransSmall    = new Bitmap(typeof(LfsUtil), "LFS_trans_small.png");
            _bitmapLfsTrans         = new Bitmap(typeof(LfsUtil), "LFS_trans.png");
            _iconLfs                = Icon.FromHandle(_bitmapLfsTransSmall.GetHicon());

            _lfsServerInfoFilter    = new LfsServerInfoFilter();
        }

        /// <summary>
        /// Runs for every buddy whose online state flips or who moves to another server. Each
        /// may raise a popup, and the tray icon is rebuilt from a fresh count of all buddies, not
        /// from this event alone.
        /// </summary>
        private void _lfsUtil_LfsBuddyOnlineStatusChanged(object sender, LfsBuddyInfoEventArgs e)
        {
            // check notify popup module and determine if new notification must be displayed.
            if(_notifyPopupModule != null)
            {
                // A popup shows when the buddy is online and online notices are on, or when the
                // buddy is offline and offline notices are on. The online text reads
                // e.Buddy.Server.Name, so it relies on Server being set whenever IsOnline is true.
                // The buddy is passed as the popup's user object, and
                // buddyStatusChangedPopup_click receives it back.
                if((e.Buddy.IsOnline         && ShowNoticeWhenBuddyOnline    ) || 
                    (e.Buddy.IsOnline == false && ShowNoticeWhenBuddyOffline   ))
                {
                    // show popup notification.
                    _notifyPopupModule.ShowNotifyPopup(
                        _bitmapLfsTrans,
                        "Lfs buddies", 
                        "Your buddy \"" + LfsCommon.stripColorCodes(e.Buddy.DisplayName).Trim() + "\" " + (e.Buddy.IsOnline ?
                        "is online at \"" + LfsCommon.stripColorCodes(e.Buddy.Server.Name).Trim() + "\"" : " has gone offline") + ".",
                        10,
                        new EventHandler(buddyStatusChangedPopup_click),
                        e.Buddy,
                        null,
                        null);
                }
            }

            // count amount of buddies online.
            int amountOnline = 0;
            // The count is always rebuilt from the full buddy list rather than adjusted by this
            // one event. Example: with three buddies, two of them online, the tooltip is "2
            // buddies are online."; with one online it is "1 buddy is online.".
            foreach(LfsBuddyInfo lfsBuddyInfo in _lfsUtil.GetBuddyInfos())
            {
                if(lfsBuddyInfo.IsOnline)
                    amountOnline++;
            }

            // The icon is set only when at least one buddy is online and a systray module is
            // attached. Without a systray module, neither branch does anything.
            if(amountOnline > 0 && _systrayModule != null)
            {
                _systrayModule.SetSystrayIcon(this, _iconLfs, amountOnline + (amountOnline > 1 ? " buddies are online." : " buddy is online."), _iconClickEventHandler);
            }
            else if(_systrayModule != null)
            {
                // When nobody is online, the icon, text and click handler are all passed as null,
                // which clears this module's tray icon.
                _systrayModule.SetSystrayIcon(this, null, null, null);
            }
        }

        /// <summary>
        /// Removing a buddy can lower the online count, so this repeats the same recount and icon
        /// update as the status handler, without a popup. Any change to the tooltip rule has to be
        /// made in both places.
        /// </summary>
        private void _lfsUtil_LfsBuddyRemoved(object sender, LfsBuddyInfoEventArgs e)
        {
            // count amount of buddies online.
            int amountOnline = 0;
            foreach(LfsBuddyInfo lfsBuddyInfo in _lfsUtil.GetBuddyInfos())
            {
                if(lfsBuddyInfo.IsOnline)
                    amountOnline++;
            }

            if(amountOnline > 0 && _systrayModule != null)
            {
                _systrayModule.SetSystrayIcon(this, _iconLfs, amountOnline + (amountOnline > 1 ? " buddies are online." : " buddy is online."), _iconClickEventHandler);
            }
            else if(_systrayModule != null)
            {
                _systrayModule.SetSystrayIcon(this, null, null, null);
            }
        }
        
        /// <summary>
        /// Each click creates a new buddies form instead of reusing an open one.
        /// </summary>
        private void systrayIconClicked(object sender, EventArgs e)
        {
            showBuddiesForm();
        }

        /// <summary>
        /// Applies a loaded SettingsTree to LfsUtil, the filter and the notice flags, in four
        /// groups. The indexer returns an enumerator per group, or null when the group is absent,
        /// and an absent group leaves that state untouched. It is called only when the
        /// configuration module returns an existing tree.
        /// </summary>
        private void setSettings()
        {
            if(_settingsTree != null)
            {
                // buddies...
                IEnumerator en = _settingsTree[Constants.SettingBuddy];
                if(en != null)
                {
                    while (en.MoveNext())
                    {
                        Setting setting = (Setting)en.Current;
                        // Entries with an empty Value are skipped. Value holds what
                        // settingsToSettingsTree saved as RegisteredName, and Option holds the
                        // saved DisplayName. An empty Option falls back to the Value, so Option ""
                        // with Value "abc" adds a buddy built from ("abc", "abc").
                        if(setting.Value != null && setting.Value.Length > 0)
                        {
                            _lfsUtil.AddBuddy(new LfsBuddyInfo(
                                setting.Value, 
                                setting.Option != null && setting.Option.Length > 0 ? setting.Option : setting.Value));
                        }
                    }
                }

                // periodic data refresh...
                en = _settingsTree[Constants.SettingPeriodicDataRefresh];
                if(en != null)
                {
                    while (en.MoveNext())
                    {
                        Setting setting = (Setting)en.Current;
                        try
                        {
                            // Value holds the interval and Option holds the running flag,
                            // mirroring settingsToSettingsTree. UpdateInterval is assigned before
                            // the flag is parsed, so a bad flag still keeps a valid interval. Any
                            // parse failure is swallowed.
                            _lfsUtil.UpdateInterval = int.Parse(setting.Value);
                            bool runPeridicUpdate = bool.Parse(setting.Option);
                            // Start or Stop runs only when the saved flag differs from the current
                            // state. InitializeModule has already called Start, so a saved "False"
                            // stops the checks here.
                            if(runPeridicUpdate != _lfsUtil.PeriodicCheckRunning)
                            {
                                if(runPeridicUpdate)
                                    _lfsUtil.Start();
                                else
                                    _lfsUtil.Stop();
                            }
                        }
                        catch{}
                    }
                }

                // serverlistfilter items...
                en = _settingsTree[Constants.SettingServerListFilterItem];
                if(en != null)
                {
                    // All filter assignments from the saved items sit between BeginEdit and
                    // EndEdit. Each item has its own try, so EndEdit is reached even when some
                    // items fail to parse.
                    _lfsServerInfoFilter.BeginEdit();

                    while (en.MoveNext())
                    {
                        Setting setting = (Setting)en.Current;
                        try
                        {
                            // Option names the filter field and Value holds its text. Three-state
                            // values parse by enum name with case ignored, matching the ToString
                            // output written on save. Track, TrackConfiguration and TrackDirection
                            // parse as integers. An unknown Option matches no branch, and a failed
                            // parse leaves that field unchanged.
                            if(setting.Option == Constants.SettingOptionServerListFilterName)
                                _lfsServerInfoFilter.Name = setting.Value;
                            else if(setting.Option == Constants.SettingOptionServerListFilterServerTypeS1Old)
                                _lfsServerInfoFilter.ServerTypeS1Old = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterServerTypeS1New)
                                _lfsServerInfoFilter.ServerTypeS1New = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterServerTypeS2)
                                _lfsServerInfoFilter.ServerTypeS2 = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterTrack)
                                _lfsServerInfoFilter.Track = (LfsTrack)int.Parse(setting.Value);
                            else if(setting.Option == Constants.SettingOptionServerListFilterTrackConfiguration)
                                _lfsServerInfoFilter.TrackConfiguration = int.Parse(setting.Value);
                            else if(setting.Option == Constants.SettingOptionServerListFilterTrackDirection)
                                _lfsServerInfoFilter.TrackDirection = (LfsTrackDirection)int.Parse(setting.Value);
                            else if(setting.Option == Constants.SettingOptionServerListFilterMinimumAmountJoined)
                                _lfsServerInfoFilter.MinimumAmountJoined = int.Parse(setting.Value);
                            else if(setting.Option == Constants.SettingOptionServerListFilterMinimumAmountAllowed)
                                _lfsServerInfoFilter.MinimumAmountAllowed = int.Parse(setting.Value);
                            else if(setting.Option == Constants.SettingOptionServerListFilterFilterFullServers)
                                _lfsServerInfoFilter.FilterFullServers = bool.Parse(setting.Value);
                            else if(setting.Option == Constants.SettingOptionServerListFilterMinimumQualifyLength)
                                _lfsServerInfoFilter.MinimumQualifyLength = int.Parse(setting.Value);
                            else if(setting.Option == Constants.SettingOptionServerListFilterMinimumRaceLengthLaps)
                                _lfsServerInfoFilter.MinimumRaceLengthLaps = int.Parse(setting.Value);
                            else if(setting.Option == Constants.SettingOptionServerListFilterMinimumRaceLengthHours)
                                _lfsServerInfoFilter.MinimumRaceLengthHours = int.Parse(setting.Value);
                            else if(setting.Option == Constants.SettingOptionServerListFilterRuleCanSelect)
                                _lfsServerInfoFilter.RuleCanSelect = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterRuleCanVote)
                                _lfsServerInfoFilter.RuleCanVote = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterRuleMidRaceJoin)
                                _lfsServerInfoFilter.RuleMidRaceJoin = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterRuleModified)
                                _lfsServerInfoFilter.RuleModified = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterRuleMustPit)
                                _lfsServerInfoFilter.RuleMustPit = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterRulePrivate)
                                _lfsServerInfoFilter.RulePrivate = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterRuleQualify)
                                _lfsServerInfoFilter.RuleQualify = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarFO8)
                                _lfsServerInfoFilter.CarFO8 = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarFOX)
                                _lfsServerInfoFilter.CarFOX = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarFXO)
                                _lfsServerInfoFilter.CarFXO = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarFXR)
                                _lfsServerInfoFilter.CarFXR = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarFZ5)
                                _lfsServerInfoFilter.CarFZ5 = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarFZR)
                                _lfsServerInfoFilter.CarFZR = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarLX4)
                                _lfsServerInfoFilter.CarLX4 = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarLX6)
                                _lfsServerInfoFilter.CarLX6 = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarMRT)
                                _lfsServerInfoFilter.CarMRT = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarRAC)
                                _lfsServerInfoFilter.CarRAC = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarRB4)
                                _lfsServerInfoFilter.CarRB4 = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarUF1)
                                _lfsServerInfoFilter.CarUF1 = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarUFR)
                                _lfsServerInfoFilter.CarUFR = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarXFG)
                                _lfsServerInfoFilter.CarXFG = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarXFR)
                                _lfsServerInfoFilter.CarXFR = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarXRG)
                                _lfsServerInfoFilter.CarXRG = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarXRR)
                                _lfsServerInfoFilter.CarXRR = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                            else if(setting.Option == Constants.SettingOptionServerListFilterCarXRT)
                                _lfsServerInfoFilter.CarXRT = (LfsServerInfoFilter.ThreeState)Enum.Parse(typeof(LfsServerInfoFilter.ThreeState), setting.Value, true);
                        }
                        catch{}
                    }
                    // Runs once, after every item in the group has been applied or skipped.
                    _lfsServerInfoFilter.EndEdit();
                }

                // showBuddyNotice...
                en = _settingsTree[Constants.SettingShowBuddyNotice];
                if(en != null)
                {
                    // Unlike the filter group, a single try wraps the whole loop here. A value
                    // that bool.Parse rejects ends the loop, so notice entries after it are not
                    // read.
                    try
                    {
                        while (en.MoveNext())
                        {
                            Setting setting = (Setting)en.Current;
                            if(setting.Option == Constants.SettingShowBuddyNoticeOnline)
                                _showNoticeWhenBuddyOnline = bool.Parse(setting.Value);
                            else if(setting.Option == Constants.SettingShowBuddyNoticeOffline)
                                _showNoticeWhenBuddyOffline = bool.Parse(setting.Value);
                        }
                    }
                    catch{}
                }
            }
        }

        /// <summary>
        /// Rebuilds the entire tree from current state so that it matches what LfsUtil, the filter
        /// and the flags hold now. Filter fields still at their unset value (Ignored, Unknown, 0,
        /// false, or a null Name) are not written. On the next load those fields are simply not
        /// assigned, which keeps the filter's own starting values.
        /// </summary>
        private void settingsToSettingsTree()
        {
            if(_settingsTree != null)
            {
                // clear settings and settings trees...
                _settingsTree.ClearSettings();
                // Both settings and subtrees are cleared first, so removed buddies do not linger
                // and repeated saves do not duplicate entries.
                _settingsTree.ClearSettingsTrees();

                // fill settings tree with buddy infos.
                foreach(LfsBuddyInfo lfsBuddyInfo in _lfsUtil.GetBuddyInfos())
                {
                    // The second argument becomes Option and the third becomes Value, so
                    // DisplayName lands in Option and RegisteredName lands in Value. This is the
                    // layout setSettings reads back.
                    Setting buddy = new Setting(Constants.SettingBuddy, lfsBuddyInfo.DisplayName, lfsBuddyInfo.RegisteredName);
                    _settingsTree.AddSetting(buddy);
                }

                // fill settings tree with periodic data refresh...
                _settingsTree.AddSetting(
                    new Setting(
                        Constants.SettingPeriodicDataRefresh,
                        _lfsUtil.PeriodicCheckRunning.ToString(),
                        _lfsUtil.UpdateInterval.ToString()));

                // fill settings tree with LfsServerInfoFilter data...
                if(_lfsServerInfoFilter.Name != null)
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterName, _lfsServerInfoFilter.Name));

                // Three-state fields are saved by enum name and only when they are not Ignored.
                // The same check repeats for every server type, rule and car field below.
                if(_lfsServerInfoFilter.ServerTypeS1Old != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterServerTypeS1Old, _lfsServerInfoFilter.ServerTypeS1Old.ToString()));
                if(_lfsServerInfoFilter.ServerTypeS1New != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterServerTypeS1New, _lfsServerInfoFilter.ServerTypeS1New.ToString()));
                if(_lfsServerInfoFilter.ServerTypeS2 != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterServerTypeS2, _lfsServerInfoFilter.ServerTypeS2.ToString()));
                // Track and TrackDirection are saved as their integer values and compared against
                // Unknown. TrackConfiguration is already an int and is compared with
                // LfsTrackConfiguration.Unknown cast to int.
                if(_lfsServerInfoFilter.Track != LfsTrack.Unknown) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterTrack, ((int)_lfsServerInfoFilter.Track).ToString()));
                if(_lfsServerInfoFilter.TrackConfiguration != (int)LfsTrackConfiguration.Unknown) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterTrackConfiguration, _lfsServerInfoFilter.TrackConfiguration.ToString()));
                if(_lfsServerInfoFilter.TrackDirection != LfsTrackDirection.Unknown) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterTrackDirection, ((int)_lfsServerInfoFilter.TrackDirection).ToString()));
                // Zero counts as "no minimum" for this field and the length fields below, so a
                // zero is never written and a saved zero is never read back.
                if(_lfsServerInfoFilter.MinimumAmountJoined != 0) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterMinimumAmountJoined, _lfsServerInfoFilter.MinimumAmountJoined.ToString()));
                if(_lfsServerInfoFilter.MinimumAmountAllowed != 0) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterMinimumAmountAllowed, _lfsServerInfoFilter.MinimumAmountAllowed.ToString()));
                // Written only when true, so the stored value is always "True".
                if(_lfsServerInfoFilter.FilterFullServers) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterFilterFullServers, _lfsServerInfoFilter.FilterFullServers.ToString()));
                if(_lfsServerInfoFilter.MinimumQualifyLength != 0) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterMinimumQualifyLength, _lfsServerInfoFilter.MinimumQualifyLength.ToString()));
                if(_lfsServerInfoFilter.MinimumRaceLengthLaps != 0) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterMinimumRaceLengthLaps, _lfsServerInfoFilter.MinimumRaceLengthLaps.ToString()));
                if(_lfsServerInfoFilter.MinimumRaceLengthHours != 0) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterMinimumRaceLengthHours, _lfsServerInfoFilter.MinimumRaceLengthHours.ToString()));

                // Rule filters follow the same Ignored-means-omitted pattern as the server types.
                if(_lfsServerInfoFilter.RuleCanSelect != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterRuleCanSelect, _lfsServerInfoFilter.RuleCanSelect.ToString()));
                if(_lfsServerInfoFilter.RuleCanVote != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterRuleCanVote, _lfsServerInfoFilter.RuleCanVote.ToString()));
                if(_lfsServerInfoFilter.RuleMidRaceJoin != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterRuleMidRaceJoin, _lfsServerInfoFilter.RuleMidRaceJoin.ToString()));
                if(_lfsServerInfoFilter.RuleModified != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterRuleModified, _lfsServerInfoFilter.RuleModified.ToString()));
                if(_lfsServerInfoFilter.RuleMustPit != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterRuleMustPit, _lfsServerInfoFilter.RuleMustPit.ToString()));
                if(_lfsServerInfoFilter.RulePrivate != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterRulePrivate, _lfsServerInfoFilter.RulePrivate.ToString()));
                if(_lfsServerInfoFilter.RuleQualify != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterRuleQualify, _lfsServerInfoFilter.RuleQualify.ToString()));
                // Each car has its own three-state field, handled the same way: omitted when
                // Ignored, otherwise saved by enum name.
                if(_lfsServerInfoFilter.CarFO8 != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarFO8, _lfsServerInfoFilter.CarFO8.ToString()));
                if(_lfsServerInfoFilter.CarFOX != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarFOX, _lfsServerInfoFilter.CarFOX.ToString()));
                if(_lfsServerInfoFilter.CarFXO != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarFXO, _lfsServerInfoFilter.CarFXO.ToString()));
                if(_lfsServerInfoFilter.CarFXR != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarFXR, _lfsServerInfoFilter.CarFXR.ToString()));
                if(_lfsServerInfoFilter.CarFZ5 != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarFZ5, _lfsServerInfoFilter.CarFZ5.ToString()));
                if(_lfsServerInfoFilter.CarFZR != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarFZR, _lfsServerInfoFilter.CarFZR.ToString()));
                if(_lfsServerInfoFilter.CarLX4 != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarLX4, _lfsServerInfoFilter.CarLX4.ToString()));
                if(_lfsServerInfoFilter.CarLX6 != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarLX6, _lfsServerInfoFilter.CarLX6.ToString()));
                if(_lfsServerInfoFilter.CarMRT != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarMRT, _lfsServerInfoFilter.CarMRT.ToString()));
                if(_lfsServerInfoFilter.CarRAC != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarRAC, _lfsServerInfoFilter.CarRAC.ToString()));
                if(_lfsServerInfoFilter.CarRB4 != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarRB4, _lfsServerInfoFilter.CarRB4.ToString()));
                if(_lfsServerInfoFilter.CarUF1 != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarUF1, _lfsServerInfoFilter.CarUF1.ToString()));
                if(_lfsServerInfoFilter.CarUFR != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarUFR, _lfsServerInfoFilter.CarUFR.ToString()));
                if(_lfsServerInfoFilter.CarXFG != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarXFG, _lfsServerInfoFilter.CarXFG.ToString()));
                if(_lfsServerInfoFilter.CarXFR != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarXFR, _lfsServerInfoFilter.CarXFR.ToString()));
                if(_lfsServerInfoFilter.CarXRG != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarXRG, _lfsServerInfoFilter.CarXRG.ToString()));
                if(_lfsServerInfoFilter.CarXRR != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarXRR, _lfsServerInfoFilter.CarXRR.ToString()));
                if(_lfsServerInfoFilter.CarXRT != LfsServerInfoFilter.ThreeState.Ignored) 
                    _settingsTree.AddSetting(new Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterCarXRT, _lfsServerInfoFilter.CarXRT.ToString()));

                // fill settings tree with notice items...
                _settingsTree.AddSetting(new Setting(Constants.SettingShowBuddyNotice, Constants.SettingShowBuddyNoticeOnline, _showNoticeWhenBuddyOnline.ToString()));
                _settingsTree.AddSetting(new Setting(Constants.SettingShowBuddyNotice, Constants.SettingShowBuddyNoticeOffline, _showNoticeWhenBuddyOffline.ToString()));
            }
        }

        /// <summary>
        /// Subscribed to the configuration module's PreSave event. It copies the current state into
        /// the shared tree before that module saves it.
        /// </summary>
        private void _configurationModule_PreSave(object sender, EventArgs e)
        {
            this.settingsToSettingsTree();
        }

        /// <summary>
        /// Returns false without doing anything when no configuration module is attached. Otherwise
        /// it returns the configuration module's own result.
        /// </summary>
        public bool ShowConfigurationPanel()
        {
            if(_configurationModule != null)
                return _configurationModule.ShowConfigurationPanel(this);
            else
                return false;
        }

        /// <summary>
        /// Builds new menu items on each call and hands all four to the systray module. It is
        /// called once each time a systray module attaches. A "-" caption is the Windows Forms
        /// convention for a separator line.
        /// </summary>
        private void refreshSystrayMenu()
        {
            // buddies root item...
            MenuItem buddiesMenuItem = new MenuItem("Buddies...");
            buddiesMenuItem.Click += new EventHandler(buddiesMenuItem_Click);

            // servers root item...
            MenuItem serversMenuItem = new MenuItem("Servers...");
            serversMenuItem.Click += new EventHandler(serversMenuItem_Click);

            // seperator...
            MenuItem spacerItem = new MenuItem("-");

            // refresh request item...
            MenuItem refreshMenuItem = new MenuItem("Refresh");
            refreshMenuItem.Click += new EventHandler(manualRefreshMenuItem_Click);

            if(_systrayModule != null)
                _systrayModule.SetSystrayMenu(this, new MenuItem[]{ buddiesMenuItem, serversMenuItem, spacerItem, refreshMenuItem });
        }

        private void buddiesMenuItem_Click(object sender, EventArgs e)
        {
            showBuddiesForm();
        }

        /// <summary>
        /// Each call opens a new non-modal form bound to this module and the shared LfsUtil.
        /// </summary>
        private void showBuddiesForm()
        {
            FrmBuddies frmBuddies = new FrmBuddies();
            frmBuddies.Initialise(this, _lfsUtil);
            frmBuddies.Show();
        }

        /// <summary>
        /// Used by the popup click to show the server a buddy is on. The form gets the server
        /// together with the shared LfsUtil.
        /// </summary>
        private void showServerForm(LfsServerInfo server)
        {
            FrmServer frmServer = new FrmServer();
            frmServer.Initialise(this, server, _lfsUtil);
            frmServer.Show();
        }

        /// <summary>
        /// Passes the shared filter instance, the same object that setSettings fills and
        /// settingsToSettingsTree saves.
        /// </summary>
        private void showServersForm()
        {
            FrmServers frmServers = new FrmServers();
            frmServers.Initialise(this, _lfsUtil, _lfsServerInfoFilter);
            frmServers.Show();
        }
        
        /// <summary>
        /// Only exceptions thrown by the Refresh call itself are shown here. This path does not set
        /// _refreshRequested, so a fetch that later ends unsuccessfully raises no message box.
        /// </summary>
        private void manualRefreshMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if(_lfsUtil != null)
                    _lfsUtil.Refresh();
            }
            catch(Exception ex)
            {
                MessageBox.Show("An error occured when trying to refresh. Error message: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Registers three actions, one per Constants id, each naming this module as owner. All
        /// three are removed together by UnregisterActions when the hotkey module detaches.
        /// </summary>
        private void configureHotKeyModule()
        {
            if (_hotKeyModule != null)
            {
                _hotKeyModule.RegisterAction(this, new HotKeyAction(Constants.HotKeyActionIdShowBuddiesForm, "Show buddies", "Shows the list with buddies and their status.", new Modules.HotKey.Action(_hotKeyModule_showBuddiesForm), null, this));
                _hotKeyModule.RegisterAction(this, new HotKeyAction(Constants.HotKeyActionIdShowServersForm, "Show servers", "Shows the list of servers.", new Modules.HotKey.Action(_hotKeyModule_showServersForm), null, this));
                _hotKeyModule.RegisterAction(this, new HotKeyAction(Constants.HotKeyActionIdRefresh, "Refresh", "Refresh the racelist and buddies.", new Modules.HotKey.Action(_hotKeyModule_refresh), null, this));            
            }
        }

        /// <summary>
        /// A parameterless void delegate that matches showBuddiesForm and showServersForm, so those
        /// methods can be handed to InvokeOnBaseThread.
        /// </summary>
        private delegate void delShowForm();
        /// <summary>
        /// Form creation goes through _framework.InvokeOnBaseThread instead of a direct call, with
        /// an empty argument array for the parameterless delegate.
        /// </summary>
        private void _hotKeyModule_showBuddiesForm(HotKeyAction action)
        {
            _framework.InvokeOnBaseThread(new delShowForm(showBuddiesForm), new object[0]);
        }

        private void _hotKeyModule_showServersForm(HotKeyAction action)
        {
            _framework.InvokeOnBaseThread(new delShowForm(showServersForm), new object[0]);
        }

        /// <summary>
        /// The flag is set before Refresh, so a failure reported through RaceListFetchEnded
        /// produces a message box. Unlike the menu path, there is no try around Refresh and no
        /// InvokeOnBaseThread.
        /// </summary>
        private void _hotKeyModule_refresh(HotKeyAction action)
        {
            _refreshRequested = true;
            _lfsUtil.Refresh();
        }

        public override string GetModuleId()
        {
            return Constants.ModuleId;
        }

        public override string GetModuleName()
        {
            return Constants.ModuleName;
        }

        /// <summary>
        /// The order matters. LfsUtil's events are wired before Start so that early events are not
        /// missed. The helper modules are requested last, and each one arrives later through
        /// IModuleLoaded, or not at all.
        /// </summary>
        public override void InitializeModule(IFramework framework)
        {
            _framework = framework;
            string[] statsUrl;
            // Only the first value of the startup argument is used, and it overwrites the static
            // Constants.StatsUrl. A null or empty result leaves the existing value in place.
            if((statsUrl = ((IFrameworkEnvironment)framework).GetStartupArgument(Constants.CmdArgStatsUrl)) != null && statsUrl.Length > 0)
            {
                Constants.StatsUrl = statsUrl[0];
            }
            _lfsUtil = new LfsUtil();
            _lfsUtil.LfsBuddyInfoOnlineStatusChanged += new LfsBuddyInfoEventHandler(_lfsUtil_LfsBuddyOnlineStatusChanged);
            _lfsUtil.LfsBuddyInfoRemoved += new LfsBuddyInfoEventHandler(_lfsUtil_LfsBuddyRemoved);
            _lfsUtil.LfsStarted += new EventHandler(_lfsUtil_LfsStarted);
            _lfsUtil.LfsStopped += new EventHandler(_lfsUtil_LfsStopped);
            _lfsUtil.RaceListFetchEnded += new RaceListFetchEndedEventHandler(_lfsUtil_RaceListFetchEnded);
            // Starts before any saved settings are applied. setSettings may stop it later if the
            // stored flag is false.
            _lfsUtil.Start();

            // listen to broadcast messages...
            framework.BroadcastMessageReceived += new BroadcastMessageEventHandler(framework_BroadcastMessageReceived);

            // request implementations of the used module interfaces...
            framework.RequestImplementingModule(this, "INotifyPopup");
            framework.RequestImplementingModule(this, "IConfiguration");
            framework.RequestImplementingModule(this, "ISystray");
            framework.RequestImplementingModule(this, "IHotKey");
        }

        /// <summary>
        /// Dispatches on the requested interface name, and any other name is ignored. Each setter
        /// ignores a second module while one is already attached.
        /// </summary>
        public override void IModuleLoaded(string requestedInterface, IModule module)
        {
            if(requestedInterface == "INotifyPopup")
                setNotifyPopupModule((INotifyPopup)module);
            else if(requestedInterface == "IConfiguration")
                setConfigurationModule((IConfiguration)module);
            else if(requestedInterface == "ISystray")
                setSystrayModule((ISystray)module);
            else if(requestedInterface == "IHotKey")
                setHotKeyModule((IHotKey)module);
        }

        /// <summary>
        /// Detaches the matching helper by passing null, which undoes that setter's registrations.
        /// </summary>
        public override void IModuleUnloaded(string requestedInterface, IModule module)
        {
            if(requestedInterface == "INotifyPopup")
                setNotifyPopupModule(null);
            else if(requestedInterface == "IConfiguration")
                setConfigurationModule(null);
            else if(requestedInterface == "ISystray")
                setSystrayModule(null);
            else if(requestedInterface == "IHotKey")
                setHotKeyModule(null);
        }

        /// <summary>
        /// On a framework shutdown the helper modules are not detached. That also skips the final
        /// settingsToSettingsTree in setConfigurationModule. LfsUtil is stopped and the broadcast
        /// messages are no longer listened to in both cases.
        /// </summary>
        public override void ShutdownModule(bool frameworkShutdown)
        {
            // Only a module-level shutdown detaches the helpers, which removes the tray items, the
            // hotkeys and the configuration panel.
            if(frameworkShutdown == false)
            {
                setNotifyPopupModule(null);
                setConfigurationModule(null);
                setSystrayModule(null);
                setHotKeyModule(null);
            }
            // Removing with a new delegate works because delegates with the same target and method
            // compare equal.
            _framework.BroadcastMessageReceived -= new BroadcastMessageEventHandler(framework_BroadcastMessageReceived);
            _lfsUtil.Stop();
        }

        /// <summary>
        /// Attaches only when none is attached and detaches only when one is, so a null passed
        /// while already empty has no effect.
        /// </summary>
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

        /// <summary>
        /// On attach, the module loads or creates its settings, subscribes PreSave and installs its
        /// panel. On detach, it unsubscribes, copies the current state into the tree one last time
        /// and removes the panel.
        /// </summary>
        private void setConfigurationModule(IConfiguration module)
        {
            if(module != null && _configurationModule == null)
            {
                _configurationModule = module;

                // request settings and if no settings found request new settings.
                SettingsTree settingsTree = _configurationModule.GetSettings(this);
                // An existing tree is applied through setSettings. Otherwise a new tree keyed by
                // the module id is registered, and the defaults stay in place until the first
                // PreSave fills it.
                if(settingsTree != null)
                {
                    _settingsTree = settingsTree;
                    setSettings();
                }
                else
                {
                    _settingsTree = new SettingsTree(this.GetModuleId());
                    _configurationModule.SetSettings(this, _settingsTree);
                }

                // register pre-save event handler..
                _configurationModule.PreSave += _configurationModulePreSaveEventHandler;

                // set configuration panel...
                CtrlConfiguration ctrlConfiguration = new CtrlConfiguration();
                // The panel receives the shared LfsUtil and this module, so it works on live state
                // rather than on a copy of the settings.
                ctrlConfiguration.Initialise(_lfsUtil, this);
                _configurationModule.SetConfigurationPanel(this, ctrlConfiguration);
            }
            else if(_configurationModule != null && module == null)
            {
                // unregister pre-save event handler..
                _configurationModule.PreSave -= _configurationModulePreSaveEventHandler;

                // get settings.
                settingsToSettingsTree();

                // reset configuration panel...
                _configurationModule.SetConfigurationPanel(this, null);

                // nullify reference to configuration module.
                _configurationModule = null;
            }
        }

        /// <summary>
        /// Attaching builds only the menu. The icon appears with the next buddy online or removal
        /// event, which computes the online count. Detaching removes both the menu and the icon.
        /// </summary>
        private void setSystrayModule(ISystray module)
        {
            if(module != null && _systrayModule == null)
            {
                _systrayModule = module;
                refreshSystrayMenu();
            }
            else if(module == null && _systrayModule != null)
            {
                _systrayModule.RemoveSystrayMenu(this);
                _systrayModule.RemoveSystrayIcon(this);
                _systrayModule = null;
            }
        }

        /// <summary>
        /// Registration happens only on the first attach. On detach, the module unregisters its
        /// actions before dropping the reference.
        /// </summary>
        private void setHotKeyModule(IHotKey module)
        {
            if (module != null && _hotKeyModule == null)
            {
                _hotKeyModule = module;
                configureHotKeyModule();
            }
            else if (_hotKeyModule != null && module == null)
            {
                _hotKeyModule.UnregisterActions(this);
                _hotKeyModule = null;
            }
        }

        /// <summary>
        /// Other argument types are ignored. UserObject is the buddy passed to ShowNotifyPopup, and
        /// its Server is read when the popup is clicked, so a buddy without a server opens nothing.
        /// </summary>
        private void buddyStatusChangedPopup_click(object sender, EventArgs args)
        {
            if(args is UserObjectEventArgs)
            {
                UserObjectEventArgs userObjectEventArgs = (UserObjectEventArgs)args;
                LfsBuddyInfo lfsBuddyInfo = (LfsBuddyInfo)userObjectEventArgs.UserObject;
                if(lfsBuddyInfo != null && lfsBuddyInfo.Server != null)
                    this.showServerForm(lfsBuddyInfo.Server);
            }
        }

        private void serversMenuItem_Click(object sender, EventArgs e)
        {
            showServersForm();
        }

        /// <summary>
        /// Any level other than normal suspends updates. A value that can't be cast leaves the level
        /// at normal, so updates resume.
        /// </summary>
        private void framework_BroadcastMessageReceived(object sender, BroadcastMessageEventArgs e)
        {
            // Only SetUtilisationLevel messages are handled, and every other message id is
            // ignored.
            if(e.MessageId == MessageConstants.SetUtilisationLevel)
            {
                UtilisationLevels level = UtilisationLevels.normal;
                try
                {
                    // Unboxing succeeds only if the boxed value is this enum or its underlying
                    // integral type. Otherwise the exception is swallowed and the level keeps its
                    // normal default.
                    level = (UtilisationLevels)e.Value;
                }
                catch{}

                if(level != UtilisationLevels.normal)
                    _lfsUtil.SuspendUpdates = true;
                else
                    _lfsUtil.SuspendUpdates = false;
            }
        }

        /// <summary>
        /// While LFS runs, this module asks for minimum. After it stops, it asks for normal again.
        /// </summary>
        private void _lfsUtil_LfsStarted(object sender, EventArgs e)
        {
            // The minimum level is requested through the same framework that later broadcasts
            // utilisation levels to framework_BroadcastMessageReceived.
            _framework.RequestUtilisationLevel(this, UtilisationLevels.minimum);
        }

        private void _lfsUtil_LfsStopped(object sender, EventArgs e)
        {
            // Restores the normal request that LfsStarted lowered.
            _framework.RequestUtilisationLevel(this, UtilisationLevels.normal);
        }

        private void _lfsUtil_RaceListFetchEnded(object sender, RaceListFetchEndedEventArgs e)
        {
            // An error box appears only when the refresh hotkey set the flag and this fetch
            // failed, and its text comes from e.Exception.Message.
            if(_refreshRequested && e.FetchSuccesFull == false)
                MessageBox.Show("An error occured when trying to refresh. Error message: " + e.Exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            // Cleared after every fetch end, whether it succeeded or failed. Only the first fetch
            // to end after the hotkey can therefore show an error.
            _refreshRequested = false;
        }
    }
}
