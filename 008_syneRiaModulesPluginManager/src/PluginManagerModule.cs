/*
 * A system module that decides which modules load at startup, writes those choices back whenever
 * configuration is saved, and drives the auto-update flow. InitializeModule reads two XML metadata
 * files from the program directory, subscribes to SystemModulesLoaded and requests an
 * IConfiguration module; once that arrives, its settings tree and configuration panel are
 * attached. When the system modules are loaded, setSettings loads modules from the saved settings
 * and the active profile, then an optional silent version check starts. AutoUpdate's callbacks
 * read the shared request flags to choose between prompting, fetching, or starting the updater and
 * shutting the framework down, and then clear those flags.
 */
#region IMPORTS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using syneRia.Framework.Bases;
using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration;
using syneRia.Modules.PluginManager.Gui;
using syneRia.Modules.PluginManager.MetaData;

using Calnerix.Xml.XmlObject;

#endregion

namespace syneRia.Modules.PluginManager
{
    public class PluginManagerModule : ModuleBase
    {
        /// <summary>
        /// Lets InitializeModule run cleanupAutoupdateExe asynchronously through BeginInvoke, so
        /// its wait loop of up to about five seconds does not hold up initialization.
        /// </summary>
        private delegate void cleanupAutoupdateExeDelegate();

        private IFramework _framework = null;
        private Configuration.Interfaces.IConfiguration _configurationModule = null;
        private SettingsTree _settingsTree = null;

        private AutoUpdate _autoUpdate = null;
        /// <summary>
        /// Set for the startup check so that a "no new version" result shows no dialog; cleared at
        /// the end of every version-check callback.
        /// </summary>
        private bool _autoUpdateSilentCheck = false;
        private bool _autoUpdateCheckOnStartUp = true;
        private EventHandler _configurationModulePreSaveEventHandler;

        /// <summary>
        /// Both tables are keyed by metadata Id; when ids repeat, the first parsed entry is kept.
        /// </summary>
        private Hashtable _moduleMetaData = new Hashtable();
        private Hashtable _profileMetaData = new Hashtable();

        private bool _autoUpdateRequestedBySettings = false;
        private bool _autoUpdateRequestedBySettingsSilent = false;
        /// <summary>
        /// Either this flag or _autoUpdateFullUpdate makes a successful version check fetch the
        /// updater without asking the user; a full update also leaves the ignore list empty.
        /// </summary>
        private bool _autoUpdateRequestedBySettingsForceUpdate = false;
        private bool _autoUpdateFullUpdate = false;

        /// <summary>
        /// Module ids chosen in the panel that are waiting for an update and restart. saveSettings
        /// writes these in place of the current loaded state, and updateAutoUpdateIgnoredModules
        /// counts them.
        /// </summary>
        private ArrayList _loadModuleQueue = new ArrayList();
        private ArrayList _unloadModuleQueue = new ArrayList();

        /// <summary>
        /// Stays null when the application definition names no known profile; setSettings then
        /// treats every module as having an Unknown default.
        /// </summary>
        private ProfileMetaData _currentProfile = null;

        public bool AutoUpdateCheckOnStartUp
        {
            get { return _autoUpdateCheckOnStartUp; }
            set { _autoUpdateCheckOnStartUp = value; }
        }
        
        /// <summary>
        /// The pre-save handler is kept in a field so the same delegate instance can later be
        /// removed in setConfigurationModule. The status URL built here can be replaced by a
        /// startup argument in InitializeModule.
        /// </summary>
        public PluginManagerModule()
        {
            _configurationModulePreSaveEventHandler = new EventHandler(_configurationModule_PreSave);

            _autoUpdate = new AutoUpdate(Constants.AutoUpdateBaseUrl + Constants.XmlProgramStatus);
            _autoUpdate.registerVersionCheckEndListener(_autoUpdate_versionCheckEndListener);
            _autoUpdate.registerAutoUpdateProgramFetchEndListener(_autoUpdate_autoUpdateProgramFetchEndListener);
        }

