/*
 * Provides a settings panel where the user moves non-system modules between a loaded list and an
 * available list and sets two autoupdate check options. Initialize supplies the framework, the
 * owning module and a metadata table keyed by module id, and must come before LoadSettings, which
 * fills both lists with ModuleChange objects that are also held in the _moduleChanges table.
 * ValidateData turns the final list positions into Load and Unload marks, adds entries for missing
 * dependencies and flags modules that need an update, asking the user through message boxes.
 * SaveSettings then stores the startup option and raises DataChanged when anything was marked or
 * an update check after configuration was requested, and GetModuleChanges hands out every entry.
 */
#region Using directives

using syneRia.Framework;
using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration;
using syneRia.Modules.PluginManager;
using syneRia.Modules.PluginManager.MetaData;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

#endregion

namespace syneRia.Modules.PluginManager.Gui
{
    /// <summary>
    /// Overrides the PanelBase settings methods; user edits are reported through the base
    /// OnConfigurationChanged, except while LoadSettings is filling the controls.
    /// </summary>
    public class UserCtrlConfiguration : PanelBase
    {
        #region Private member vars

        private Container components = null;

        /// <summary>
        /// Backing delegate for DataChanged; it is null while no handler is attached, which
        /// onDataChanged checks before invoking it.
        /// </summary>
        private EventHandler _dataChanged;

        private ListBox lstLoadedModules;
        private Label label1;
        private Label label2;
        private ListBox lstAvailableModules;
        private Button btnLoadModule;

        private IFramework _framework;
        private PluginManagerModule _module;
        /// <summary>
        /// ModuleMetaData values keyed by module id, supplied by Initialize; modules without an
        /// entry skip the dependency and version checks and show only their name in the summary.
        /// </summary>
        private Hashtable _modulesMetaData;
        /// <summary>
        /// Every framework module keyed by id, system modules included, rebuilt on each
        /// LoadSettings; it is used to read installed versions and to tell system modules apart.
        /// </summary>
        private Hashtable _availableModules;
        private Panel pnlLoadedModules;
        private Panel pnlAvailableModules;
        private Panel pnlModulesLists;
        private Button btnUnloadModule;
        private TextBox txtModuleSummary;
        private GroupBox groupBox1;
        /// <summary>
        /// Set while LoadSettings writes to the controls, so the CheckedChanged handlers do not
        /// report that programmatic change as a user edit.
        /// </summary>
        private bool _localControlChange = false;
        private GroupBox groupBox2;
        private CheckBox chkAutoUpdateOnStartup;

        /// <summary>
        /// ModuleChange entries keyed by module id: one for each non-system available module, being
        /// the same objects the two list boxes hold, plus Add entries created during validation for
        /// missing dependencies.
        /// </summary>
        private Hashtable _moduleChanges;
        private CheckBox chkAutoUpdateAfterConfig;

        #endregion

        #region Events

        /// <summary>
        /// Raised only from SaveSettings, when a module change was accepted or an update check
        /// after configuration was requested.
        /// </summary>
        public event EventHandler DataChanged
        {
            add
            {
                this._dataChanged += value;
            }
            remove
            {
                this._dataChanged -= value;
            }
        }

        #endregion

        #region Constructors and Destructors

