/*
 * Power management settings panel that copies a settings tree into three groups of controls and
 * writes the controls back into that tree. The groups are a checked list of schemes shown in the
 * menu, three list boxes that place each scheme under the low, medium or high icon, and a periodic
 * check switch with its interval. Init must run before LoadSettings because the refresh methods
 * read the references it stores. LoadSettings fills the controls first and only then attaches the
 * change handlers, so filling raises no OnConfigurationChanged. EndSettings detaches the handlers
 * again. SaveSettings rebuilds the whole tree from the controls.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using syneRia.Modules.Configuration;

namespace syneRia.Modules.PowerManagement
{
	/// <summary>
	/// Module settings for power management module.
	/// </summary>
	public partial class UserCtrlSettings : syneRia.Modules.Configuration.PanelBase
	{
		#region members
		#region private
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckedListBox lstBoxUsedPowerSchemes;
		/// <summary>
		/// Source of the PowerSchemes enumerator that every refresh method walks; set only by Init.
		/// </summary>
		private PowerManagement _pwrMan;
		private System.Windows.Forms.ListBox lstLow;
		private System.Windows.Forms.ListBox lstMedium;
		private System.Windows.Forms.ListBox lstHigh;
		private System.Windows.Forms.PictureBox picIconLow;
		private System.Windows.Forms.PictureBox picIconMedium;
		private System.Windows.Forms.PictureBox picIconHigh;
		/// <summary>
		/// Read by the refresh and lookup methods, and emptied and refilled by SaveSettings.
		/// </summary>
		private SettingsTree _settingsTree;
		private System.Windows.Forms.ImageList imageList1;
		private PowerManagementModule _pwrManModule;

		// power scheme list boxes (drag/drop)
		private System.Windows.Forms.ListBox _dragDropSourceListBox;
		/// <summary>
		/// True from the start of a drag until the next MouseUp, so MouseMove cannot start a second
		/// DoDragDrop while one is under way.
		/// </summary>
		private bool _dragDropping;
		private Rectangle _dragDropFreeArea;

		// user interface elements
		private System.Windows.Forms.GroupBox gbPowerSchemesInMenu;
		private System.Windows.Forms.GroupBox gbIconSelect;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox chkPowerSchemeCheckEnabled;
		private System.Windows.Forms.TrackBar tbPowerSchemeCheckInterval;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtPowerSchemeCheckInterval;
		private System.Windows.Forms.Label label2;
		#endregion
		#region private event handlers
		/// <summary>
		/// Kept in fields so that EndSettings can remove the same delegate instances that
		/// LoadSettings added.
		/// </summary>
		ItemCheckEventHandler _itemCheckEventHandler;
		EventHandler _chkPowerSchemeCheckEnabledCheckedChangedHandler;
		EventHandler _tbPowerSchemeCheckIntervalValueChanged;
		#endregion
		#endregion
		#region constructor
		public UserCtrlSettings() {
			InitializeComponent();

			// power scheme list boxes (drag/drop)
			_dragDropSourceListBox = null;
			_dragDropping = false;

			// create event handlers
			_itemCheckEventHandler = new ItemCheckEventHandler(lstBoxUsedPowerSchemes_ItemCheck);
			_chkPowerSchemeCheckEnabledCheckedChangedHandler = new EventHandler(chkPowerSchemeCheckEnabled_CheckedChanged);
			_tbPowerSchemeCheckIntervalValueChanged = new EventHandler(tbPowerSchemeCheckInterval_ValueChanged);
		}
		#endregion

		#region public methods

		/// <summary>
		/// Initialize module settings dialog.
		/// </summary>
		/// <param name="pwrMan">Power manager.</param>
		/// <param name="settingsTree">Settings tree.</param>
		/// <param name="pwrManModule">Power management module.</param>
		public void Init(PowerManagement pwrMan, SettingsTree settingsTree, PowerManagementModule pwrManModule) {
			// These references are stored for later use, because LoadSettings and SaveSettings
			// take all their data from them.
			_pwrMan = pwrMan;
			_settingsTree = settingsTree;
			_pwrManModule = pwrManModule;

			// set icon images
			picIconLow.Image = _pwrManModule.BitmapLow;
			picIconMedium.Image = _pwrManModule.BitmapMedium;
			picIconHigh.Image = _pwrManModule.BitmapHigh;
		}

		#endregion

		#region private methods

		#region refresh user list boxes
		/// <summary>
		/// Lists every scheme of the power manager and checks it when its Index appears among the
		/// stored used-scheme settings.
		/// </summary>
		private void refreshUsedPowerSchemesListBox() {
			lstBoxUsedPowerSchemes.Items.Clear();

			ArrayList usedArray = new ArrayList(getUsedPowerSchemeIndexes());

			IEnumerator powerSchemes = _pwrMan.PowerSchemes;
			if (powerSchemes != null) {
				while (powerSchemes.MoveNext()) {
					PowerScheme pwrScheme = (PowerScheme)powerSchemes.Current;
					// ArrayList.Contains compares boxed values with Equals, so a scheme is checked
					// only if its Index boxes to the same uint value that was parsed from the
					// setting.
					lstBoxUsedPowerSchemes.Items.Add(pwrScheme, (usedArray.Contains(pwrScheme.Index)));
				}
			}
		}
		/// <summary>
		/// Places each scheme in exactly one of the three icon lists; a scheme with no icon setting
		/// goes to the medium list.
		/// </summary>
		private void refreshIconUsageListBoxes() {
			lstLow.Items.Clear();
			lstMedium.Items.Clear();
			lstHigh.Items.Clear();

			ArrayList lstLowIndicies = new ArrayList(getPowerSchemeIconUsage(Constants.SettingIconLow));
			ArrayList lstMediumIndicies = new ArrayList(getPowerSchemeIconUsage(Constants.SettingIconMedium));
			ArrayList lstHighIndicies = new ArrayList(getPowerSchemeIconUsage(Constants.SettingIconHigh));

			IEnumerator powerSchemes = _pwrMan.PowerSchemes;
			if (powerSchemes != null) {
				while (powerSchemes.MoveNext()) {
					PowerScheme pwrScheme = (PowerScheme)powerSchemes.Current;
					// Checks run low, then medium, then high, so a scheme listed under both low
					// and high ends up only in lstLow.
					if (lstLowIndicies.Contains(pwrScheme.Index)) {
						lstLow.Items.Add(pwrScheme);
					} else if (lstMediumIndicies.Contains(pwrScheme.Index)) {
						lstMedium.Items.Add(pwrScheme);
					} else if (lstHighIndicies.Contains(pwrScheme.Index)) {
						lstHigh.Items.Add(pwrScheme);
					} else {
						// power scheme without icon setting - use the Medium icon
						lstMedium.Items.Add(pwrScheme);
					}
				}
			}

			// guarantee that list box will have a selected item
			if (lstLow.Items.Count > 0) {
				lstLow.SelectedIndex = 0;
			}
			if (lstMedium.Items.Count > 0) {
				lstMedium.SelectedIndex = 0;
			}
			if (lstHigh.Items.Count > 0) {
				lstHigh.SelectedIndex = 0;
			}
		}
		/// <summary>
		/// Starts from the defaults of enabled and 30, and the last setting that parses wins. An
		/// interval outside the trackbar range of 10 to 120 is skipped: "5" keeps 30, while "60"
		/// gives 60.
		/// </summary>
		private void refreshPeriodicPowerSchemeCheck() {
			// set default values
			bool enabled = true;
			int interval = 30;

			IEnumerator psc = _settingsTree[Constants.SettingPeriodicPowerSchemeCheck];
			if (psc != null) {
				while (psc.MoveNext()) {
					Setting s = (Setting)psc.Current;
					try {
						enabled = bool.Parse(s.Value);
					} catch {}
				}
			}

			psc = _settingsTree[Constants.SettingPeriodicPowerSchemeCheckInterval];
			if (psc != null) {
				while (psc.MoveNext()) {
					Setting s = (Setting)psc.Current;
					try {
						int newVal = int.Parse(s.Value);
						if (newVal >= this.tbPowerSchemeCheckInterval.Minimum &&
							newVal <= this.tbPowerSchemeCheckInterval.Maximum) {

							interval = newVal;
						}
					} catch {}
				}
			}

			// The text box is set directly because the ValueChanged handler that mirrors the
			// trackbar is not yet attached during LoadSettings.
			this.chkPowerSchemeCheckEnabled.Checked = enabled;
			this.txtPowerSchemeCheckInterval.Text = interval.ToString();
			this.tbPowerSchemeCheckInterval.Value = interval;
			this.tbPowerSchemeCheckInterval.Enabled = enabled;
		}
		#endregion
		#region utility methods
		/// <summary>
		/// Returns null when the tree has no used-scheme entry; otherwise it returns each setting
		/// value that parses as uint and silently skips the rest.
		/// </summary>
		private uint[] getUsedPowerSchemeIndexes() {
			ArrayList usedArray = new ArrayList();

			IEnumerator usedSettings = _settingsTree[Constants.SettingUsedPowerScheme];
			if (usedSettings == null)
				return null;
			while (usedSettings.MoveNext()) {
				try {
					usedArray.Add(uint.Parse(((Setting)usedSettings.Current).Value));
				} catch { }
			}

			return (uint[])usedArray.ToArray(typeof(uint));
		}
		/// <summary>
		/// Icon settings store the scheme index in Option and the icon name in Value, the same
		/// layout SaveSettings writes. This returns the parsed indexes whose Value equals the icon.
		/// </summary>
		private uint[] getPowerSchemeIconUsage(string icon) {
			ArrayList usedArray = new ArrayList();

			IEnumerator iconSettings = _settingsTree[Constants.SettingIconPowerScheme];
			if (iconSettings == null)
				return null;
			while (iconSettings.MoveNext()) {
				try {
					Setting s = (Setting)iconSettings.Current;
					if (icon.Equals(s.Value))
						usedArray.Add(uint.Parse(s.Option));
				} catch {}
			}

			return (uint[])usedArray.ToArray(typeof(uint));
		}

		#endregion

		#region event handlers: lstBoxUsedPowerSchemes
		/// <summary>
		/// ItemCheck fires before the check state changes, so this only reports a change; the
		/// actual state is read from CheckedItems in SaveSettings.
		/// </summary>
		private void lstBoxUsedPowerSchemes_ItemCheck(object sender, ItemCheckEventArgs e) {
			OnConfigurationChanged();
		}
		#endregion

		#endregion

		#region CtrlActionsMod methods

		#region dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region getters

		/// <summary>
		/// Panel title taken from the module's constant.
		/// </summary>
		public override string GetPanelName() {
			return Constants.ModuleName;
		}

		#endregion

		#region settings
		public override void LoadSettings() {
			refreshUsedPowerSchemesListBox();
			refreshIconUsageListBoxes();
			refreshPeriodicPowerSchemeCheck();

			// set event handlers
			lstBoxUsedPowerSchemes.ItemCheck += _itemCheckEventHandler;
			chkPowerSchemeCheckEnabled.CheckedChanged += _chkPowerSchemeCheckEnabledCheckedChangedHandler;
			tbPowerSchemeCheckInterval.ValueChanged += _tbPowerSchemeCheckIntervalValueChanged;
		}

		/// <summary>
		/// Clears all settings and sub-trees, so anything not written below is gone after a save.
		/// The tree-changed event stays suspended while the tree is rebuilt and is reactivated at
		/// the end.
		/// </summary>
		public override void SaveSettings() {
			_settingsTree.SuspendSettingsTreeChangedEvent();
			_settingsTree.ClearSettings();
			_settingsTree.ClearSettingsTrees();

			// One setting per checked scheme, with a null option and the scheme index as the
			// value.
			foreach (PowerScheme usedPowerScheme in this.lstBoxUsedPowerSchemes.CheckedItems) {
				_settingsTree.AddSetting(new Setting(Constants.SettingUsedPowerScheme, null, usedPowerScheme.Index.ToString()));
			}
			// Each scheme sits in exactly one icon list, so each receives exactly one icon
			// setting.
			foreach (PowerScheme pwrSch in lstLow.Items) {
				_settingsTree.AddSetting(new Setting(Constants.SettingIconPowerScheme, pwrSch.Index.ToString(), Constants.SettingIconLow));
			}
			foreach (PowerScheme pwrSch in lstMedium.Items) {
				_settingsTree.AddSetting(new Setting(Constants.SettingIconPowerScheme, pwrSch.Index.ToString(), Constants.SettingIconMedium));
			}
			foreach (PowerScheme pwrSch in lstHigh.Items) {
				_settingsTree.AddSetting(new Setting(Constants.SettingIconPowerScheme, pwrSch.Index.ToString(), Constants.SettingIconHigh));
			}

			// The interval is saved even when the check is disabled, so it survives toggling.
			_settingsTree.AddSetting(new Setting(Constants.SettingPeriodicPowerSchemeCheck, null, this.chkPowerSchemeCheckEnabled.Checked.ToString()));
			_settingsTree.AddSetting(new Setting(Constants.SettingPeriodicPowerSchemeCheckInterval, null, this.tbPowerSchemeCheckInterval.Value.ToString()));

			_settingsTree.ActivateSettingsTreeChangedEvent(true);
		}

		/// <summary>
		/// With the handlers removed, control changes outside a LoadSettings session raise no
		/// OnConfigurationChanged.
		/// </summary>
		public override void EndSettings() {
			lstBoxUsedPowerSchemes.ItemCheck -= _itemCheckEventHandler;
			chkPowerSchemeCheckEnabled.CheckedChanged -= _chkPowerSchemeCheckEnabledCheckedChangedHandler;
			tbPowerSchemeCheckInterval.ValueChanged -= _tbPowerSchemeCheckIntervalValueChanged;
		}
		#endregion

		#region control functionality methods

		#region events: drag and drop

		#region event handlers: lstLow, lstMedium, lstHigh
		private void lstLow_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
			lstBoxPowerSchemeDragDrop(lstLow, e);
		}
		private void lstMedium_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
			lstBoxPowerSchemeDragDrop(lstMedium, e);
		}
		private void lstHigh_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
			lstBoxPowerSchemeDragDrop(lstHigh, e);
		}

		private void lstLow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			lstBoxPowerSchemeMouseDown(lstLow, e);
		}
		private void lstMedium_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			lstBoxPowerSchemeMouseDown(lstMedium, e);
		}
		private void lstHigh_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			lstBoxPowerSchemeMouseDown(lstHigh, e);
		}

		private void lstLow_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
			lstBoxPowerSchemeDragOver(e);
		}
		private void lstMedium_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
			lstBoxPowerSchemeDragOver(e);
		}
		private void lstHigh_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
			lstBoxPowerSchemeDragOver(e);
		}

		private void lstLow_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			lstBoxPowerSchemeMouseMove(lstLow, e);
		}
		private void lstMedium_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			lstBoxPowerSchemeMouseMove(lstMedium, e);
		}
		private void lstHigh_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			lstBoxPowerSchemeMouseMove(lstHigh, e);
		}

		private void lstLow_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			lstBoxPowerSchemeMouseUp(lstLow, e);
		}
		private void lstMedium_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			lstBoxPowerSchemeMouseUp(lstMedium, e);
		}
		private void lstHigh_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			lstBoxPowerSchemeMouseUp(lstHigh, e);
		}
		#endregion

		#region common drag&drop event handlers
		/// <summary>
		/// A left press over an item makes this list the drag source; the drag starts in MouseMove
		/// once the pointer leaves a drag-size area around the press.
		/// </summary>
		private void lstBoxPowerSchemeMouseDown(System.Windows.Forms.ListBox lstBox, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left && lstBox.IndexFromPoint(e.X, e.Y) != ListBox.NoMatches) {
				_dragDropSourceListBox = lstBox;
				_dragDropping = false;
				Size dragSize = SystemInformation.DragSize;
				// A rectangle of the system drag size centred on the press. With a 4x4 drag size
				// and a press at (50,20), it spans 48..52 by 18..22.
				_dragDropFreeArea = new Rectangle(new Point(e.X - dragSize.Width / 2, e.Y - dragSize.Height / 2), dragSize);
			} else {
				_dragDropSourceListBox = null;
			}
		}
		private void lstBoxPowerSchemeMouseMove(System.Windows.Forms.ListBox lstBox, MouseEventArgs e) {
			if (!_dragDropping && e.Button == MouseButtons.Left && _dragDropSourceListBox == lstBox) {
				// The edges count as inside: with the rectangle above, x = 52 does not start a
				// drag, but x = 53 does.
				if (_dragDropFreeArea.X > e.X || _dragDropFreeArea.Y > e.Y ||
					_dragDropFreeArea.X + _dragDropFreeArea.Width < e.X ||
					_dragDropFreeArea.Y + _dragDropFreeArea.Height < e.Y) {
					// The flags are updated before DoDragDrop because that call does not return
					// until the drop ends.
					_dragDropping = true;
					_dragDropSourceListBox = null;
					DragDropEffects drop = lstBox.DoDragDrop(lstBox.SelectedItem, DragDropEffects.Move);
					// The target's DragDrop has already added the item, so a Move result removes
					// the source copy here. When the drop lands on the same list, the copy is
					// appended, and Remove takes the first occurrence, the original, so the item
					// moves to the end.
					if (drop == DragDropEffects.Move) {
						lstBox.Items.Remove(lstBox.SelectedItem);
						if (lstBox.Items.Count > 0) {
							lstBox.SetSelected(0, true);
						}
					}
				}
			}
		}
		/// <summary>
		/// Ends any drag state so that the next press starts fresh.
		/// </summary>
		private void lstBoxPowerSchemeMouseUp(System.Windows.Forms.ListBox lstBox, MouseEventArgs e) {
			_dragDropping = false;
			_dragDropSourceListBox = null;
		}
		/// <summary>
		/// Only PowerScheme data can be dropped, which limits drops to items dragged from these
		/// three lists.
		/// </summary>
		private void lstBoxPowerSchemeDragOver(DragEventArgs e) {
			if (!e.Data.GetDataPresent(typeof(PowerScheme))) {
				e.Effect = DragDropEffects.None;
			} else {
				e.Effect = DragDropEffects.Move;
			}
		}
		/// <summary>
		/// Appends the dropped scheme, selects it and reports a change; removal from the source
		/// list happens in lstBoxPowerSchemeMouseMove after DoDragDrop returns.
		/// </summary>
		private void lstBoxPowerSchemeDragDrop(System.Windows.Forms.ListBox lstBox, DragEventArgs e) {
			if (e.Data.GetDataPresent(typeof(PowerScheme))) {
				e.Effect = DragDropEffects.Move;
				lstBox.Items.Add(e.Data.GetData(typeof(PowerScheme)));
				lstBox.SetSelected(lstBox.Items.IndexOf(e.Data.GetData(typeof(PowerScheme))),true);
				this.OnConfigurationChanged();
			}
		}
		#endregion

		#endregion

		#endregion

		#endregion

        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UserCtrlSettings));
			this.lstBoxUsedPowerSchemes = new System.Windows.Forms.CheckedListBox();
			this.lstLow = new System.Windows.Forms.ListBox();
			this.lstMedium = new System.Windows.Forms.ListBox();
			this.lstHigh = new System.Windows.Forms.ListBox();
			this.picIconLow = new System.Windows.Forms.PictureBox();
			this.picIconMedium = new System.Windows.Forms.PictureBox();
			this.picIconHigh = new System.Windows.Forms.PictureBox();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.gbPowerSchemesInMenu = new System.Windows.Forms.GroupBox();
			this.gbIconSelect = new System.Windows.Forms.GroupBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.chkPowerSchemeCheckEnabled = new System.Windows.Forms.CheckBox();
			this.tbPowerSchemeCheckInterval = new System.Windows.Forms.TrackBar();
			this.label1 = new System.Windows.Forms.Label();
			this.txtPowerSchemeCheckInterval = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.gbPowerSchemesInMenu.SuspendLayout();
			this.gbIconSelect.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbPowerSchemeCheckInterval)).BeginInit();
			this.SuspendLayout();
			// 
			// lstBoxUsedPowerSchemes
			// 
			this.lstBoxUsedPowerSchemes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstBoxUsedPowerSchemes.Location = new System.Drawing.Point(3, 16);
			this.lstBoxUsedPowerSchemes.Name = "lstBoxUsedPowerSchemes";
			this.lstBoxUsedPowerSchemes.Size = new System.Drawing.Size(306, 79);
			this.lstBoxUsedPowerSchemes.TabIndex = 0;
			// 
			// lstLow
			// 
			this.lstLow.AllowDrop = true;
			this.lstLow.Location = new System.Drawing.Point(8, 40);
			this.lstLow.Name = "lstLow";
			this.lstLow.Size = new System.Drawing.Size(96, 69);
			this.lstLow.TabIndex = 2;
			this.lstLow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lstLow_MouseDown);
			this.lstLow.DragOver += new System.Windows.Forms.DragEventHandler(this.lstLow_DragOver);
			this.lstLow.DragDrop += new System.Windows.Forms.DragEventHandler(this.lstLow_DragDrop);
			this.lstLow.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstLow_MouseUp);
			this.lstLow.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lstLow_MouseMove);
			// 
			// lstMedium
			// 
			this.lstMedium.AllowDrop = true;
			this.lstMedium.Location = new System.Drawing.Point(108, 40);
			this.lstMedium.Name = "lstMedium";
			this.lstMedium.Size = new System.Drawing.Size(96, 69);
			this.lstMedium.TabIndex = 3;
			this.lstMedium.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lstMedium_MouseDown);
			this.lstMedium.DragOver += new System.Windows.Forms.DragEventHandler(this.lstMedium_DragOver);
			this.lstMedium.DragDrop += new System.Windows.Forms.DragEventHandler(this.lstMedium_DragDrop);
			this.lstMedium.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstMedium_MouseUp);
			this.lstMedium.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lstMedium_MouseMove);
			// 
			// lstHigh
			// 
			this.lstHigh.AllowDrop = true;
			this.lstHigh.Location = new System.Drawing.Point(208, 40);
			this.lstHigh.Name = "lstHigh";
			this.lstHigh.Size = new System.Drawing.Size(96, 69);
			this.lstHigh.TabIndex = 4;
			this.lstHigh.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lstHigh_MouseDown);
			this.lstHigh.DragOver += new System.Windows.Forms.DragEventHandler(this.lstHigh_DragOver);
			this.lstHigh.DragDrop += new System.Windows.Forms.DragEventHandler(this.lstHigh_DragDrop);
			this.lstHigh.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstHigh_MouseUp);
			this.lstHigh.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lstHigh_MouseMove);
			// 
			// picIconLow
			// 
			this.picIconLow.Location = new System.Drawing.Point(56, 20);
			this.picIconLow.Name = "picIconLow";
			this.picIconLow.Size = new System.Drawing.Size(16, 16);
			this.picIconLow.TabIndex = 6;
			this.picIconLow.TabStop = false;
			// 
			// picIconMedium
			// 
			this.picIconMedium.Location = new System.Drawing.Point(152, 20);
			this.picIconMedium.Name = "picIconMedium";
			this.picIconMedium.Size = new System.Drawing.Size(16, 16);
			this.picIconMedium.TabIndex = 7;
			this.picIconMedium.TabStop = false;
			// 
			// picIconHigh
			// 
			this.picIconHigh.Location = new System.Drawing.Point(248, 20);
			this.picIconHigh.Name = "picIconHigh";
			this.picIconHigh.Size = new System.Drawing.Size(16, 16);
			this.picIconHigh.TabIndex = 8;
			this.picIconHigh.TabStop = false;
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// gbPowerSchemesInMenu
			// 
			this.gbPowerSchemesInMenu.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbPowerSchemesInMenu.Controls.Add(this.lstBoxUsedPowerSchemes);
			this.gbPowerSchemesInMenu.Location = new System.Drawing.Point(0, 0);
			this.gbPowerSchemesInMenu.Name = "gbPowerSchemesInMenu";
			this.gbPowerSchemesInMenu.Size = new System.Drawing.Size(312, 104);
			this.gbPowerSchemesInMenu.TabIndex = 9;
			this.gbPowerSchemesInMenu.TabStop = false;
			this.gbPowerSchemesInMenu.Text = "Power schemes in menu:";
			// 
			// gbIconSelect
			// 
			this.gbIconSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbIconSelect.Controls.Add(this.lstLow);
			this.gbIconSelect.Controls.Add(this.lstMedium);
			this.gbIconSelect.Controls.Add(this.lstHigh);
			this.gbIconSelect.Controls.Add(this.picIconLow);
			this.gbIconSelect.Controls.Add(this.picIconMedium);
			this.gbIconSelect.Controls.Add(this.picIconHigh);
			this.gbIconSelect.Location = new System.Drawing.Point(0, 112);
			this.gbIconSelect.Name = "gbIconSelect";
			this.gbIconSelect.Size = new System.Drawing.Size(312, 120);
			this.gbIconSelect.TabIndex = 1;
			this.gbIconSelect.TabStop = false;
			this.gbIconSelect.Text = "Select icon for each power scheme:";
			this.gbIconSelect.SizeChanged += new System.EventHandler(this.gbIconSelect_SizeChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.txtPowerSchemeCheckInterval);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.tbPowerSchemeCheckInterval);
			this.groupBox1.Controls.Add(this.chkPowerSchemeCheckEnabled);
			this.groupBox1.Location = new System.Drawing.Point(0, 240);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(312, 96);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Periodic active power scheme check";
			// 
			// chkPowerSchemeCheckEnabled
			// 
			this.chkPowerSchemeCheckEnabled.Location = new System.Drawing.Point(8, 24);
			this.chkPowerSchemeCheckEnabled.Name = "chkPowerSchemeCheckEnabled";
			this.chkPowerSchemeCheckEnabled.Size = new System.Drawing.Size(104, 16);
			this.chkPowerSchemeCheckEnabled.TabIndex = 0;
			this.chkPowerSchemeCheckEnabled.Text = "Enabled";
            // 
            // tbPowerSchemeCheckInterval
            //
			this.tbPowerSchemeCheckInterval.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tbPowerSchemeCheckInterval.AutoSize = false;
			this.tbPowerSchemeCheckInterval.LargeChange = 10;
			this.tbPowerSchemeCheckInterval.Location = new System.Drawing.Point(24, 68);
			this.tbPowerSchemeCheckInterval.Maximum = 120;
			this.tbPowerSchemeCheckInterval.Minimum = 10;
			this.tbPowerSchemeCheckInterval.Name = "tbPowerSchemeCheckInterval";
			this.tbPowerSchemeCheckInterval.Size = new System.Drawing.Size(272, 16);
			this.tbPowerSchemeCheckInterval.SmallChange = 5;
			this.tbPowerSchemeCheckInterval.TabIndex = 1;
			this.tbPowerSchemeCheckInterval.TickStyle = System.Windows.Forms.TickStyle.None;
			this.tbPowerSchemeCheckInterval.Value = 10;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Interval:";
			// 
			// txtPowerSchemeCheckInterval
			// 
			this.txtPowerSchemeCheckInterval.Location = new System.Drawing.Point(80, 45);
			this.txtPowerSchemeCheckInterval.Name = "txtPowerSchemeCheckInterval";
			this.txtPowerSchemeCheckInterval.ReadOnly = true;
			this.txtPowerSchemeCheckInterval.Size = new System.Drawing.Size(32, 20);
			this.txtPowerSchemeCheckInterval.TabIndex = 3;
			this.txtPowerSchemeCheckInterval.Text = "10";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(112, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "seconds";
			// 
			// UserCtrlSettings
			// 
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.gbPowerSchemesInMenu);
			this.Controls.Add(this.gbIconSelect);
			this.Name = "UserCtrlSettings";
			this.Size = new System.Drawing.Size(312, 336);
			this.gbPowerSchemesInMenu.ResumeLayout(false);
			this.gbIconSelect.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tbPowerSchemeCheckInterval)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

        #region event handlers
		private void gbIconSelect_SizeChanged(object sender, System.EventArgs e) {
			// Splits the client width into three equal lists with 4-pixel gaps and centres each
			// icon above its list. With a client width of 312, each list is (312-24)/3 = 96 wide;
			// lstLow at 8 ends at 104, medium starts at 108, high at 208, and the low icon sits at
			// 8+(96-16)/2 = 48.
			int iconListBoxWidth = (gbIconSelect.ClientSize.Width - 24) / 3;
			lstLow.Width = iconListBoxWidth;
			lstMedium.Left = lstLow.Right + 4;
			lstMedium.Width = iconListBoxWidth;
			lstHigh.Left = lstMedium.Right + 4;
			lstHigh.Width = iconListBoxWidth;

			picIconLow.Left = lstLow.Left + (lstLow.Width - picIconLow.Width) / 2;
			picIconMedium.Left = lstMedium.Left + (lstMedium.Width - picIconMedium.Width) / 2;
			picIconHigh.Left = lstHigh.Left + (lstHigh.Width - picIconHigh.Width) / 2;
		}
		private void chkPowerSchemeCheckEnabled_CheckedChanged(object sender, System.EventArgs e) {
			// The trackbar is only editable while the check is enabled.
			tbPowerSchemeCheckInterval.Enabled = chkPowerSchemeCheckEnabled.Checked;
			OnConfigurationChanged();
		}
		private void tbPowerSchemeCheckInterval_ValueChanged(object sender, System.EventArgs e) {
			// The read-only text box mirrors the trackbar, as it is the only place the number is
			// shown.
			txtPowerSchemeCheckInterval.Text = tbPowerSchemeCheckInterval.Value.ToString();
			OnConfigurationChanged();
		}
		#endregion
	}
}
