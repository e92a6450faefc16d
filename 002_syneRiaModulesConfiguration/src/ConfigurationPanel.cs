/*
 * Shows each module's settings panel on its own tab in a modal dialog. Initialise is called once
 * per dialog: it hooks each panel's change event, loads the panel's settings and places it in a
 * new tab. Save stays disabled until some panel reports a change; then every panel must validate
 * before any of them saves. Every way of closing calls EndSettings on all panels, and Dispose
 * takes the panels back off their tabs so a later dialog can show them again.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace syneRia.Modules.Configuration
{
	public class ConfigurationPanel : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabCtrl;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnSave;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Maps each hosted panel to the tab page that holds it; passing the same panel twice to
		/// Initialise makes Hashtable.Add throw.
		/// </summary>
		private Hashtable _panels = null;

//////////////////////////////////////////////////////
//// constructors								  ////
//////////////////////////////////////////////////////

		public ConfigurationPanel()
		{
			InitializeComponent();
			_panels = new Hashtable();
		}

//////////////////////////////////////////////////////
//// public methods								  ////
//////////////////////////////////////////////////////
		public void Initialise(PanelBase[] panels)
		{
			foreach (PanelBase panel in panels)
			{
				panel.ConfigurationChanged += new EventHandler(panel_ConfigurationChanged);
				panel.LoadSettings();

				TabPage page = new TabPage(panel.GetPanelName());
				panel.Left = 8;
				panel.Top = 8;
				// Size leaves an 8-pixel margin on each side (8 + 8 = 16), and the four-way anchor
				// keeps that margin when the page is resized.
				panel.Height = page.ClientSize.Height - 16;
				panel.Width = page.ClientSize.Width - 16;
				panel.Anchor = ((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
				page.Controls.Add(panel);

				tabCtrl.TabPages.Add(page);

				_panels.Add(panel, page);
			}
		}

		public void SetActivePanel(PanelBase panel)
		{
			if (panel != null)
			{
				if (_panels.ContainsKey(panel))
				{
					tabCtrl.SelectedTab = (TabPage) _panels[panel];
				}
			}
		}
//////////////////////////////////////////////////////
//// event handler								  ////
//////////////////////////////////////////////////////

		private void panel_ConfigurationChanged(object sender, EventArgs e)
		{
			// The designer starts Save disabled, so it only becomes clickable after a panel raises
			// ConfigurationChanged.
			btnSave.Enabled = true;
		}

		/// <summary>
		/// Saving takes place only when every panel validates. The first panel that fails is shown
		/// and the dialog stays open, because the DialogResult is set to OK only after saving.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			bool valid = true;
			// Panels are checked in the Hashtable's enumeration order, which is unspecified, and
			// the loop stops at the first one that fails.
			for (int index = 0; valid && index < new ArrayList(this._panels.Keys).Count; index++)
			{
				PanelBase panel = (PanelBase) new ArrayList(_panels.Keys)[index];
				if (!panel.ValidateData())
				{
					valid = false;
					this.SetActivePanel(panel);
				}
			}
			if (valid)
			{
				foreach (PanelBase panel in _panels.Keys)
				{
					panel.SaveSettings();
				}
				this.DialogResult = DialogResult.OK;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The modules' panels are shown again by the next dialog, so they are taken off
				// this dialog before it and its tabs are disposed.
				foreach (DictionaryEntry entry in _panels)
				{
					((PanelBase) entry.Key).ConfigurationChanged -= new EventHandler(panel_ConfigurationChanged);
					((TabPage) entry.Value).Controls.Remove((PanelBase) entry.Key);
				}
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.tabCtrl = new System.Windows.Forms.TabControl();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tabCtrl
            // 
            this.tabCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabCtrl.Location = new System.Drawing.Point(8, 8);
            this.tabCtrl.Name = "tabCtrl";
            this.tabCtrl.SelectedIndex = 0;
            this.tabCtrl.Size = new System.Drawing.Size(432, 352);
            this.tabCtrl.TabIndex = 0;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(365, 372);
            this.btnSave.Name = "btnSave";
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(289, 372);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            // 
            // ConfigurationPanel
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScale = false;
            this.ClientSize = new System.Drawing.Size(450, 403);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.tabCtrl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ConfigurationPanel";
            this.Text = "Configuration panel";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ConfigurationPanel_Closing);
            this.ResumeLayout(false);

        }
		#endregion

		private void ConfigurationPanel_Closing(object sender, CancelEventArgs e)
		{
			foreach (PanelBase panel in _panels.Keys)
			{
				// This runs on Cancel, the title-bar close and after a successful Save alike, so
				// EndSettings does not mean the settings were saved.
				panel.EndSettings();
			}
		}
	}
}
