/*
 * Settings panel for the rFactor module. LoadSettings clones the live buddies into _buddiesCopy
 * and fills the controls from RFactorUtil and RFactorUtilModule. The buddy buttons and dialogs
 * change only that copy list. SaveSettings pushes the copies, the refresh interval, the refresh
 * on/off state and the notice flags back. Initialise has to run before LoadSettings or
 * SaveSettings, since both use the references it stores. Each user edit reaches control_Changed,
 * which reports it unless _localControlChange marks it as LoadSettings' own filling.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace syneRia.Modules.RFactorUtil.Gui
{
	/// <summary>
	/// The module's settings tab: buddies, periodic refresh with its interval, and buddy notices.
	/// Edits go to copies and reach RFactorUtil and the module only in SaveSettings.
	/// </summary>
	public class CtrlConfiguration : syneRia.Modules.Configuration.PanelBase
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox lstBuddies;
		private System.Windows.Forms.Button btnAddBuddy;
		private System.Windows.Forms.Button btnModifyBuddy;
		private System.Windows.Forms.Button btnRemoveBuddy;
		private System.Windows.Forms.CheckBox chkPeriodicRefresh;
		private System.Windows.Forms.TrackBar tbPeriodicRefreshInterval;
		private System.Windows.Forms.TextBox txtPeriodicRefreshInterval;
		private System.Windows.Forms.CheckBox chkNoticeWhenBuddyOnline;
		private System.Windows.Forms.CheckBox chkNoticeWhenBuddyOffline;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Clones of the live buddies; changes here leave RFactorUtil untouched until SaveSettings
		/// runs.
		/// </summary>
		private ArrayList _buddiesCopy;
		private RFactorUtil _rFactorUtil = null;
		private RFactorUtilModule _rFactorUtilModule = null;
		/// <summary>
		/// True only while LoadSettings fills the controls.
		/// </summary>
		private bool _localControlChange = false;

		public CtrlConfiguration()
		{
			InitializeComponent();
			_buddiesCopy = new ArrayList();
		}

		public void Initialise(RFactorUtil rFactorUtil, RFactorUtilModule rFactorUtilModule)
		{
			_rFactorUtil = rFactorUtil;
			_rFactorUtilModule = rFactorUtilModule;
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

		private void refreshBuddiesData()
		{
			// The list is Sorted, so its order can differ from _buddiesCopy, and items are taken
			// by object, not by index. Clearing the list drops the selection, so Modify and Remove
			// are disabled.
			lstBuddies.Items.Clear();
			lstBuddies.Items.AddRange(_buddiesCopy.ToArray());
			btnModifyBuddy.Enabled = false;
			btnRemoveBuddy.Enabled = false;
		}

		public override string GetPanelName()
		{
			return "rFactor";
		}

		public override void LoadSettings()
		{
			_buddiesCopy.Clear();
			foreach (RFactorBuddyInfo buddyInfo in _rFactorUtil.GetBuddyInfos())
			{
				// Cloned so the copy list holds objects that are separate from the live buddies.
				_buddiesCopy.Add(buddyInfo.Clone());
			}
			// Control events raised while filling in are not user edits.
			_localControlChange = true;
			refreshBuddiesData();
			chkPeriodicRefresh.Checked = _rFactorUtil.PeriodicCheckRunning;
			// Setting the value raises ValueChanged, which updates the read-only text box. The
			// trackbar accepts only 60 to 600, and WinForms throws for any value outside that
			// range.
			tbPeriodicRefreshInterval.Value = _rFactorUtil.UpdateInterval;
			chkNoticeWhenBuddyOnline.Checked = _rFactorUtilModule.ShowNoticeWhenBuddyOnline;
			chkNoticeWhenBuddyOffline.Checked = _rFactorUtilModule.ShowNoticeWhenBuddyOffline;
			_localControlChange = false;
		}

		/// <summary>
		/// Buddies are matched by registered name (RFactorBuddyInfo.Equals): a live buddy missing
		/// from the copies is removed, copies without a live buddy are added, so a renamed buddy
		/// is replaced by a new one.
		/// </summary>
		public override void SaveSettings()
		{
			// When the module is not running, none of the panel's values are applied.
			if (_rFactorUtilModule.ModuleRunning)
			{
				foreach (RFactorBuddyInfo buddyInfo in _rFactorUtil.GetBuddyInfos())
				{
					if (!_buddiesCopy.Contains(buddyInfo))
					{
						_rFactorUtil.RemoveBuddy(buddyInfo);
					}
				}
				foreach (RFactorBuddyInfo buddyInfo in _buddiesCopy)
				{
					_rFactorUtil.AddBuddy(buddyInfo);
				}

				_rFactorUtil.UpdateInterval = tbPeriodicRefreshInterval.Value;
				// Start or Stop runs only when the box differs from the current state, so an
				// unchanged box leaves the periodic check as it is.
				if (chkPeriodicRefresh.Checked != _rFactorUtil.PeriodicCheckRunning)
				{
					if (chkPeriodicRefresh.Checked)
					{
						_rFactorUtil.Start();
					}
					else
					{
						_rFactorUtil.Stop();
					}
				}

				_rFactorUtilModule.ShowNoticeWhenBuddyOnline = chkNoticeWhenBuddyOnline.Checked;
				_rFactorUtilModule.ShowNoticeWhenBuddyOffline = chkNoticeWhenBuddyOffline.Checked;
			}
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lstBuddies = new System.Windows.Forms.ListBox();
			this.btnAddBuddy = new System.Windows.Forms.Button();
			this.btnModifyBuddy = new System.Windows.Forms.Button();
			this.btnRemoveBuddy = new System.Windows.Forms.Button();
			this.chkPeriodicRefresh = new System.Windows.Forms.CheckBox();
			this.tbPeriodicRefreshInterval = new System.Windows.Forms.TrackBar();
			this.txtPeriodicRefreshInterval = new System.Windows.Forms.TextBox();
			this.chkNoticeWhenBuddyOnline = new System.Windows.Forms.CheckBox();
			this.chkNoticeWhenBuddyOffline = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.tbPeriodicRefreshInterval)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lstBuddies, this.btnAddBuddy, this.btnModifyBuddy, this.btnRemoveBuddy});
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Size = new System.Drawing.Size(376, 216);
			this.groupBox1.Text = "Buddies";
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
			this.lstBuddies.SelectedIndexChanged += new System.EventHandler(this.lstBuddies_SelectedIndexChanged);
			// 
			// btnAddBuddy
			// 
			this.btnAddBuddy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAddBuddy.Location = new System.Drawing.Point(272, 16);
			this.btnAddBuddy.Size = new System.Drawing.Size(96, 23);
			this.btnAddBuddy.Text = "Add";
			this.btnAddBuddy.Click += new System.EventHandler(this.btnAddBuddy_Click);
			// 
			// btnModifyBuddy
			// 
			this.btnModifyBuddy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnModifyBuddy.Location = new System.Drawing.Point(272, 40);
			this.btnModifyBuddy.Size = new System.Drawing.Size(96, 23);
			this.btnModifyBuddy.Text = "Modify";
			this.btnModifyBuddy.Click += new System.EventHandler(this.btnModifyBuddy_Click);
			// 
			// btnRemoveBuddy
			// 
			this.btnRemoveBuddy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRemoveBuddy.Location = new System.Drawing.Point(272, 64);
			this.btnRemoveBuddy.Size = new System.Drawing.Size(96, 23);
			this.btnRemoveBuddy.Text = "Remove";
			this.btnRemoveBuddy.Click += new System.EventHandler(this.btnRemoveBuddy_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.chkPeriodicRefresh, this.label1, this.txtPeriodicRefreshInterval, this.label2, this.tbPeriodicRefreshInterval});
			this.groupBox2.Location = new System.Drawing.Point(0, 224);
			this.groupBox2.Size = new System.Drawing.Size(376, 100);
			this.groupBox2.Text = "Periodic refresh of servers and buddies";
			// 
			// chkPeriodicRefresh
			// 
			this.chkPeriodicRefresh.Location = new System.Drawing.Point(16, 24);
			this.chkPeriodicRefresh.Name = "chkPeriodicRefresh";
			this.chkPeriodicRefresh.Size = new System.Drawing.Size(104, 16);
			this.chkPeriodicRefresh.Text = "Enabled";
			this.chkPeriodicRefresh.CheckedChanged += new System.EventHandler(this.chkPeriodicRefresh_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(32, 48);
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.Text = "Interval:";
			// 
			// txtPeriodicRefreshInterval
			// 
			this.txtPeriodicRefreshInterval.Location = new System.Drawing.Point(88, 44);
			this.txtPeriodicRefreshInterval.ReadOnly = true;
			this.txtPeriodicRefreshInterval.Size = new System.Drawing.Size(32, 20);
			this.txtPeriodicRefreshInterval.Text = "120";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(120, 48);
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.Text = "seconds";
			// 
			// tbPeriodicRefreshInterval
			// 
			this.tbPeriodicRefreshInterval.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbPeriodicRefreshInterval.AutoSize = false;
			this.tbPeriodicRefreshInterval.LargeChange = 30;
			this.tbPeriodicRefreshInterval.Location = new System.Drawing.Point(28, 72);
			this.tbPeriodicRefreshInterval.Maximum = 600;
			this.tbPeriodicRefreshInterval.Minimum = 60;
			this.tbPeriodicRefreshInterval.Name = "tbPeriodicRefreshInterval";
			this.tbPeriodicRefreshInterval.Size = new System.Drawing.Size(324, 16);
			this.tbPeriodicRefreshInterval.SmallChange = 10;
			this.tbPeriodicRefreshInterval.TickStyle = System.Windows.Forms.TickStyle.None;
			this.tbPeriodicRefreshInterval.Value = 120;
			this.tbPeriodicRefreshInterval.ValueChanged += new System.EventHandler(this.tbPeriodicRefreshInterval_ValueChanged);
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.chkNoticeWhenBuddyOnline, this.chkNoticeWhenBuddyOffline});
			this.groupBox3.Location = new System.Drawing.Point(0, 328);
			this.groupBox3.Size = new System.Drawing.Size(376, 72);
			this.groupBox3.Text = "Buddy notices";
			// 
			// chkNoticeWhenBuddyOnline
			// 
			this.chkNoticeWhenBuddyOnline.Location = new System.Drawing.Point(8, 24);
			this.chkNoticeWhenBuddyOnline.Name = "chkNoticeWhenBuddyOnline";
			this.chkNoticeWhenBuddyOnline.Size = new System.Drawing.Size(256, 16);
			this.chkNoticeWhenBuddyOnline.Text = "Show a notice when a buddy comes online";
			this.chkNoticeWhenBuddyOnline.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// chkNoticeWhenBuddyOffline
			// 
			this.chkNoticeWhenBuddyOffline.Location = new System.Drawing.Point(8, 40);
			this.chkNoticeWhenBuddyOffline.Name = "chkNoticeWhenBuddyOffline";
			this.chkNoticeWhenBuddyOffline.Size = new System.Drawing.Size(256, 16);
			this.chkNoticeWhenBuddyOffline.Text = "Show a notice when a buddy goes offline";
			this.chkNoticeWhenBuddyOffline.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// CtrlConfiguration
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.groupBox3, this.groupBox2, this.groupBox1});
			this.Name = "CtrlConfiguration";
			this.Size = new System.Drawing.Size(376, 400);
			((System.ComponentModel.ISupportInitialize)(this.tbPeriodicRefreshInterval)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void lstBuddies_SelectedIndexChanged(object sender, EventArgs e)
		{
			btnModifyBuddy.Enabled = lstBuddies.SelectedItem != null;
			btnRemoveBuddy.Enabled = lstBuddies.SelectedItem != null;
		}

		/// <summary>
		/// Asks for a registered name with the name dialog; null when cancelled. The taken names
		/// leave out the buddy being modified, so its own name is accepted.
		/// </summary>
		private string askBuddyName(RFactorBuddyInfo modified)
		{
			ArrayList taken = new ArrayList();
			foreach (RFactorBuddyInfo buddyInfo in _buddiesCopy)
			{
				if (buddyInfo != modified)
				{
					taken.Add(buddyInfo.RegisteredName);
				}
			}
			FrmFilterName frm = new FrmFilterName(taken);
			frm.Text = "Buddy";
			if (modified != null)
			{
				frm.FilterName = modified.RegisteredName;
			}
			// Cancelling returns null, and each caller treats null as no change.
			return frm.ShowDialog(this) == DialogResult.OK ? frm.FilterName : null;
		}

		private void btnAddBuddy_Click(object sender, EventArgs e)
		{
			string name = askBuddyName(null);
			if (name != null)
			{
				_buddiesCopy.Add(new RFactorBuddyInfo(name));
				refreshBuddiesData();
				control_Changed(sender, e);
			}
		}

		private void btnModifyBuddy_Click(object sender, EventArgs e)
		{
			RFactorBuddyInfo buddyInfo = (RFactorBuddyInfo)lstBuddies.SelectedItem;
			string name = askBuddyName(buddyInfo);
			// An unchanged name is ignored, so no change is reported.
			if (name != null && name != buddyInfo.RegisteredName)
			{
				// A new object goes in at the same index, so SaveSettings sees the old name as
				// removed and the new name as added.
				_buddiesCopy[_buddiesCopy.IndexOf(buddyInfo)] = new RFactorBuddyInfo(name);
				refreshBuddiesData();
				control_Changed(sender, e);
			}
		}

		private void btnRemoveBuddy_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(this, "Are you sure you want to remove this buddy from the list?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// Removes the first copy that is equal to the selected item.
				_buddiesCopy.Remove(lstBuddies.SelectedItem);
				refreshBuddiesData();
				control_Changed(sender, e);
			}
		}

		private void chkPeriodicRefresh_CheckedChanged(object sender, EventArgs e)
		{
			// The interval can be edited only while periodic refresh is enabled.
			tbPeriodicRefreshInterval.Enabled = chkPeriodicRefresh.Checked;
			control_Changed(sender, e);
		}

		private void tbPeriodicRefreshInterval_ValueChanged(object sender, EventArgs e)
		{
			txtPeriodicRefreshInterval.Text = tbPeriodicRefreshInterval.Value.ToString();
			control_Changed(sender, e);
		}

		/// <summary>
		/// Reports user edits only, not the ones LoadSettings makes.
		/// </summary>
		private void control_Changed(object sender, EventArgs e)
		{
			if (!_localControlChange)
			{
				OnConfigurationChanged();
			}
		}
	}
}
