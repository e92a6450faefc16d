/*
 * Provides a settings panel for editing a buddy list, the periodic online-buddies check and the
 * buddy notice options of an LfsUtil and its LfsUtilModule. LoadSettings clones every buddy into
 * _lfsBuddiesCopy and fills the controls from it. The Add, Modify and Remove buttons change only
 * that copy. SaveSettings merges the copy back into LfsUtil and applies the check and notice
 * settings. Initialise must run before LoadSettings or SaveSettings, because both dereference
 * _lfsUtil and _lfsUtilModule. Control events report edits through TryConfigurationChanged, which
 * stays silent while loading.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace syneRia.Modules.LfsUtil.Gui
{
	public class CtrlConfiguration : syneRia.Modules.Configuration.PanelBase
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnAddBuddy;
		private System.Windows.Forms.Button btnRemoveBuddy;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.ListBox lstBuddies;
		private System.Windows.Forms.Button btnModifyBuddy;
		/// <summary>
		/// Working list of cloned LfsBuddyInfo objects that the buttons edit; the live list in
		/// _lfsUtil changes only when SaveSettings runs.
		/// </summary>
		private System.Collections.ArrayList _lfsBuddiesCopy;

		private System.Windows.Forms.TrackBar tbPeriodicOnlineBuddiesCheckInterval;
		private System.Windows.Forms.CheckBox chkPeriodicOnlineBuddiesCheck;
		private System.Windows.Forms.TextBox txtPeriodicOnlineBuddiesCheckInterval;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox chkNoticeWhenBuddyOffline;
		private System.Windows.Forms.CheckBox chkNoticeWhenBuddyOnline;
		private LfsUtil _lfsUtil = null;
		private LfsUtilModule _lfsUtilModule = null;

		/// <summary>
		/// True only while LoadSettings writes values into controls, so the CheckedChanged and
		/// ValueChanged events this fires do not count as user edits.
		/// </summary>
		private bool _localControlChange = false;
		
		public CtrlConfiguration()
		{
			InitializeComponent();
			this._lfsBuddiesCopy = new System.Collections.ArrayList();
		}

		public void Initialise(LfsUtil lfsUtil, LfsUtilModule lfsUtilModule)
		{
			this._lfsUtil = lfsUtil;
			this._lfsUtilModule = lfsUtilModule;
		}
		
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

		/// <summary>
		/// No selection is assumed after a reload; lstBuddies_SelectedIndexChanged turns these
		/// buttons back on once an item is selected.
		/// </summary>
		private void resetGuiElements()
		{
			this.btnModifyBuddy.Enabled = false;
			this.btnRemoveBuddy.Enabled = false;
		}

		/// <summary>
		/// Rebuilds the list from the copy and restores the old selection if the list still
		/// contains that object; because lstBuddies is sorted, its position may change after a
		/// rename.
		/// </summary>
		private void refreshBuddiesData()
		{
			// save selected
			LfsBuddyInfo selectedBuddy = (LfsBuddyInfo)this.lstBuddies.SelectedItem;

			// repopulate
			this.lstBuddies.Items.Clear();
			foreach(LfsBuddyInfo buddyInfo in this._lfsBuddiesCopy)
			{
				this.lstBuddies.Items.Add(buddyInfo);
			}

			// restore selection
			if( ( selectedBuddy != null ) && ( this.lstBuddies.Items.Contains(selectedBuddy) ) )
			{
				this.lstBuddies.SelectedItem = selectedBuddy;
			}
		}

		private void refreshPeriodicCheckData()
		{
			this.chkPeriodicOnlineBuddiesCheck.Checked = this._lfsUtil.PeriodicCheckRunning;
			// TrackBar throws if the value falls outside its 60–600 range; setting it also fires
			// ValueChanged, which updates the read-only seconds text box.
			this.tbPeriodicOnlineBuddiesCheckInterval.Value = this._lfsUtil.UpdateInterval;
		}

		private void refreshBuddyNoticesData()
		{
			this.chkNoticeWhenBuddyOnline.Checked = this._lfsUtilModule.ShowNoticeWhenBuddyOnline;
			this.chkNoticeWhenBuddyOffline.Checked = this._lfsUtilModule.ShowNoticeWhenBuddyOffline;
		}

		#region UtilModuleGUI_Methods

		public override string GetPanelName()
		{
			return "LFS";
		}
		
		/// <summary>
		/// Buddies are cloned, so dialog edits do not touch the live objects until SaveSettings.
		/// The flag is set before the refresh calls so their control changes raise no
		/// OnConfigurationChanged.
		/// </summary>
		public override void LoadSettings() 
		{
			this._lfsBuddiesCopy.Clear();
			foreach(LfsBuddyInfo buddyInfo in this._lfsUtil.GetBuddyInfos())
			{
				this._lfsBuddiesCopy.Add(buddyInfo.Clone());
			}

			this._localControlChange = true;
			this.resetGuiElements();
			this.refreshBuddiesData();
			this.refreshPeriodicCheckData();
			this.refreshBuddyNoticesData();
			this._localControlChange = false;
		}
		
		public override void SaveSettings()
		{
			// When the module is not running, nothing is applied and the edits remain only in the
			// copy.
			if( this._lfsUtilModule.ModuleRunning )
			{
				ArrayList buddiesToRemove = new ArrayList();

				// check existing Buddies, for changed names or removal
				foreach(LfsBuddyInfo existingBuddyInfo in this._lfsUtil.GetBuddyInfos())
				{
					// The copies are clones, not the same objects, so this match relies on
					// LfsBuddyInfo's Equals pairing a clone with its original.
					if( this._lfsBuddiesCopy.Contains(existingBuddyInfo) )
					{
						LfsBuddyInfo editedBuddyInfo = (LfsBuddyInfo)this._lfsBuddiesCopy[
							this._lfsBuddiesCopy.IndexOf(existingBuddyInfo)];

						existingBuddyInfo.RegisteredName = editedBuddyInfo.RegisteredName;
						existingBuddyInfo.DisplayName = editedBuddyInfo.DisplayName;
					}
					else
					{
						buddiesToRemove.Add(existingBuddyInfo);
					}

					// Each matched or removed buddy is dropped from the copy, so afterwards the
					// copy holds only buddies added in this session. For example, with live A and
					// B and copy A' and C, A takes A''s names, B is removed and C is added.
					this._lfsBuddiesCopy.Remove(existingBuddyInfo);
				}

				// Removals are collected during the loop and applied after it, rather than while
				// enumerating GetBuddyInfos.
				foreach(LfsBuddyInfo buddyInfo in buddiesToRemove)
				{
					this._lfsUtil.RemoveBuddy(buddyInfo);
				}

				foreach(LfsBuddyInfo buddyInfo in this._lfsBuddiesCopy)
				{
					this._lfsUtil.AddBuddy(buddyInfo);
				}

				// update periodic online buddies check configuration
				if( this.chkPeriodicOnlineBuddiesCheck.Checked != this._lfsUtil.PeriodicCheckRunning )
				{
					if( this.chkPeriodicOnlineBuddiesCheck.Checked )
					{
						this._lfsUtil.Start();
					}
					else
					{
						this._lfsUtil.Stop();
					}
				}

				// The interval is written even when the check is disabled, so it is kept for a
				// later Start.
				this._lfsUtil.UpdateInterval = this.tbPeriodicOnlineBuddiesCheckInterval.Value;

				this._lfsUtilModule.ShowNoticeWhenBuddyOnline = this.chkNoticeWhenBuddyOnline.Checked;
				this._lfsUtilModule.ShowNoticeWhenBuddyOffline = this.chkNoticeWhenBuddyOffline.Checked;
			}
		}

		public override void EndSettings()
		{
		}
		#endregion UtilModuleGUI_Methods
		#region Component_Designer_generated_code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lstBuddies = new System.Windows.Forms.ListBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtPeriodicOnlineBuddiesCheckInterval = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tbPeriodicOnlineBuddiesCheckInterval = new System.Windows.Forms.TrackBar();
			this.chkPeriodicOnlineBuddiesCheck = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btnModifyBuddy = new System.Windows.Forms.Button();
			this.btnRemoveBuddy = new System.Windows.Forms.Button();
			this.btnAddBuddy = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.chkNoticeWhenBuddyOffline = new System.Windows.Forms.CheckBox();
			this.chkNoticeWhenBuddyOnline = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbPeriodicOnlineBuddiesCheckInterval)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// lstBuddies
			// 
			this.lstBuddies.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstBuddies.Location = new System.Drawing.Point(8, 16);
			this.lstBuddies.Name = "lstBuddies";
			this.lstBuddies.Size = new System.Drawing.Size(256, 186);
			this.lstBuddies.Sorted = true;
			this.lstBuddies.TabIndex = 0;
			this.lstBuddies.SelectedIndexChanged += new System.EventHandler(this.lstBuddies_SelectedIndexChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.label2,
																					this.txtPeriodicOnlineBuddiesCheckInterval,
																					this.label1,
																					this.tbPeriodicOnlineBuddiesCheckInterval,
																					this.chkPeriodicOnlineBuddiesCheck});
			this.groupBox1.Location = new System.Drawing.Point(0, 224);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(376, 100);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Periodic online buddies check";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(120, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 9;
			this.label2.Text = "seconds";
			// 
			// txtPeriodicOnlineBuddiesCheckInterval
			// 
			this.txtPeriodicOnlineBuddiesCheckInterval.Location = new System.Drawing.Point(88, 44);
			this.txtPeriodicOnlineBuddiesCheckInterval.Name = "txtPeriodicOnlineBuddiesCheckInterval";
			this.txtPeriodicOnlineBuddiesCheckInterval.ReadOnly = true;
			this.txtPeriodicOnlineBuddiesCheckInterval.Size = new System.Drawing.Size(32, 20);
			this.txtPeriodicOnlineBuddiesCheckInterval.TabIndex = 8;
			this.txtPeriodicOnlineBuddiesCheckInterval.Text = "120";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(32, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "Interval:";
			// 
			// tbPeriodicOnlineBuddiesCheckInterval
			// 
			this.tbPeriodicOnlineBuddiesCheckInterval.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbPeriodicOnlineBuddiesCheckInterval.AutoSize = false;
			this.tbPeriodicOnlineBuddiesCheckInterval.LargeChange = 30;
			this.tbPeriodicOnlineBuddiesCheckInterval.Location = new System.Drawing.Point(28, 72);
			this.tbPeriodicOnlineBuddiesCheckInterval.Maximum = 600;
			this.tbPeriodicOnlineBuddiesCheckInterval.Minimum = 60;
			this.tbPeriodicOnlineBuddiesCheckInterval.Name = "tbPeriodicOnlineBuddiesCheckInterval";
			this.tbPeriodicOnlineBuddiesCheckInterval.Size = new System.Drawing.Size(324, 16);
			this.tbPeriodicOnlineBuddiesCheckInterval.SmallChange = 10;
			this.tbPeriodicOnlineBuddiesCheckInterval.TabIndex = 6;
			this.tbPeriodicOnlineBuddiesCheckInterval.TickStyle = System.Windows.Forms.TickStyle.None;
			this.tbPeriodicOnlineBuddiesCheckInterval.Value = 120;
			this.tbPeriodicOnlineBuddiesCheckInterval.ValueChanged += new System.EventHandler(this.tbPeriodicOnlineBuddiesCheckInterval_ValueChanged);
			// 
			// chkPeriodicOnlineBuddiesCheck
			// 
			this.chkPeriodicOnlineBuddiesCheck.Location = new System.Drawing.Point(16, 24);
			this.chkPeriodicOnlineBuddiesCheck.Name = "chkPeriodicOnlineBuddiesCheck";
			this.chkPeriodicOnlineBuddiesCheck.Size = new System.Drawing.Size(104, 16);
			this.chkPeriodicOnlineBuddiesCheck.TabIndex = 5;
			this.chkPeriodicOnlineBuddiesCheck.Text = "Enabled";
			this.chkPeriodicOnlineBuddiesCheck.CheckedChanged += new System.EventHandler(this.chkPeriodicOnlineBuddiesCheck_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.btnModifyBuddy,
																					this.btnRemoveBuddy,
																					this.btnAddBuddy,
																					this.lstBuddies});
			this.groupBox2.Location = new System.Drawing.Point(0, 0);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(376, 216);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Buddies";
			// 
			// btnModifyBuddy
			// 
			this.btnModifyBuddy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnModifyBuddy.Location = new System.Drawing.Point(272, 40);
			this.btnModifyBuddy.Name = "btnModifyBuddy";
			this.btnModifyBuddy.Size = new System.Drawing.Size(96, 23);
			this.btnModifyBuddy.TabIndex = 7;
			this.btnModifyBuddy.Text = "Modify";
			this.btnModifyBuddy.Click += new System.EventHandler(this.btnModifyBuddy_Click);
			// 
			// btnRemoveBuddy
			// 
			this.btnRemoveBuddy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRemoveBuddy.Location = new System.Drawing.Point(272, 64);
			this.btnRemoveBuddy.Name = "btnRemoveBuddy";
			this.btnRemoveBuddy.Size = new System.Drawing.Size(96, 23);
			this.btnRemoveBuddy.TabIndex = 6;
			this.btnRemoveBuddy.Text = "Remove";
			this.btnRemoveBuddy.Click += new System.EventHandler(this.btnRemoveBuddy_Click);
			// 
			// btnAddBuddy
			// 
			this.btnAddBuddy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAddBuddy.Location = new System.Drawing.Point(272, 16);
			this.btnAddBuddy.Name = "btnAddBuddy";
			this.btnAddBuddy.Size = new System.Drawing.Size(96, 23);
			this.btnAddBuddy.TabIndex = 5;
			this.btnAddBuddy.Text = "Add";
			this.btnAddBuddy.Click += new System.EventHandler(this.btnAddBuddy_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.chkNoticeWhenBuddyOffline,
																					this.chkNoticeWhenBuddyOnline});
			this.groupBox3.Location = new System.Drawing.Point(0, 328);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(376, 72);
			this.groupBox3.TabIndex = 4;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Buddy notices";
			// 
			// chkNoticeWhenBuddyOffline
			// 
			this.chkNoticeWhenBuddyOffline.Location = new System.Drawing.Point(8, 40);
			this.chkNoticeWhenBuddyOffline.Name = "chkNoticeWhenBuddyOffline";
			this.chkNoticeWhenBuddyOffline.Size = new System.Drawing.Size(248, 16);
			this.chkNoticeWhenBuddyOffline.TabIndex = 1;
			this.chkNoticeWhenBuddyOffline.Text = "Show a notice when a buddy goes offline";
			this.chkNoticeWhenBuddyOffline.CheckedChanged += new System.EventHandler(this.chkNotice_CheckedChanged);
			// 
			// chkNoticeWhenBuddyOnline
			// 
			this.chkNoticeWhenBuddyOnline.Location = new System.Drawing.Point(8, 24);
			this.chkNoticeWhenBuddyOnline.Name = "chkNoticeWhenBuddyOnline";
			this.chkNoticeWhenBuddyOnline.Size = new System.Drawing.Size(256, 16);
			this.chkNoticeWhenBuddyOnline.TabIndex = 0;
			this.chkNoticeWhenBuddyOnline.Text = "Show notice when a buddy comes online";
			this.chkNoticeWhenBuddyOnline.CheckedChanged += new System.EventHandler(this.chkNotice_CheckedChanged);
			// 
			// CtrlConfiguration
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox3,
																		  this.groupBox2,
																		  this.groupBox1});
			this.Name = "CtrlConfiguration";
			this.Size = new System.Drawing.Size(376, 400);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tbPeriodicOnlineBuddiesCheckInterval)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Component_Designer_generated_code

		/// <summary>
		/// Modify and Remove act on the selected item, so they are enabled only while one is
		/// selected.
		/// </summary>
		private void lstBuddies_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			LfsBuddyInfo buddyInfo = ( LfsBuddyInfo )this.lstBuddies.SelectedItem;
			this.btnModifyBuddy.Enabled = !( buddyInfo == null );
			this.btnRemoveBuddy.Enabled = !( buddyInfo == null );
		}

		/// <summary>
		/// The names already used in the copy are passed to the dialog. An empty display name falls
		/// back to the registered name.
		/// </summary>
		private void btnAddBuddy_Click(object sender, System.EventArgs e)
		{
			FrmNewBuddy frmNewBuddy = new FrmNewBuddy(this.getUsedRegisteredNames());

			DialogResult result = frmNewBuddy.ShowDialog();

			if( result == DialogResult.OK )
			{
				LfsBuddyInfo newBuddyInfo = new LfsBuddyInfo(
					frmNewBuddy.RegisteredName,
					frmNewBuddy.DisplayName.Length == 0 ?
					frmNewBuddy.RegisteredName :
					frmNewBuddy.DisplayName);

				this._lfsBuddiesCopy.Add(newBuddyInfo);
				this.refreshBuddiesData();

				this.TryConfigurationChanged();
			}
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
			frmNewBuddy.Dispose();
		}

		private void btnModifyBuddy_Click(object sender, System.EventArgs e)
		{
			LfsBuddyInfo modBuddyInfo = ( LfsBuddyInfo )this.lstBuddies.SelectedItem;
			if( modBuddyInfo != null )
			{
				ArrayList usedRegisteredNames = this.getUsedRegisteredNames();
				// The buddy's own current name is taken out of the used names, so keeping it
				// unchanged is not treated as taken.
				usedRegisteredNames.Remove(modBuddyInfo.RegisteredName);

				FrmNewBuddy frmNewBuddy = new FrmNewBuddy(usedRegisteredNames);
				frmNewBuddy.RegisteredName = modBuddyInfo.RegisteredName;
				frmNewBuddy.DisplayName = modBuddyInfo.DisplayName;

				DialogResult result = frmNewBuddy.ShowDialog();

				if( result == DialogResult.OK )
				{
					if( modBuddyInfo.RegisteredName != frmNewBuddy.RegisteredName
						|| modBuddyInfo.DisplayName != frmNewBuddy.DisplayName )
					{
						modBuddyInfo.RegisteredName = frmNewBuddy.RegisteredName;
						// As in Add, an empty display name falls back to the registered name.
						modBuddyInfo.DisplayName = frmNewBuddy.DisplayName.Length == 0 ?
							frmNewBuddy.RegisteredName :
							frmNewBuddy.DisplayName;
						// The object was edited in place inside the copy; refreshing redraws its
						// text and re-sorts the list.
						this.refreshBuddiesData();

						this.TryConfigurationChanged();
					}
				}
				frmNewBuddy.Dispose();
			}
		}

		private void btnRemoveBuddy_Click(object sender, System.EventArgs e)
		{
			LfsBuddyInfo removeBuddyInfo = ( LfsBuddyInfo )this.lstBuddies.SelectedItem;

			if( removeBuddyInfo != null )
			{
				DialogResult result = MessageBox.Show(this,
					"Are you sure you want to remove this buddy from the list?",
					"Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

				if( result == DialogResult.Yes )
				{
					// Only the working copy shrinks; the live buddy is removed in SaveSettings.
					this._lfsBuddiesCopy.Remove(removeBuddyInfo);
					this.refreshBuddiesData();

					this.TryConfigurationChanged();
				}
			}
		}

		private ArrayList getUsedRegisteredNames()
		{
			ArrayList usedRegisteredNames = new ArrayList();

			foreach(LfsBuddyInfo buddyInfo in this._lfsBuddiesCopy)
			{
				usedRegisteredNames.Add(buddyInfo.RegisteredName);
			}

			return usedRegisteredNames;
		}

		private void chkPeriodicOnlineBuddiesCheck_CheckedChanged(object sender, System.EventArgs e)
		{
			// This runs during LoadSettings too, so the track bar's enabled state always follows
			// the checkbox, even when the change notice is suppressed.
			this.tbPeriodicOnlineBuddiesCheckInterval.Enabled = this.chkPeriodicOnlineBuddiesCheck.Checked;

			this.TryConfigurationChanged();
		}

		private void tbPeriodicOnlineBuddiesCheckInterval_ValueChanged(object sender, System.EventArgs e)
		{
			this.txtPeriodicOnlineBuddiesCheckInterval.Text = this.tbPeriodicOnlineBuddiesCheckInterval.Value.ToString();

			this.TryConfigurationChanged();
		}

		private void chkNotice_CheckedChanged(object sender, System.EventArgs e)
		{
			this.TryConfigurationChanged();
		}

		/// <summary>
		/// Single gate for change notices; it forwards to the base class only for user-driven
		/// edits.
		/// </summary>
		private void TryConfigurationChanged()
		{
			if( ! this._localControlChange )
			{
				this.OnConfigurationChanged();
			}
		}

		
	}
}
