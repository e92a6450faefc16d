/*
 * Shows a configuration panel with one group of hotkey editors for each module in the shared
 * binding table. Initialise stores the module and the table. LoadSettings rebuilds the groups and
 * turns on scrolling. SaveSettings has every group write its selections back into its
 * HotKeyBinding objects and then raises SettingsSaved, and EndSettings turns scrolling off. Edits
 * in any group are passed on through OnConfigurationChanged.
 */
using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace syneRia.Modules.HotKey.GUI
{
	/// <summary>
	/// Summary description for CtrlConfiguration.
	/// </summary>
	public class CtrlConfiguration : PanelBase
	{
		private System.Windows.Forms.Panel pnlContents;

		private IModule _module;
		private Hashtable _moduleHotKeyBindings;
		/// <summary>
		/// Holds the groups built by the latest LoadSettings, in the order SaveSettings walks them.
		/// It is recreated on each load, so saves reach only the current groups.
		/// </summary>
		private ArrayList _ctrlsModuleHotKeyBindings;

		public event EventHandler SettingsSaved;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CtrlConfiguration()
		{
			InitializeComponent();
		}

		public void Initialise(IModule module, Hashtable moduleHotKeyBindings)
		{
			_module = module;
			_moduleHotKeyBindings = moduleHotKeyBindings;
		}

		private void buildGui()
		{
			// The groups of an earlier LoadSettings are disposed, which frees their window handles.
			for (int i = pnlContents.Controls.Count - 1; i >= 0; i--)
			{
				// The loop walks backwards because disposing a child also removes it from
				// pnlContents.Controls, which would shift the indices of a forward loop.
				pnlContents.Controls[i].Dispose();
			}
			pnlContents.Controls.Clear();

			int controlTop = 0;
			foreach (ModuleHotKeyBinding moduleHotKeyBinding in _moduleHotKeyBindings.Values)
			{
				syneRia.Modules.HotKey.GUI.Controls.CtrlModuleHotKeyBindings ctrlModuleHotKeyBindings = new syneRia.Modules.HotKey.GUI.Controls.CtrlModuleHotKeyBindings();
				_ctrlsModuleHotKeyBindings.Add(ctrlModuleHotKeyBindings);
				ctrlModuleHotKeyBindings.HotKeyChanged += new EventHandler(ctrl_HotKeyChanged);
				// The array holds the same HotKeyBinding objects as the module's list, so a later
				// Save writes straight into them.
				ctrlModuleHotKeyBindings.Initialise(moduleHotKeyBinding.Module,
					(HotKeyBinding[]) moduleHotKeyBinding.HotKeyBindings.ToArray(typeof(HotKeyBinding)));
				ctrlModuleHotKeyBindings.Top = controlTop;
				ctrlModuleHotKeyBindings.Left = 0;
				ctrlModuleHotKeyBindings.Width = pnlContents.Width;
				ctrlModuleHotKeyBindings.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				pnlContents.Controls.Add(ctrlModuleHotKeyBindings);

				// Groups stack top to bottom with an 8-pixel gap, and each group has already
				// shrunk to fit its rows. For example, heights of 100 and 60 place the groups at 0
				// and 108.
				controlTop += ctrlModuleHotKeyBindings.Height + 8;
			}
		}

		public override string GetPanelName()
		{
			return _module.GetModuleName();
		}

		public override void LoadSettings()
		{
			// This must come before buildGui, which appends to the list.
			_ctrlsModuleHotKeyBindings = new ArrayList();
			buildGui();
			pnlContents.AutoScroll = true;
		}

		/// <summary>
		/// Requires LoadSettings to have run first, since the list of groups is created there.
		/// </summary>
		public override void SaveSettings()
		{
			foreach(syneRia.Modules.HotKey.GUI.Controls.CtrlModuleHotKeyBindings ctrl in _ctrlsModuleHotKeyBindings)
			{
				ctrl.Save();
			}

			OnSettingsSaved();
		}

		public override void EndSettings()
		{
			pnlContents.AutoScroll = false;
		}

		private void OnSettingsSaved()
		{
			if (SettingsSaved != null)
				SettingsSaved(this, new EventArgs());
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlContents = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// pnlContents
			// 
			this.pnlContents.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContents.Location = new System.Drawing.Point(0, 0);
			this.pnlContents.Name = "pnlContents";
			this.pnlContents.Size = new System.Drawing.Size(352, 352);
			this.pnlContents.TabIndex = 0;
			// 
			// CtrlConfiguration
			// 
			this.Controls.Add(this.pnlContents);
			this.Name = "CtrlConfiguration";
			this.Size = new System.Drawing.Size(352, 352);
			this.ResumeLayout(false);

		}
		#endregion

		private void ctrl_HotKeyChanged(object sender, EventArgs e)
		{
			OnConfigurationChanged();
		}
	}
}