        /// <summary>
        /// Builds the ids that auto-update should skip: each available module that is not loaded or
        /// is queued for unload, unless it is also queued for load. For example, an unloaded module
        /// A in the load queue is not ignored, while a loaded module B in the unload queue is
        /// ignored. A full update skips the scan, leaving the list empty.
        /// </summary>
        private void updateAutoUpdateIgnoredModules()
        {
            ArrayList ignoredModules = new ArrayList();

            if (!_autoUpdateFullUpdate)
            {
                IModule[] modules = ((IFrameworkManagement)_framework).GetAvailableModules();

                foreach (IModule module in modules)
                {
                    if (!((IFrameworkManagement)_framework).IsModuleLoaded(module) ||
                            _unloadModuleQueue.Contains(module.GetModuleId()))
                    {
                        if (!_loadModuleQueue.Contains(module.GetModuleId()))
                        {
                            ignoredModules.Add(module.GetModuleId());
                        }
                    }
                }
            }

            // The list is replaced rather than merged, so callers rebuild it before each
            // startVersionCheck.
            _autoUpdate.SetIgnoreIdsList((string[])ignoredModules.ToArray(typeof(string)));
        }

        /// <summary>
        /// Handles the end of a version check. A forced or full update goes straight to fetching
        /// the updater. A new version prompts the user. A non-silent check with nothing new reports
        /// that. A silent check with nothing new shows nothing.
        /// </summary>
        private void _autoUpdate_versionCheckEndListener(AutoUpdate autoUpdate)
        {
            if (autoUpdate.Error == AutoUpdate.AutoUpdateError.None)
            {
                if (_autoUpdateRequestedBySettingsForceUpdate || _autoUpdateFullUpdate)
                {
                    autoUpdate.startAutoUpdateProgramFetch();
                }
                else if (autoUpdate.ProgramStatus == AutoUpdate.AutoUpdateProgramStatus.NewVersion ||
                            (!_autoUpdateSilentCheck && !_autoUpdateRequestedBySettingsSilent))
                {
                    if (autoUpdate.ProgramStatus == AutoUpdate.AutoUpdateProgramStatus.NewVersion)
                    {
                        DialogResult res = MessageBox.Show("There is an update available for syneRia. Would you like to initiate the autoupdate function?", "AutoUpdate notice",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                        if (res == DialogResult.Yes)
                        {
                            autoUpdate.startAutoUpdateProgramFetch();
                        }
                        else
                        {
                            // Declining clears the settings request so the next check starts
                            // fresh.
                            _autoUpdateRequestedBySettings = false;
                            _autoUpdateRequestedBySettingsSilent = false;
                        }
                    }
                    else
                    {
                        _autoUpdateRequestedBySettings = false;
                        _autoUpdateRequestedBySettingsSilent = false;

                        MessageBox.Show("There is no new version available.", "AutoUpdate notice", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            else
            {
                string errorString;
                switch(autoUpdate.Error)
                {
                    case AutoUpdate.AutoUpdateError.FetchingProgramStatusFailed:    errorString = @"Error downloading the current program status. Make sure http access is allowed.";    break;
                    case AutoUpdate.AutoUpdateError.ParsingProgramStatusFailed:     errorString = @"Parsing the current program status failed. If this problem persists, please contact the developer."; break;
                    case AutoUpdate.AutoUpdateError.VersionInfoNotFound:            errorString = @"No version information was found. If this problem persists, please contact the developer.";break;
                    default:                                                        errorString = @"Should not see me.";                                                                break;
                }

                // Any failure clears every request flag, so a later check is not treated as forced
                // or full.
                _autoUpdateFullUpdate = false;
                _autoUpdateRequestedBySettings = false;
                _autoUpdateRequestedBySettingsSilent = false;
                _autoUpdateRequestedBySettingsForceUpdate = false;

                MessageBox.Show(errorString, "AutoUpdate error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            _autoUpdateSilentCheck = false;
        }

        /// <summary>
        /// Handles the end of the updater fetch. On success it launches the updater and shuts the
        /// framework down only when StartAutoUpdate returns true. Every request flag is cleared
        /// whether the fetch succeeded or failed.
        /// </summary>
        private void _autoUpdate_autoUpdateProgramFetchEndListener(AutoUpdate autoUpdate)
        {
            if (autoUpdate.Error == AutoUpdate.AutoUpdateError.None)
            {
                if (_autoUpdate.StartAutoUpdate(new string[] { @"syneRia" }, "english"))
                {
                    _framework.ShutdownFramework();
                }
            }
            else
            {
                string errorString;
                switch(autoUpdate.Error)
                {
                    case AutoUpdate.AutoUpdateError.FetchingAutoUpdateProgramFailed:    errorString = @"Error downloading the autoupdate program. Make sure http access is allowed."; break;
                    default:                                                            errorString = @"Should not see me.";                                                                  break;
                }

                MessageBox.Show(errorString, @"AutoUpdate error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            _autoUpdateFullUpdate = false;
            _autoUpdateRequestedBySettings = false;
            _autoUpdateRequestedBySettingsForceUpdate = false;
            _autoUpdateRequestedBySettingsSilent = false;
        }

        /// <summary>
        /// Used when the configuration module has no stored tree for this module id.
        /// </summary>
        private void initDefaultSettingsTree()
        {
            _settingsTree = new SettingsTree(GetModuleId());
        }

        /// <summary>
        /// Turns saved settings into module loads. Entries whose Option parses to true are forced
        /// loads; entries with false block default loading. Requirements of forced modules are then
        /// promoted, and finally each unloaded module is loaded or skipped.
        /// </summary>
        private void setSettings()
        {
            IModule[] modules = ((IFrameworkManagement)_framework).GetAvailableModules();

            Hashtable loadModulesList = new Hashtable();
            Hashtable forceLoadModulesList = new Hashtable();

            // The indexer yields the settings stored under that name, or null when there are none.
            IEnumerator settings = _settingsTree[Constants.SettingAutoUpdateOnStartup];
            if (settings != null)
            {
                while (settings.MoveNext())
                {
                    Setting setting = (Setting)settings.Current;

                    try
                    {
                        // Each parsable value overwrites the last, so the final one wins;
                        // unparsable values are ignored by the empty catch.
                        AutoUpdateCheckOnStartUp = bool.Parse(setting.Value);
                    }
                    catch { }
                }
            }

            settings = _settingsTree[Constants.SettingLoadModule];
            if (settings != null)
            {
                while (settings.MoveNext())
                {
                    Setting setting = (Setting)settings.Current;

                    try
                    {
                        // An Option that is not a boolean, or a null value, throws here and the
                        // entry is skipped.
                        bool isForced = bool.Parse(setting.Option);
                        String moduleId = setting.Value;

                        if (!isForced && moduleId.Length > 0 && !loadModulesList.ContainsKey(moduleId))
                        {
                            loadModulesList.Add(moduleId, null);
                        }
                        else if (isForced && moduleId.Length > 0 && !forceLoadModulesList.ContainsKey(moduleId))
                        {
                            forceLoadModulesList.Add(moduleId, null);
                        }
                    }
                    catch { }
                }
            }

            // Repeats until a pass promotes nothing, so requirements of requirements are pulled in
            // too. For example, forced A needs B and B needs C, with both saved as false: pass one
            // moves B, pass two moves C, and pass three ends the loop. A requirement with no saved
            // false entry is not added here.
            bool added = true;
            while (added == true)
            {
                added = false;

                Hashtable newModulesList = new Hashtable();
                
                foreach (String id in forceLoadModulesList.Keys)
                {
                    ModuleMetaData moduleMetaData = (ModuleMetaData)_moduleMetaData[id];

                    if (moduleMetaData != null)
                    {
                        Requirement[] requirements = moduleMetaData.GetRequirements();

                        foreach (Requirement requirement in requirements)
                        {
                            if (loadModulesList.ContainsKey(requirement.Id) && !newModulesList.ContainsKey(requirement.Id))
                            {
                                newModulesList.Add(requirement.Id, null);
                                added = true;
                            }
                        }

                    }
                }

                // Promotion happens after the scan, so neither table is changed while it is being
                // enumerated.
                foreach (String id in newModulesList.Keys)
                {
                    loadModulesList.Remove(id);
                    forceLoadModulesList.Add(id, null);
                }
            }

            // Only modules not already loaded are considered. A forced module is always loaded. A
            // module without a saved false entry loads when the profile default is Enabled or
            // Unknown, or when there is no profile. For example, an unsaved module whose profile
            // default is Disabled stays unloaded.
            foreach (IModule module in modules)
            {
                if (!(((IFrameworkManagement)_framework).IsModuleLoaded(module)))
                {
                    if (forceLoadModulesList.ContainsKey(module.GetModuleId()) ||
                            (!loadModulesList.ContainsKey(module.GetModuleId()) && (_currentProfile != null && _currentProfile.GetDefaultModuleState(module.GetModuleId()) == DefaultModuleState.Enabled)) ||
                            (!loadModulesList.ContainsKey(module.GetModuleId()) && (_currentProfile == null || _currentProfile.GetDefaultModuleState(module.GetModuleId()) == DefaultModuleState.Unknown)))
                    {
                        ((IFrameworkManagement)_framework).LoadModule(module);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole tree, so settings from earlier saves do not pile up. Each available
        /// module gets exactly one load entry. The queued choice wins over the current state, so
        /// pending changes are applied by setSettings on the next start.
        /// </summary>
        private void saveSettings()
        {
            _settingsTree.ClearSettings();
            _settingsTree.ClearSettingsTrees();

            _settingsTree.AddSetting(new Setting(Constants.SettingAutoUpdateOnStartup, null, _autoUpdateCheckOnStartUp.ToString()));

            IModule[] availableModules = ((IFrameworkManagement)_framework).GetAvailableModules();
            
            foreach (IModule module in availableModules)
            {
                if (_loadModuleQueue.Contains(module.GetModuleId()))
                {
                    _settingsTree.AddSetting(new Setting(Constants.SettingLoadModule, "true", module.GetModuleId()));
                }
                else if (_unloadModuleQueue.Contains(module.GetModuleId()))
                {
                    _settingsTree.AddSetting(new Setting(Constants.SettingLoadModule, "false", module.GetModuleId()));
                }
                else
                {
                    _settingsTree.AddSetting(new Setting(Constants.SettingLoadModule, ((IFrameworkManagement)_framework).IsModuleLoaded(module).ToString(), module.GetModuleId()));
                }
            }
        }

        /// <summary>
        /// Only the module table is cleared here; the profile table depends on InitializeModule
        /// clearing it. A missing file or a root with another name leaves both tables empty, and
        /// entries that fail to parse are skipped.
        /// </summary>
        private void loadApplicationSpecificationMetaData()
        {
            _moduleMetaData.Clear();

            DirectoryInfo programDir = ((IFrameworkEnvironment)_framework).GetProgramDirectory();
            XmlBaseElement rootElement = XmlBaseElement.ReadElement(programDir.FullName + @"\" + Constants.XmlApplicationSpecification);

            if (rootElement != null && rootElement.Name == "applicationSpecification")
            {
                // Modules
                XmlBaseElement[] moduleElements = rootElement["module"];

                foreach (XmlBaseElement moduleElement in moduleElements)
                {
                    ModuleMetaData moduleMetaData = ModuleMetaData.Parse(moduleElement);

                    if (moduleMetaData != null && !_moduleMetaData.ContainsKey(moduleMetaData.Id))
                    {
                        _moduleMetaData.Add(moduleMetaData.Id, moduleMetaData);
                    }
                }

                // Profiles
                XmlBaseElement[] profileElements = rootElement["profile"];

                foreach (XmlBaseElement profileElement in profileElements)
                {
                    ProfileMetaData profileMetaData = ProfileMetaData.Parse(profileElement);

                    if (profileMetaData != null && !_profileMetaData.ContainsKey(profileMetaData.Id))
                    {
                        _profileMetaData.Add(profileMetaData.Id, profileMetaData);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the first profile element whose first id child names a profile from the
        /// specification, so the specification must be loaded first.
        /// </summary>
        private void loadApplicationDefinitionMetaData()
        {
            _currentProfile = null;

            DirectoryInfo programDir = ((IFrameworkEnvironment)_framework).GetProgramDirectory();
            XmlBaseElement rootElement = XmlBaseElement.ReadElement(programDir.FullName + @"\" + Constants.XmlApplicationDefinition);

            if (rootElement != null && rootElement.Name == "applicationDefinition")
            {
                XmlBaseElement[] profileElements = rootElement["profile"];

                // The loop stops as soon as a profile is found, so later profile elements are
                // ignored.
                for (int index = 0; _currentProfile == null && index < profileElements.Length; ++index)
                {
                    XmlBaseElement profileElement = profileElements[index];

                    XmlBaseElement[] idElements = profileElement["id"];
                    if (idElements.Length > 0 && _profileMetaData.ContainsKey(idElements[0].Value))
                    {
                        _currentProfile = (ProfileMetaData)_profileMetaData[idElements[0].Value];
                    }
                }
            }
        }

        /// <summary>
        /// Removes a leftover updater executable from the program directory. It first waits while a
        /// process with that name, minus its extension, is still running. It polls every 500 ms for
        /// at most 10 rounds (about 5 seconds), then tries the delete anyway.
        /// </summary>
        private void cleanupAutoupdateExe()
        {
            FileInfo[] fileInfos;
            if ((fileInfos = ((IFrameworkEnvironment)_framework).GetProgramDirectory().GetFiles(Constants.AutoUpdateExe)).Length > 0)
            {
                int tries = 0;
                while (Process.GetProcessesByName(Constants.AutoUpdateExe.Substring(0, Constants.AutoUpdateExe.LastIndexOf("."))).Length > 0 &&
                       tries++ < 10)
                {
                    Thread.Sleep(500);
                }

                // A failed delete is swallowed and ends the loop, so any remaining matches stay on
                // disk.
                try
                {
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        fileInfo.Delete();
                    }
                }
                catch { }
            }
        }

        private void _configurationModule_PreSave(object sender, EventArgs e)
        {
            saveSettings();
        }

        /// <summary>
        /// setSettings runs first so that the ignore list reflects the modules it has just loaded.
        /// </summary>
        private void _framework_SystemModulesLoaded(object sender, EventArgs e)
        {
            setSettings();
            updateAutoUpdateIgnoredModules();

            if (_autoUpdateCheckOnStartUp == true)
            {
                _autoUpdateSilentCheck = true;
                _autoUpdate.startVersionCheck();
            }
        }

        #region ModuleBase Members

        public override string GetModuleName()
        {
            return Constants.ModuleName;
        }

        /// <summary>
        /// Reacts only to the IConfiguration interface that InitializeModule requests.
        /// </summary>
        public override void IModuleLoaded(string requestedInterface, IModule module)
        {
            if (requestedInterface == @"IConfiguration")
            {
                setConfigurationModule((Configuration.Interfaces.IConfiguration)module);
            }
        }

        public override void IModuleUnloaded(string requestedInterface, IModule module)
        {
            if (requestedInterface == @"IConfiguration")
            {
                setConfigurationModule(null);
            }
        }

        /// <summary>
        /// Order matters here. Metadata is read before anything else uses it. The status URL
        /// override comes before any version check. A forced full update starts its check at once,
        /// before any configuration module arrives.
        /// </summary>
        public override void InitializeModule(IFramework framework)
        {
            _framework = framework;

            ((IFrameworkManagement)_framework).SystemModulesLoaded += _framework_SystemModulesLoaded;

            // Clearing both tables first keeps a repeated initialization from keeping stale
            // entries.
            _moduleMetaData.Clear();
            _profileMetaData.Clear();

            loadApplicationSpecificationMetaData();
            loadApplicationDefinitionMetaData();

            string[] programLocation;
            // Only the first value of the argument is used as the status URL.
            if ((programLocation =  ((IFrameworkEnvironment)_framework).GetStartupArgument(Constants.CmdArgProgramStatusLocation)) != null && programLocation.Length > 0)
            {
                _autoUpdate.ProgramStatusUrl = programLocation[0];
            }

            // The argument only has to be present. With _autoUpdateFullUpdate set, the ignore list
            // is built empty, so every module is updated.
            if (((IFrameworkEnvironment)_framework).GetStartupArgument(Constants.CmdArgForceFullAutoUpdate) != null)
            {
                _autoUpdateFullUpdate = true;
                updateAutoUpdateIgnoredModules();
                _autoUpdate.startVersionCheck();
            }

            this._framework.RequestImplementingModule(this, @"IConfiguration");

            (new cleanupAutoupdateExeDelegate(cleanupAutoupdateExe)).BeginInvoke(null, null);
        }

        /// <summary>
        /// Detaching on a normal unload saves settings through setConfigurationModule; during
        /// framework shutdown nothing is done here.
        /// </summary>
        public override void ShutdownModule(bool frameworkShutdown)
        {
            if (!frameworkShutdown)
            {
                setConfigurationModule(null);
            }
        }

        public override string GetModuleId()
        {
            return Constants.ModuleId;
        }

        public override ModuleClass GetModuleClass()
        {
            return ModuleClass.System;
        }

        #endregion

        #region Configuration module

        /// <summary>
        /// Attaches a configuration module only when none is attached, so a second one is ignored.
        /// Passing null detaches the current one, and does nothing when none is attached.
        /// </summary>
        private void setConfigurationModule(Configuration.Interfaces.IConfiguration module)
        {
            if (module != null && _configurationModule == null)
            {
                this._configurationModule = module;
                SettingsTree settings = _configurationModule.GetSettings(this);
                // Stored settings are reused; otherwise a default tree is created and handed back
                // to the configuration module to store.
                if (settings != null)
                {
                    _settingsTree = settings;
                }
                else
                {
                    initDefaultSettingsTree();
                    _configurationModule.SetSettings(this, _settingsTree);
                }

                // The panel receives the module metadata, and its DataChanged event drives the
                // loading, unloading and update logic below.
                UserCtrlConfiguration ctrlConfig = new UserCtrlConfiguration();
                ctrlConfig.Initialize(_framework, this, _moduleMetaData);
                ctrlConfig.DataChanged += new EventHandler(ctrlConfig_DataChanged);
                _configurationModule.SetConfigurationPanel(this, ctrlConfig);
                _configurationModule.PreSave += _configurationModulePreSaveEventHandler;
            }
            else if (_configurationModule != null && module == null)
            {
                // The handler is removed before saving, so this save happens once, directly, and
                // not again through PreSave.
                _configurationModule.PreSave -= _configurationModulePreSaveEventHandler;

                saveSettings();
                _configurationModule.SetConfigurationPanel(this, null);
                _configurationModule = null;
            }
        }

        /// <summary>
        /// If any change needs an update, every change is queued and a forced update is started.
        /// Otherwise loads and unloads are applied at once. New loads then trigger a silent check,
        /// and a user-requested check triggers a visible one.
        /// </summary>
        void ctrlConfig_DataChanged(object sender, EventArgs e)
        {
            UserCtrlConfiguration ctrlConfig = (UserCtrlConfiguration)sender;

            ModuleChange[] moduleChanges = ctrlConfig.GetModuleChanges();

            bool updateNecessary = false;
            bool hasNewModules = false;
            foreach (ModuleChange moduleChange in moduleChanges)
            {
                // The scan stops at the first change that needs an update, so hasNewModules may be
                // left incomplete; it is read only in the other branch.
                if (moduleChange.RequiresUpdate)
                {
                    updateNecessary = true;
                    break;
                }
                else
                {
                    if (moduleChange.Type == ModuleChangeType.Load)
                    {
                        hasNewModules = true;
                    }
                }
            }

            if (updateNecessary)
            {
                // Queues are cleared first, so only the latest panel state is kept; Add and Load
                // both count as loads.
                _loadModuleQueue.Clear();
                _unloadModuleQueue.Clear();

                foreach (ModuleChange moduleChange in moduleChanges)
                {
                    if (moduleChange.Type != ModuleChangeType.None)
                    {
                        if (moduleChange.Type == ModuleChangeType.Load || moduleChange.Type == ModuleChangeType.Add)
                        {
                            _loadModuleQueue.Add(moduleChange.ModuleId);
                        }
                        else
                        {
                            _unloadModuleQueue.Add(moduleChange.ModuleId);
                        }
                    }
                }

                updateAutoUpdateIgnoredModules();
                _autoUpdateRequestedBySettings = true;
                _autoUpdateRequestedBySettingsForceUpdate = true;
                _autoUpdateRequestedBySettingsSilent = false;
                _autoUpdate.startVersionCheck();
            }
            else
            {
                // Maps ids to available modules so that changes naming an unknown id are skipped.
                Hashtable modules = new Hashtable();

                foreach (IModule module in ((IFrameworkManagement)_framework).GetAvailableModules())
                {
                    modules.Add(module.GetModuleId(), module);
                }

                foreach (ModuleChange moduleChange in moduleChanges)
                {
                    // A change is applied only when it differs from the module's previous state,
                    // for example Unload on a module that was loaded.
                    if (moduleChange.WasLoaded && moduleChange.Type == ModuleChangeType.Unload && modules.ContainsKey(moduleChange.ModuleId))
                    {
                        ((IFrameworkManagement)_framework).UnloadModule((IModule)modules[moduleChange.ModuleId]);
                    }
                    else if (!moduleChange.WasLoaded && moduleChange.Type == ModuleChangeType.Load && modules.ContainsKey(moduleChange.ModuleId))
                    {
                        ((IFrameworkManagement)_framework).LoadModule((IModule)modules[moduleChange.ModuleId]);
                    }
                }

                // Silent here means only a new version brings up a prompt; no "no new version" box
                // appears.
                if (hasNewModules)
                {
                    updateAutoUpdateIgnoredModules();
                    _autoUpdateRequestedBySettings = true;
                    _autoUpdateRequestedBySettingsForceUpdate = false;
                    _autoUpdateRequestedBySettingsSilent = true;
                    _autoUpdate.startVersionCheck();
                }
                else if (ctrlConfig.AutoUpdateCheckAfterConfigurationRequested)
                {
                    updateAutoUpdateIgnoredModules();
                    _autoUpdateRequestedBySettings = true;
                    _autoUpdateRequestedBySettingsForceUpdate = false;
                    _autoUpdateRequestedBySettingsSilent = false;
                    _autoUpdate.startVersionCheck();
                }
            }
        }

        #endregion
    }
}