        public UserCtrlConfiguration()
        {
            InitializeComponent();

            _moduleChanges = new Hashtable();
            _availableModules = new Hashtable();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads the after-configuration checkbox, which LoadSettings unticks each time, so the
        /// request lasts only until the panel is loaded again.
        /// </summary>
        public bool AutoUpdateCheckAfterConfigurationRequested
        {
            get
            {
                return this.chkAutoUpdateAfterConfig.Checked;
            }
        }
        #endregion

        #region Public Methods

        public ModuleChange[] GetModuleChanges()
        {
            // The values are copied into an ArrayList so they can become a typed array; the order
            // follows the Hashtable and is unspecified, and unchanged entries of type None are
            // included.
            return (ModuleChange[])(new ArrayList(this._moduleChanges.Values)).ToArray(typeof(ModuleChange));
        }

        /// <summary>
        /// Must be called before LoadSettings or GetPanelName, which dereference the stored
        /// framework and module.
        /// </summary>
        public void Initialize(IFramework framework, PluginManagerModule module, Hashtable modulesMetaData)
        {
            _framework = framework;
            _module = module;
            _modulesMetaData = modulesMetaData;
        }

        public override string GetPanelName()
        {
            return _module.GetModuleName();
        }

        public override void LoadSettings()
        {
            _localControlChange = true;
            // Both tables are cleared before initialiseModulesLists because it fills them with
            // Hashtable.Add, which throws on a duplicate id.
            _availableModules.Clear();
            _moduleChanges.Clear();
            txtModuleSummary.Text = "";
            chkAutoUpdateAfterConfig.Checked = false;

            chkAutoUpdateOnStartup.Checked = _module.AutoUpdateCheckOnStartUp;

            initialiseModulesLists();

            // Cleared only after the lists and checkboxes are filled, so later clicks and toggles
            // reach OnConfigurationChanged again.
            _localControlChange = false;
        }

        public override void SaveSettings()
        {
            bool autoUpdateCheck = false;

            // Any entry with a mark or an update flag means a change was accepted; one is enough,
            // so the loop stops at the first.
            foreach (ModuleChange moduleChange in _moduleChanges.Values)
            {
                if((moduleChange.Type != ModuleChangeType.None)
                    || moduleChange.RequiresUpdate)
                {
                    autoUpdateCheck = true;
                    break;
                }
            }            

            _module.AutoUpdateCheckOnStartUp = chkAutoUpdateOnStartup.Checked;

            // When nothing changed and the after-configuration box is unticked, only the startup
            // option is stored and no event is raised.
            if (autoUpdateCheck || chkAutoUpdateAfterConfig.Checked)
            {
                onDataChanged(new EventArgs());
            }
        }

        public override void EndSettings()
        {
        }

        /// <summary>
        /// Each validation starts from scratch: marks and update flags left by an earlier attempt
        /// are cleared on the objects in both lists, then recomputed from where each item now sits.
        /// </summary>
        public override bool ValidateData()
        {
            foreach (ModuleChange moduleChange in lstLoadedModules.Items)
            {
                moduleChange.RequiresUpdate = false;
                moduleChange.Type = ModuleChangeType.None;
            }

            foreach (ModuleChange moduleChange in lstAvailableModules.Items)
            {
                moduleChange.RequiresUpdate = false;
                moduleChange.Type = ModuleChangeType.None;
            }

            // Dependencies added by an earlier validation that was cancelled or refused are dropped.
            foreach (ModuleChange moduleChange in new ArrayList(_moduleChanges.Values))
            {
                if (moduleChange.Type == ModuleChangeType.Add)
                {
                    // Removing from _moduleChanges inside the loop works only because the loop
                    // walks a copy of its values.
                    _moduleChanges.Remove(moduleChange.ModuleId);
                }
            }
            // The && short-circuits, so when a newly loaded module is rejected, unloaded modules
            // are not checked and get no Unload mark in this pass.
            return ValidateLoadedModules() && ValidateUnloadedModules();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The cast throws if the framework does not implement IFrameworkManagement; the ListBoxes
        /// are Sorted, so items appear in text order rather than framework order.
        /// </summary>
        private void initialiseModulesLists()
        {
            lstAvailableModules.Items.Clear();
            lstLoadedModules.Items.Clear();

            _availableModules.Clear();

            foreach (IModule module in ((IFrameworkManagement)_framework).GetAvailableModules())
            {
                _availableModules.Add(module.GetModuleId(), module);
            }
            foreach (IModule module in _availableModules.Values)
            {
                // System modules get no entry and never appear in either list, so the user cannot
                // load or unload them.
                if (module.GetModuleClass() != ModuleClass.System)
                {
                    ModuleChange moduleChange = new ModuleChange();

                    moduleChange.ModuleId = module.GetModuleId();
                    moduleChange.ModuleName = module.GetModuleName();
                    // WasLoaded keeps the state at load time; validation compares it with the list
                    // the item ends up in.
                    moduleChange.WasLoaded = ((IFrameworkManagement)_framework).IsModuleLoaded(module);

                    _moduleChanges.Add(moduleChange.ModuleId, moduleChange);

                    if (moduleChange.WasLoaded)
                    {
                        lstLoadedModules.Items.Add(moduleChange);
                    }
                    else
                    {
                        lstAvailableModules.Items.Add(moduleChange);
                    }
                }
            }
        }

        /// <summary>
        /// Checks every item in the loaded list without stopping at the first failure, so each
        /// rejected module can show its own message; the result is false if any one failed. The
        /// shared autoUpdateRequested flag keeps the OK/Cancel notice to at most one per pass.
        /// </summary>
        private bool ValidateLoadedModules()
        {
            bool autoUpdateRequested = false;
            bool convertOk = true;

            foreach (ModuleChange moduleChange in lstLoadedModules.Items)
            {
                if (!ValidateLoadedModule(moduleChange, ref autoUpdateRequested))
                {
                    convertOk = false;
                }
            }

            return convertOk;
        }

        /// <summary>
        /// Decides whether one item in the loaded list may be loaded. Items that were already
        /// loaded, or are already marked Load, pass unchanged, and without metadata the item is
        /// simply marked Load. Otherwise the module's own version, its requirements and its uses
        /// are checked, and it is marked Load only if the user agrees and no required module stays
        /// unloaded.
        /// </summary>
        private bool ValidateLoadedModule(ModuleChange moduleChange, ref bool autoUpdateRequested)
        {
            if (!moduleChange.WasLoaded && moduleChange.Type != ModuleChangeType.Load)
            {
                if (_modulesMetaData.ContainsKey(moduleChange.ModuleId))
                {
                    ModuleMetaData metaData = (ModuleMetaData)_modulesMetaData[moduleChange.ModuleId];
                    bool convert = true;

                    bool autoUpdateRequired = false;

                    // Gets the file name of the assembly that implements the module, through its
                    // CodeBase URI turned into a local path, to find the matching file entry in
                    // the metadata.
                    FileInfo fi = new FileInfo(new Uri(Assembly.GetAssembly(_availableModules[moduleChange.ModuleId].GetType()).GetName().CodeBase).LocalPath);

                    syneRia.Modules.PluginManager.MetaData.File file = metaData.GetFile(fi.Name);

                    if (file != null )
                    {
                        // An update is needed only for files checked by version number whose
                        // metadata version is newer than the installed module; for example,
                        // metadata 1.2 against installed 1.1.5 needs one. The Version constructor
                        // throws if the string cannot be parsed.
                        if (file.VersionCheckType == FileVersionCheckType.VersionNumber 
                            && new Version(file.Version) > ((IModule)_availableModules[moduleChange.ModuleId]).GetModuleVersion())
                        {
                            // Once any notice has been shown in this pass, later modules go ahead
                            // without asking, whatever answer was given then.
                            if (!autoUpdateRequested)
                            {
                                DialogResult result = MessageBox.Show(
                                    this,
                                    "To enable this module autoupdate will need to update it after closing the configuration page.",
                                    "Notice",
                                    MessageBoxButtons.OKCancel,
                                    MessageBoxIcon.Information);

                                // Cancel rejects this module; autoUpdateRequested is still set, so
                                // no further notice follows in this pass.
                                convert = (result == DialogResult.OK);                                    
                                autoUpdateRequested = true;    
                            }
                            else
                            {
                                convert = true;
                            }

                            // Kept apart from convert so the module's own RequiresUpdate reflects
                            // only its own version, not its dependencies.
                            autoUpdateRequired = true;
                        }                          
                    }

                    if (convert)
                    {
                        ArrayList addedModulesList = new ArrayList();
                        ArrayList updatedModulesList = new ArrayList();
                        ArrayList loadModulesList = new ArrayList();

                        foreach (Requirement requirement in metaData.GetRequirements())
                        {
                            // An id missing from the table is either a system module or one the
                            // framework does not have at all, because initialiseModulesLists gave
                            // every non-system available module an entry.
                            ModuleChange dependency = (ModuleChange)_moduleChanges[requirement.Id];
                            if (dependency == null)
                            {
                                // A required module the framework lacks becomes an Add entry
                                // flagged for update; it stays in the table even if this module is
                                // then rejected, until the next ValidateData drops it.
                                if (!IsSystemModule(requirement.Id))
                                {
                                    dependency = new ModuleChange();
                                    dependency.ModuleId = requirement.Id;

                                    if (_modulesMetaData.ContainsKey(requirement.Id))
                                    {
                                        dependency.ModuleName = ((ModuleMetaData)_modulesMetaData[requirement.Id]).Name;
                                    }
                                    else
                                    {
                                        dependency.ModuleName = requirement.Id;
                                    }

                                    dependency.Type = ModuleChangeType.Add;
                                    dependency.RequiresUpdate = true;
                                    dependency.WasLoaded = false;

                                    _moduleChanges.Add(dependency.ModuleId, dependency);
                                    addedModulesList.Add(requirement.Id);
                                }
                            }
                            else
                            {
                                // A required module that is installed but was neither loaded
                                // before nor accepted earlier in this pass blocks this module;
                                // Load marks exist only for items handled before this one in the
                                // sorted loaded list.
                                if (!dependency.WasLoaded && dependency.Type != ModuleChangeType.Load)
                                {
                                    loadModulesList.Add(dependency);
                                }

                                // Add entries created in this pass already have RequiresUpdate
                                // set, so the && stops before the _availableModules lookup, which
                                // would find nothing for them. For example, installed 1.0 against
                                // MinimumVersion 1.1 queues an update.
                                if (!dependency.RequiresUpdate && ((IModule)_availableModules[requirement.Id]).GetModuleVersion() < requirement.MinimumVersion)
                                {
                                    updatedModulesList.Add(dependency);
                                }
                            }
                        }

                        // Used modules are optional: they are added or flagged for update like
                        // requirements, but one that is not loaded does not block this module.
                        foreach (Uses uses in metaData.GetUses())
                        {
                            ModuleChange dependency = (ModuleChange)_moduleChanges[uses.Id];
                            if (dependency == null)
                            {
                                if (!IsSystemModule(uses.Id))
                                {
                                    dependency = new ModuleChange();
                                    dependency.ModuleId = uses.Id;

                                    if (_modulesMetaData.ContainsKey(uses.Id))
                                    {
                                        dependency.ModuleName = ((ModuleMetaData)_modulesMetaData[uses.Id]).Name;
                                    }
                                    else
                                    {
                                        dependency.ModuleName = uses.Id;
                                    }

                                    dependency.Type = ModuleChangeType.Add;
                                    dependency.RequiresUpdate = true;
                                    dependency.WasLoaded = false;

                                    _moduleChanges.Add(dependency.ModuleId, dependency);
                                    addedModulesList.Add(uses.Id);
                                }
                            }
                            else
                            {
                                if (!dependency.RequiresUpdate
                                    && ((IModule)_availableModules[uses.Id]).GetModuleVersion() < uses.MinimumVersion)
                                {
                                    updatedModulesList.Add(dependency);
                                }
                            }
                        }

                        // Missing dependencies need the user's consent, unless a notice was
                        // already answered in this pass.
                        if (!autoUpdateRequested && addedModulesList.Count > 0)
                        {
                            DialogResult result = MessageBox.Show(
                                                        this,
                                                        "To enable this module autoupdate will need to update some dependencies after closing the configuration page.",
                                                        "Notice",
                                                        MessageBoxButtons.OKCancel,
                                                        MessageBoxIcon.Information);

                            convert = (result == DialogResult.OK);                                    
                            autoUpdateRequested = true;    
                        }

                        if (convert)
                        {
                            // Upgrades of installed dependencies are asked about the same way,
                            // again only when no earlier notice was shown.
                            if (!autoUpdateRequested && updatedModulesList.Count > 0)
                            {
                                DialogResult result = MessageBox.Show(
                                                    this,
                                                    "To enable this module autoupdate will need to update some dependencies after closing the configuration page.",
                                                    "Notice",
                                                    MessageBoxButtons.OKCancel,
                                                    MessageBoxIcon.Information);

                                convert = (result == DialogResult.OK);                                    
                                autoUpdateRequested = true;    
                            }

                            if (convert)
                            {
                                // The update flags are set before the load check below, so they
                                // stay for this pass even when the module is then rejected for an
                                // unloaded requirement.
                                foreach (ModuleChange updatedModule in updatedModulesList)
                                {
                                    updatedModule.RequiresUpdate = true;
                                }

                                // Only the first module that must also be loaded is reported,
                                // because the loop returns on its first iteration.
                                foreach (ModuleChange loadedModule in loadModulesList)
                                {
                                    MessageBox.Show(this, "Because of dependencies the module \""
                                        + loadedModule.ModuleName + "\" has to be loaded too.",
                                        "Notice", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    return false;
                                }
                                
                                if (loadModulesList.Count == 0)
                                {
                                    if(convert)
                                    {
                                        moduleChange.Type = ModuleChangeType.Load;
                                        // The module's own update need comes from the version
                                        // check above, not from the dependency updates.
                                        moduleChange.RequiresUpdate = autoUpdateRequired;

                                        return true;
                                    }
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }
                else
                {
                    // Without metadata there is nothing to check, so the module is accepted as is.
                    moduleChange.Type = ModuleChangeType.Load;

                    return true;
                }
            }

            // Modules that were loaded before, or already marked Load in this pass, need no
            // checks.
            return true;
        }

        /// <summary>
        /// True only for ids in _availableModules whose class is System; unknown ids count as
        /// non-system, which is why they get Add entries.
        /// </summary>
        private bool IsSystemModule(string moduleId)
        {
            if (_availableModules.ContainsKey(moduleId))
            {
                IModule module = (IModule)_availableModules[moduleId];
                return module.GetModuleClass() == ModuleClass.System;
            }
            return false;
        }

        /// <summary>
        /// Refuses to unload a module that a module still in the loaded list requires. For example,
        /// if A requires B and the user moves B to the available list while A stays loaded, a
        /// notice is shown and false is returned. Only requirements are checked, so used modules
        /// may be unloaded freely.
        /// </summary>
        private bool ValidateUnloadedModules()
        {
            // Modules that were loaded before but now sit in the available list, that is, those
            // being unloaded.
            Hashtable unloadedModules = new Hashtable();

            foreach (ModuleChange moduleChange in lstAvailableModules.Items)
            {
                if (moduleChange.WasLoaded)
                {
                    unloadedModules.Add(moduleChange.ModuleId, moduleChange);
                }
            }

            // Here true means a conflict was found; every conflict shows its own notice before the
            // method returns.
            bool convertOk = false;

            foreach (ModuleChange moduleChange in lstLoadedModules.Items)
            {
                // Modules without metadata declare no requirements and so cannot block an unload.
                if (_modulesMetaData.ContainsKey(moduleChange.ModuleId))
                {
                    ModuleMetaData myMetaData = ((ModuleMetaData)_modulesMetaData[moduleChange.ModuleId]);

                    foreach (Requirement requirement in myMetaData.GetRequirements())
                    {
                        if (unloadedModules.ContainsKey(requirement.Id))
                        {
                            System.Windows.Forms.MessageBox.Show(
                                this,
                                "The module \""
                                    + ((ModuleChange)unloadedModules[requirement.Id]).ModuleName
                                    + "\" is required by module \""
                                    + myMetaData.Name
                                    + "\". You will need to disable that module too if you want module \""
                                    + ((ModuleChange)unloadedModules[requirement.Id]).ModuleName
                                    + "\" disabled.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Information);

                            convertOk = true;
                        }
                    }
                }
            }

            if (convertOk)
            {
                return false;
            }
            else
            {
                convertOk = true;

                // Marks are set only when no conflict exists, so a refused unload leaves every
                // entry unmarked.
                foreach (ModuleChange moduleChange in lstAvailableModules.Items)
                {
                    if (moduleChange.WasLoaded)
                    {
                        moduleChange.Type = ModuleChangeType.Unload;
                    }
                }

                return convertOk;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Disposes the designer component container on explicit disposal, then lets the base class
        /// release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstLoadedModules = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lstAvailableModules = new System.Windows.Forms.ListBox();
            this.btnLoadModule = new System.Windows.Forms.Button();
            this.pnlLoadedModules = new System.Windows.Forms.Panel();
            this.btnUnloadModule = new System.Windows.Forms.Button();
            this.pnlAvailableModules = new System.Windows.Forms.Panel();
            this.pnlModulesLists = new System.Windows.Forms.Panel();
            this.txtModuleSummary = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkAutoUpdateAfterConfig = new System.Windows.Forms.CheckBox();
            this.chkAutoUpdateOnStartup = new System.Windows.Forms.CheckBox();
            this.pnlLoadedModules.SuspendLayout();
            this.pnlAvailableModules.SuspendLayout();
            this.pnlModulesLists.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstLoadedModules
            // 
            this.lstLoadedModules.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.lstLoadedModules.Location = new System.Drawing.Point(0, 16);
            this.lstLoadedModules.Name = "lstLoadedModules";
            this.lstLoadedModules.Size = new System.Drawing.Size(208, 82);
            this.lstLoadedModules.Sorted = true;
            this.lstLoadedModules.TabIndex = 0;
            this.lstLoadedModules.SelectedIndexChanged += new System.EventHandler(this.lstLoadedModules_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(208, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "Loaded modules:";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(200, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "Available modules:";
            // 
            // lstAvailableModules
            // 
            this.lstAvailableModules.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.lstAvailableModules.Location = new System.Drawing.Point(0, 16);
            this.lstAvailableModules.Name = "lstAvailableModules";
            this.lstAvailableModules.Size = new System.Drawing.Size(200, 82);
            this.lstAvailableModules.Sorted = true;
            this.lstAvailableModules.TabIndex = 3;
            this.lstAvailableModules.SelectedIndexChanged += new System.EventHandler(this.lstAvailableModules_SelectedIndexChanged);
            // 
            // btnLoadModule
            // 
            this.btnLoadModule.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLoadModule.Enabled = false;
            this.btnLoadModule.Location = new System.Drawing.Point(0, 104);
            this.btnLoadModule.Name = "btnLoadModule";
            this.btnLoadModule.Size = new System.Drawing.Size(200, 24);
            this.btnLoadModule.TabIndex = 5;
            this.btnLoadModule.Text = "<< Load";
            this.btnLoadModule.Click += new System.EventHandler(this.btnLoadModule_Click);
            // 
            // pnlLoadedModules
            // 
            this.pnlLoadedModules.Controls.Add(this.label1);
            this.pnlLoadedModules.Controls.Add(this.lstLoadedModules);
            this.pnlLoadedModules.Controls.Add(this.btnUnloadModule);
            this.pnlLoadedModules.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLoadedModules.Location = new System.Drawing.Point(0, 0);
            this.pnlLoadedModules.Name = "pnlLoadedModules";
            this.pnlLoadedModules.Size = new System.Drawing.Size(208, 128);
            this.pnlLoadedModules.TabIndex = 6;
            // 
            // btnUnloadModule
            // 
            this.btnUnloadModule.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUnloadModule.Enabled = false;
            this.btnUnloadModule.Location = new System.Drawing.Point(0, 104);
            this.btnUnloadModule.Name = "btnUnloadModule";
            this.btnUnloadModule.Size = new System.Drawing.Size(208, 24);
            this.btnUnloadModule.TabIndex = 4;
            this.btnUnloadModule.Text = "Unload >>";
            this.btnUnloadModule.Click += new System.EventHandler(this.btnUnloadModule_Click);
            // 
            // pnlAvailableModules
            // 
            this.pnlAvailableModules.Controls.Add(this.label2);
            this.pnlAvailableModules.Controls.Add(this.btnLoadModule);
            this.pnlAvailableModules.Controls.Add(this.lstAvailableModules);
            this.pnlAvailableModules.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlAvailableModules.Location = new System.Drawing.Point(232, 0);
            this.pnlAvailableModules.Name = "pnlAvailableModules";
            this.pnlAvailableModules.Size = new System.Drawing.Size(200, 128);
            this.pnlAvailableModules.TabIndex = 7;
            // 
            // pnlModulesLists
            // 
            this.pnlModulesLists.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlModulesLists.Controls.Add(this.pnlLoadedModules);
            this.pnlModulesLists.Controls.Add(this.pnlAvailableModules);
            this.pnlModulesLists.Location = new System.Drawing.Point(8, 16);
            this.pnlModulesLists.Name = "pnlModulesLists";
            this.pnlModulesLists.Size = new System.Drawing.Size(432, 128);
            this.pnlModulesLists.TabIndex = 8;
            this.pnlModulesLists.Resize += new System.EventHandler(this.pnlModulesLists_Resize);
            // 
            // txtModuleSummary
            // 
            this.txtModuleSummary.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.txtModuleSummary.Location = new System.Drawing.Point(8, 152);
            this.txtModuleSummary.Multiline = true;
            this.txtModuleSummary.Name = "txtModuleSummary";
            this.txtModuleSummary.ReadOnly = true;
            this.txtModuleSummary.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtModuleSummary.Size = new System.Drawing.Size(432, 168);
            this.txtModuleSummary.TabIndex = 9;
            this.txtModuleSummary.Text = "";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.pnlModulesLists);
            this.groupBox1.Controls.Add(this.txtModuleSummary);
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(448, 328);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Modules";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.chkAutoUpdateAfterConfig);
            this.groupBox2.Controls.Add(this.chkAutoUpdateOnStartup);
            this.groupBox2.Location = new System.Drawing.Point(0, 336);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(448, 72);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Autoupdate";
            // 
            // chkAutoUpdateAfterConfig
            // 
            this.chkAutoUpdateAfterConfig.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chkAutoUpdateAfterConfig.Location = new System.Drawing.Point(8, 40);
            this.chkAutoUpdateAfterConfig.Name = "chkAutoUpdateAfterConfig";
            this.chkAutoUpdateAfterConfig.Size = new System.Drawing.Size(432, 16);
            this.chkAutoUpdateAfterConfig.TabIndex = 1;
            this.chkAutoUpdateAfterConfig.Text = "Do an autoupdate check when closing the configuration panel";
            this.chkAutoUpdateAfterConfig.CheckedChanged += new System.EventHandler(this.chkAutoUpdateAfterConfig_CheckedChanged);
            // 
            // chkAutoUpdateOnStartup
            // 
            this.chkAutoUpdateOnStartup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chkAutoUpdateOnStartup.Location = new System.Drawing.Point(8, 24);
            this.chkAutoUpdateOnStartup.Name = "chkAutoUpdateOnStartup";
            this.chkAutoUpdateOnStartup.Size = new System.Drawing.Size(432, 16);
            this.chkAutoUpdateOnStartup.TabIndex = 0;
            this.chkAutoUpdateOnStartup.Text = "Do an autoupdate check on startup";
            this.chkAutoUpdateOnStartup.CheckedChanged += new System.EventHandler(this.chkAutoUpdateOnStartup_CheckedChanged);
            // 
            // UserCtrlConfiguration
            // 
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "UserCtrlConfiguration";
            this.Size = new System.Drawing.Size(448, 408);
            this.pnlLoadedModules.ResumeLayout(false);
            this.pnlAvailableModules.ResumeLayout(false);
            this.pnlModulesLists.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Moves the same ModuleChange object to the other list; it gets no mark until
        /// ValidateData, which judges it by WasLoaded and the list it is in.
        /// </summary>
        private void btnUnloadModule_Click(object sender, EventArgs e)
        {
            if (lstLoadedModules.SelectedItem != null)
            {
                ModuleChange moduleChange = (ModuleChange)lstLoadedModules.SelectedItem;
                lstLoadedModules.Items.Remove(moduleChange);
                lstAvailableModules.Items.Add(moduleChange);
                TryConfigurationChanged();
            }
        }

        /// <summary>
        /// Moving an item back to the list it started in undoes the change, because validation
        /// compares the list with WasLoaded.
        /// </summary>
        private void btnLoadModule_Click(object sender, EventArgs e)
        {
            if (lstAvailableModules.SelectedItem != null)
            {
                ModuleChange moduleChange = (ModuleChange)lstAvailableModules.SelectedItem;
                lstAvailableModules.Items.Remove(moduleChange);
                lstLoadedModules.Items.Add(moduleChange);
                TryConfigurationChanged();
            }
        }

        /// <summary>
        /// SelectedItem is null when the selection is cleared; getModuleSummary then returns an
        /// empty string, which blanks the summary box.
        /// </summary>
        private void lstLoadedModules_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnUnloadModule.Enabled = (lstLoadedModules.SelectedItem != null);
            txtModuleSummary.Text = getModuleSummary((ModuleChange)lstLoadedModules.SelectedItem);
        }

        private void lstAvailableModules_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnLoadModule.Enabled = (lstAvailableModules.SelectedItem != null);
            txtModuleSummary.Text = getModuleSummary((ModuleChange)lstAvailableModules.SelectedItem);
        }

        /// <summary>
        /// Splits the container between the two docked panels and leaves a 16 pixel gap: a width of
        /// 432 gives each 208, and an odd width loses one pixel to integer division.
        /// </summary>
        private void pnlModulesLists_Resize(object sender, System.EventArgs e)
        {
            int width = (pnlModulesLists.Width - 16) / 2;
            pnlLoadedModules.Width = width;
            pnlAvailableModules.Width = width;
        }

        /// <summary>
        /// Builds the text as: the module name, a blank line, the English description when there is
        /// one, then the per-file version histories separated by blank lines with none after the
        /// last.
        /// </summary>
        private string getModuleSummary(ModuleChange moduleChange)
        {
            if (moduleChange == null)
            {
                return "";
            }

            string summary = moduleChange.ModuleName + Environment.NewLine + Environment.NewLine;

            if (_modulesMetaData.ContainsKey(moduleChange.ModuleId))
            {
                ModuleMetaData moduleMetaData = (ModuleMetaData)_modulesMetaData[moduleChange.ModuleId];

                string description = moduleMetaData.GetDescription("english");

                if (description != null && description.Length > 0)
                {
                    summary = summary + "Description:" + Environment.NewLine + description + Environment.NewLine + Environment.NewLine;
                }

                // A metadata entry without an image gives null here, and the loop condition then
                // skips the file listing.
                string[] directorySummary = getDirectorySummary(moduleMetaData.Image == null ? null : moduleMetaData.Image.RootDirectory, moduleChange.ModuleId);

                for (int i = 0; directorySummary != null && i < directorySummary.Length; i++)
                {
                    summary = summary + directorySummary[i] + (i == (directorySummary.Length - 1) ? "" : Environment.NewLine + Environment.NewLine);
                }
            }
            return summary;
        }

        /// <summary>
        /// Walks the metadata directory tree depth first, placing entries from subdirectories
        /// before this directory's own files; returns null for a null directory and an empty array
        /// when no file has version items.
        /// </summary>
        private string[] getDirectorySummary(RootDirectory directory, string moduleId)
        {
            if (directory != null)
            {
                ArrayList summary = new ArrayList();

                foreach (syneRia.Modules.PluginManager.MetaData.Directory dir in directory.GetDirectories())
                {
                    string[] dirSummary = getDirectorySummary(dir, moduleId);

                    if (dirSummary != null && dirSummary.Length > 0)
                    {
                        summary.AddRange(dirSummary);
                    }
                }

                string fileSummary;

                foreach (syneRia.Modules.PluginManager.MetaData.File metaDataFile in directory.GetFiles())
                {
                    fileSummary = getFileSummary(metaDataFile, moduleId);

                    if (fileSummary != null && fileSummary.Length > 0)
                    {
                        summary.Add(fileSummary);
                    }
                }

                return (string[])summary.ToArray(typeof(string));
            }

            return null;
        }

        /// <summary>
        /// Describes one metadata file: its name, the installed version when the file is the
        /// module's own assembly, then each version with its English comment and change bullets,
        /// newest first. Returns null when the file lists no versions, which leaves it out of the
        /// summary.
        /// </summary>
        private string getFileSummary(syneRia.Modules.PluginManager.MetaData.File file, string moduleId)
        {
            if (file != null)
            {
                IModule myModule = (IModule)_availableModules[moduleId];
                Version installedVersion = null;
                FileInfo fi = null;
                if (myModule != null)
                {
                    fi = new FileInfo(new Uri(Assembly.GetAssembly(myModule.GetType()).GetName().CodeBase).LocalPath);

                    // The compare ignores case, so the installed version appears only for the file
                    // whose name matches the module's assembly.
                    if (fi.Name.ToLower() == file.Name.ToLower())
                    {
                        installedVersion = myModule.GetModuleVersion();
                    }
                }

                ArrayList versionItems = new ArrayList(file.GetVersionItems());

                if (versionItems.Count > 0)
                {
                    string summary;

                    if (installedVersion == null)
                    {
                        summary = file.Name + Environment.NewLine;
                    }
                    else
                    {
                        summary = file.Name + " (installed version: " + installedVersion.ToString() + ")" + Environment.NewLine;
                    }

                    // Sorted ascending by the items' own comparison, then read from the end, so
                    // the newest version comes first.
                    versionItems.Sort();

                    for (int i = versionItems.Count - 1; i >= 0; i--)
                    {
                        VersionItem versionItem = (VersionItem)versionItems[i];
                        summary = summary + Environment.NewLine + versionItem.Version.ToString() + Environment.NewLine;

                        string comment = versionItem.GetComment("english");
                        if (comment != null && comment.Length > 0)
                        {
                            summary = summary + comment + Environment.NewLine;
                        }

                        string[] changes = versionItem.GetChanges("english");

                        for (int j = 0; j < changes.Length; j++)
                        {
                            string change = changes[j];
                            summary = summary + "* " + change + Environment.NewLine;
                        }
                    }
                    return summary;
                }

                return null;
            }
            return null;
        }

        private void chkAutoUpdateOnStartup_CheckedChanged(object sender, EventArgs e)
        {
            TryConfigurationChanged();
        }

        private void chkAutoUpdateAfterConfig_CheckedChanged(object sender, EventArgs e)
        {
            TryConfigurationChanged();
        }

        /// <summary>
        /// Raises DataChanged with this control as sender when any handler is attached.
        /// </summary>
        private void onDataChanged(EventArgs e)
        {
            if (_dataChanged != null)
            {
                _dataChanged(this, e);
            }
        }

        /// <summary>
        /// Reports a user edit to the base class, unless LoadSettings is filling the controls.
        /// </summary>
        private void TryConfigurationChanged()
        {
            if (!_localControlChange)
            {
                base.OnConfigurationChanged();
            }
        }
        #endregion
    }
}
