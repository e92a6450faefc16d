namespace syneRia.Modules.RFactorUtil.Gui {
    using System;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class FrmServersFilter : System.Windows.Forms.Form {
        private System.Windows.Forms.Button btnSet;
        private RFactorServerInfoFilters _filters;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtServerName;
        private System.Windows.Forms.LinkLabel lnkServerNameReset;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown numMinAmountOfRacers;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown numMinAmountOfServerSize;
        private System.Windows.Forms.CheckBox chkFilterFullServers;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.LinkLabel lnkResetCars;
        private System.Windows.Forms.LinkLabel lnkTrackReset;
        private System.Windows.Forms.LinkLabel lnkResetOccupation;

        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.LinkLabel lnkResetAll;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.CheckedListBox lstCarClasses;
        private System.Windows.Forms.LinkLabel lnkResetMisc;
        private System.Windows.Forms.CheckedListBox lstTracks;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkPrivate;
        private System.Windows.Forms.CheckBox chkTracks;
        private System.Windows.Forms.CheckBox chkCarClasses;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkRacecast;
        private System.Windows.Forms.ContextMenu ctxTracks;
        private System.Windows.Forms.MenuItem menuItemSelectAllTracks;
        private System.Windows.Forms.MenuItem menuItemUnselectAllTracks;
        private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItemFilterNewTracksByDefault;
		private System.Windows.Forms.ContextMenu ctxCarClasses;
        private System.Windows.Forms.MenuItem menuItemSelectAllCarClasses;
        private System.Windows.Forms.MenuItem menuItemUnselectAllCarClasses;
        private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItemFilterNewCarClassesByDefault;
		private System.Windows.Forms.CheckBox chkMod;
        private System.Windows.Forms.CheckedListBox lstMods;
        private System.Windows.Forms.LinkLabel lnkResetMods;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.ContextMenu ctxMods;
        private System.Windows.Forms.MenuItem menuItemSelectAllMods;
        private System.Windows.Forms.MenuItem menuItemUnselectAllMods;
        private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItemFilterNewModsByDefault;
		private System.Windows.Forms.ComboBox cboFilters;
		private System.Windows.Forms.LinkLabel lnkAddFilter;
		private System.Windows.Forms.LinkLabel lnkRemoveFilter;
		private System.Windows.Forms.LinkLabel lnkClearFilter;
		private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.LinkLabel lnkResetAids;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidSpinRecovery;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidOppositeLock;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidAutoPitStop;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidBrakingHelp;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidSteeringHelp;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidInvulnerability;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidAutoClutch;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidAutoShifting;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidStabilityControl;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidAntiLockBraking;
        private syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase chkAidTractionControl;
        private LinkLabel lnkAllAids;
        private LinkLabel lnkNoneAids;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        private RFactorUtil _rFactorUtil = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.btnSet = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
            this.lnkAllAids = new System.Windows.Forms.LinkLabel();
			this.lnkNoneAids = new System.Windows.Forms.LinkLabel();
            this.chkAidSpinRecovery = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkAidOppositeLock = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkAidAutoPitStop = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkAidBrakingHelp = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkAidSteeringHelp = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkAidInvulnerability = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkAidAutoClutch = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkAidAutoShifting = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkAidStabilityControl = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkAidAntiLockBraking = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkAidTractionControl = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.label1 = new System.Windows.Forms.Label();
            this.lnkResetAids = new System.Windows.Forms.LinkLabel();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.chkRacecast = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.chkCarClasses = new System.Windows.Forms.CheckBox();
            this.chkTracks = new System.Windows.Forms.CheckBox();
            this.lstCarClasses = new System.Windows.Forms.CheckedListBox();
            this.ctxCarClasses = new System.Windows.Forms.ContextMenu();
            this.menuItemSelectAllCarClasses = new System.Windows.Forms.MenuItem();
            this.menuItemUnselectAllCarClasses = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItemFilterNewCarClassesByDefault = new System.Windows.Forms.MenuItem();
            this.lstTracks = new System.Windows.Forms.CheckedListBox();
            this.ctxTracks = new System.Windows.Forms.ContextMenu();
            this.menuItemSelectAllTracks = new System.Windows.Forms.MenuItem();
            this.menuItemUnselectAllTracks = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItemFilterNewTracksByDefault = new System.Windows.Forms.MenuItem();
            this.label11 = new System.Windows.Forms.Label();
            this.chkPrivate = new syneRia.Modules.RFactorUtil.Gui.Controls.ChkBase();
            this.lnkResetMisc = new System.Windows.Forms.LinkLabel();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.lnkResetCars = new System.Windows.Forms.LinkLabel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.chkFilterFullServers = new System.Windows.Forms.CheckBox();
            this.numMinAmountOfServerSize = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.numMinAmountOfRacers = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.lnkResetOccupation = new System.Windows.Forms.LinkLabel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lnkTrackReset = new System.Windows.Forms.LinkLabel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lnkServerNameReset = new System.Windows.Forms.LinkLabel();
            this.txtServerName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lstMods = new System.Windows.Forms.CheckedListBox();
            this.ctxMods = new System.Windows.Forms.ContextMenu();
            this.menuItemSelectAllMods = new System.Windows.Forms.MenuItem();
            this.menuItemUnselectAllMods = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItemFilterNewModsByDefault = new System.Windows.Forms.MenuItem();
            this.lnkResetMods = new System.Windows.Forms.LinkLabel();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.chkMod = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.lnkResetAll = new System.Windows.Forms.LinkLabel();
			this.cboFilters = new System.Windows.Forms.ComboBox();
			this.lnkAddFilter = new System.Windows.Forms.LinkLabel();
			this.lnkRemoveFilter = new System.Windows.Forms.LinkLabel();
			this.lnkClearFilter = new System.Windows.Forms.LinkLabel();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numMinAmountOfServerSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numMinAmountOfRacers)).BeginInit();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnSet
			// 
			this.btnSet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSet.Location = new System.Drawing.Point(338, 410);
			this.btnSet.Name = "btnSet";
			this.btnSet.TabIndex = 6;
			this.btnSet.Text = "Set";
			this.btnSet.Click += new System.EventHandler(this.btnSet_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.lnkAllAids);
            this.panel1.Controls.Add(this.lnkNoneAids);
			this.panel1.Controls.Add(this.chkAidSpinRecovery);
			this.panel1.Controls.Add(this.chkAidOppositeLock);
			this.panel1.Controls.Add(this.chkAidAutoPitStop);
			this.panel1.Controls.Add(this.chkAidBrakingHelp);
			this.panel1.Controls.Add(this.chkAidSteeringHelp);
			this.panel1.Controls.Add(this.chkAidInvulnerability);
			this.panel1.Controls.Add(this.chkAidAutoClutch);
			this.panel1.Controls.Add(this.chkAidAutoShifting);
			this.panel1.Controls.Add(this.chkAidStabilityControl);
			this.panel1.Controls.Add(this.chkAidAntiLockBraking);
			this.panel1.Controls.Add(this.chkAidTractionControl);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.lnkResetAids);
			this.panel1.Controls.Add(this.groupBox8);
			this.panel1.Controls.Add(this.chkRacecast);
			this.panel1.Controls.Add(this.chkCarClasses);
			this.panel1.Controls.Add(this.chkTracks);
			this.panel1.Controls.Add(this.lstCarClasses);
			this.panel1.Controls.Add(this.lstTracks);
			this.panel1.Controls.Add(this.label11);
			this.panel1.Controls.Add(this.chkPrivate);
			this.panel1.Controls.Add(this.lnkResetMisc);
			this.panel1.Controls.Add(this.groupBox5);
			this.panel1.Controls.Add(this.lnkResetCars);
			this.panel1.Controls.Add(this.groupBox4);
			this.panel1.Controls.Add(this.chkFilterFullServers);
			this.panel1.Controls.Add(this.numMinAmountOfServerSize);
			this.panel1.Controls.Add(this.label6);
			this.panel1.Controls.Add(this.numMinAmountOfRacers);
			this.panel1.Controls.Add(this.label5);
			this.panel1.Controls.Add(this.lnkResetOccupation);
			this.panel1.Controls.Add(this.groupBox3);
			this.panel1.Controls.Add(this.lnkTrackReset);
			this.panel1.Controls.Add(this.groupBox2);
			this.panel1.Controls.Add(this.lnkServerNameReset);
			this.panel1.Controls.Add(this.txtServerName);
			this.panel1.Controls.Add(this.label4);
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Controls.Add(this.lstMods);
			this.panel1.Controls.Add(this.lnkResetMods);
			this.panel1.Controls.Add(this.groupBox6);
			this.panel1.Controls.Add(this.chkMod);
			this.panel1.Location = new System.Drawing.Point(8, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(402, 856);
			this.panel1.TabIndex = 7;
            // 
            // lnkAllAids
            // 
            this.lnkAllAids.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkAllAids.Location = new System.Drawing.Point(314, 672);
            this.lnkAllAids.Name = "lnkAllAids";
            this.lnkAllAids.Size = new System.Drawing.Size(24, 16);
            this.lnkAllAids.TabIndex = 100;
            this.lnkAllAids.TabStop = true;
            this.lnkAllAids.Text = "All";
            this.lnkAllAids.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.lnkAllAids.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkAllAids_LinkClicked);
            // 
            // lnkNoneAids
            // 
            this.lnkNoneAids.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkNoneAids.Location = new System.Drawing.Point(329, 672);
            this.lnkNoneAids.Name = "lnkNoneAids";
            this.lnkNoneAids.Size = new System.Drawing.Size(40, 16);
            this.lnkNoneAids.TabIndex = 101;
            this.lnkNoneAids.TabStop = true;            
			this.lnkNoneAids.Text = "None";
			this.lnkNoneAids.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkNoneAids.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkNoneAids_LinkClicked);
			// 
			// chkAidSpinRecovery
			// 
			this.chkAidSpinRecovery.Location = new System.Drawing.Point(264, 736);
			this.chkAidSpinRecovery.Name = "chkAidSpinRecovery";
			this.chkAidSpinRecovery.ReadOnly = false;
			this.chkAidSpinRecovery.Size = new System.Drawing.Size(104, 16);
			this.chkAidSpinRecovery.TabIndex = 99;
			this.chkAidSpinRecovery.Text = "Spin recovery";
			this.chkAidSpinRecovery.ThreeState = true;
			this.chkAidSpinRecovery.CheckStateChanged += new System.EventHandler(this.chkAidSpinRecovery_CheckStateChanged);
			// 
			// chkAidOppositeLock
			// 
			this.chkAidOppositeLock.Location = new System.Drawing.Point(264, 720);
			this.chkAidOppositeLock.Name = "chkAidOppositeLock";
			this.chkAidOppositeLock.ReadOnly = false;
			this.chkAidOppositeLock.Size = new System.Drawing.Size(104, 16);
			this.chkAidOppositeLock.TabIndex = 98;
			this.chkAidOppositeLock.Text = "Opposite lock";
			this.chkAidOppositeLock.ThreeState = true;
			this.chkAidOppositeLock.CheckStateChanged += new System.EventHandler(this.chkAidOppositeLock_CheckStateChanged);
			// 
			// chkAidAutoPitStop
			// 
			this.chkAidAutoPitStop.Location = new System.Drawing.Point(264, 704);
			this.chkAidAutoPitStop.Name = "chkAidAutoPitStop";
			this.chkAidAutoPitStop.ReadOnly = false;
			this.chkAidAutoPitStop.Size = new System.Drawing.Size(104, 16);
			this.chkAidAutoPitStop.TabIndex = 97;
			this.chkAidAutoPitStop.Text = "Auto pitstop";
			this.chkAidAutoPitStop.ThreeState = true;
			this.chkAidAutoPitStop.CheckStateChanged += new System.EventHandler(this.chkAidAutoPitStop_CheckStateChanged);
			// 
			// chkAidBrakingHelp
			// 
			this.chkAidBrakingHelp.Location = new System.Drawing.Point(128, 752);
			this.chkAidBrakingHelp.Name = "chkAidBrakingHelp";
			this.chkAidBrakingHelp.ReadOnly = false;
			this.chkAidBrakingHelp.Size = new System.Drawing.Size(104, 16);
			this.chkAidBrakingHelp.TabIndex = 96;
			this.chkAidBrakingHelp.Text = "Braking help";
			this.chkAidBrakingHelp.ThreeState = true;
			this.chkAidBrakingHelp.CheckStateChanged += new System.EventHandler(this.chkAidBrakingHelp_CheckStateChanged);
			// 
			// chkAidSteeringHelp
			// 
			this.chkAidSteeringHelp.Location = new System.Drawing.Point(128, 736);
			this.chkAidSteeringHelp.Name = "chkAidSteeringHelp";
			this.chkAidSteeringHelp.ReadOnly = false;
			this.chkAidSteeringHelp.Size = new System.Drawing.Size(104, 16);
			this.chkAidSteeringHelp.TabIndex = 95;
			this.chkAidSteeringHelp.Text = "Steering help";
			this.chkAidSteeringHelp.ThreeState = true;
			this.chkAidSteeringHelp.CheckStateChanged += new System.EventHandler(this.chkAidSteeringHelp_CheckStateChanged);
			// 
			// chkAidInvulnerability
			// 
			this.chkAidInvulnerability.Location = new System.Drawing.Point(128, 720);
			this.chkAidInvulnerability.Name = "chkAidInvulnerability";
			this.chkAidInvulnerability.ReadOnly = false;
			this.chkAidInvulnerability.Size = new System.Drawing.Size(104, 16);
			this.chkAidInvulnerability.TabIndex = 94;
			this.chkAidInvulnerability.Text = "Invulnerability";
			this.chkAidInvulnerability.ThreeState = true;
			this.chkAidInvulnerability.CheckStateChanged += new System.EventHandler(this.chkAidInvulnerability_CheckStateChanged);
			// 
			// chkAidAutoClutch
			// 
			this.chkAidAutoClutch.Location = new System.Drawing.Point(128, 704);
			this.chkAidAutoClutch.Name = "chkAidAutoClutch";
			this.chkAidAutoClutch.ReadOnly = false;
			this.chkAidAutoClutch.Size = new System.Drawing.Size(104, 16);
			this.chkAidAutoClutch.TabIndex = 93;
			this.chkAidAutoClutch.Text = "Auto clutch";
			this.chkAidAutoClutch.ThreeState = true;
			this.chkAidAutoClutch.CheckStateChanged += new System.EventHandler(this.chkAidAutoClutch_CheckStateChanged);
			// 
			// chkAidAutoShifting
			// 
			this.chkAidAutoShifting.Location = new System.Drawing.Point(0, 752);
			this.chkAidAutoShifting.Name = "chkAidAutoShifting";
			this.chkAidAutoShifting.ReadOnly = false;
			this.chkAidAutoShifting.Size = new System.Drawing.Size(104, 16);
			this.chkAidAutoShifting.TabIndex = 92;
			this.chkAidAutoShifting.Text = "Auto shifting";
			this.chkAidAutoShifting.ThreeState = true;
			this.chkAidAutoShifting.CheckStateChanged += new System.EventHandler(this.chkAidAutoShifting_CheckStateChanged);
			// 
			// chkAidStabilityControl
			// 
			this.chkAidStabilityControl.Location = new System.Drawing.Point(0, 736);
			this.chkAidStabilityControl.Name = "chkAidStabilityControl";
			this.chkAidStabilityControl.ReadOnly = false;
			this.chkAidStabilityControl.Size = new System.Drawing.Size(104, 16);
			this.chkAidStabilityControl.TabIndex = 91;
			this.chkAidStabilityControl.Text = "Stability control";
			this.chkAidStabilityControl.ThreeState = true;
			this.chkAidStabilityControl.CheckStateChanged += new System.EventHandler(this.chkAidStabilityControl_CheckStateChanged);
			// 
			// chkAidAntiLockBraking
			// 
			this.chkAidAntiLockBraking.Location = new System.Drawing.Point(0, 720);
			this.chkAidAntiLockBraking.Name = "chkAidAntiLockBraking";
			this.chkAidAntiLockBraking.ReadOnly = false;
			this.chkAidAntiLockBraking.Size = new System.Drawing.Size(112, 16);
			this.chkAidAntiLockBraking.TabIndex = 90;
			this.chkAidAntiLockBraking.Text = "Anti-lock braking";
			this.chkAidAntiLockBraking.ThreeState = true;
			this.chkAidAntiLockBraking.CheckStateChanged += new System.EventHandler(this.chkAidAntiLockBraking_CheckStateChanged);
			// 
			// chkAidTractionControl
			// 
			this.chkAidTractionControl.Location = new System.Drawing.Point(0, 704);
			this.chkAidTractionControl.Name = "chkAidTractionControl";
			this.chkAidTractionControl.ReadOnly = false;
			this.chkAidTractionControl.Size = new System.Drawing.Size(104, 16);
			this.chkAidTractionControl.TabIndex = 89;
			this.chkAidTractionControl.Text = "Traction control";
			this.chkAidTractionControl.ThreeState = true;
			this.chkAidTractionControl.CheckStateChanged += new System.EventHandler(this.chkAidTractionControl_CheckStateChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 688);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 88;
			this.label1.Text = "Allowed aids:";
			// 
			// lnkResetAids
			// 
			this.lnkResetAids.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkResetAids.Location = new System.Drawing.Point(362, 672);
			this.lnkResetAids.Name = "lnkResetAids";
			this.lnkResetAids.Size = new System.Drawing.Size(40, 16);
			this.lnkResetAids.TabIndex = 86;
			this.lnkResetAids.TabStop = true;
			this.lnkResetAids.Text = "Reset";
			this.lnkResetAids.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkResetAids.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkResetAids_LinkClicked);
			// 
			// groupBox8
			// 
			this.groupBox8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox8.Location = new System.Drawing.Point(0, 664);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Size = new System.Drawing.Size(402, 8);
			this.groupBox8.TabIndex = 85;
			this.groupBox8.TabStop = false;
			// 
			// chkRacecast
			// 
			this.chkRacecast.Location = new System.Drawing.Point(128, 824);
			this.chkRacecast.Name = "chkRacecast";
			this.chkRacecast.ReadOnly = false;
			this.chkRacecast.Size = new System.Drawing.Size(104, 16);
			this.chkRacecast.TabIndex = 82;
			this.chkRacecast.Text = "Racecast";
			this.chkRacecast.ThreeState = true;
			this.chkRacecast.CheckStateChanged += new System.EventHandler(this.chkRacecast_CheckStateChanged);
			// 
			// chkCarClasses
			// 
			this.chkCarClasses.Location = new System.Drawing.Point(0, 424);
			this.chkCarClasses.Name = "chkCarClasses";
			this.chkCarClasses.Size = new System.Drawing.Size(136, 16);
			this.chkCarClasses.TabIndex = 81;
			this.chkCarClasses.Text = "Filter on car classes";
			this.chkCarClasses.CheckedChanged += new System.EventHandler(this.chkCarClasses_CheckedChanged);
			// 
			// chkTracks
			// 
			this.chkTracks.Location = new System.Drawing.Point(0, 104);
			this.chkTracks.Name = "chkTracks";
			this.chkTracks.Size = new System.Drawing.Size(104, 16);
			this.chkTracks.TabIndex = 80;
			this.chkTracks.Text = "Filter on tracks";
			this.chkTracks.CheckedChanged += new System.EventHandler(this.chkTracks_CheckedChanged);
			// 
			// lstCarClasses
			// 
			this.lstCarClasses.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstCarClasses.CheckOnClick = true;
			this.lstCarClasses.ContextMenu = this.ctxCarClasses;
			this.lstCarClasses.Enabled = false;
			this.lstCarClasses.Location = new System.Drawing.Point(1, 448);
			this.lstCarClasses.MultiColumn = true;
			this.lstCarClasses.Name = "lstCarClasses";
			this.lstCarClasses.Size = new System.Drawing.Size(400, 94);
			this.lstCarClasses.Sorted = true;
			this.lstCarClasses.TabIndex = 79;
			this.lstCarClasses.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstCarClasses_ItemCheck);
            //
            // ctxCarClasses
            //
            this.ctxCarClasses.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemSelectAllCarClasses,
            this.menuItemUnselectAllCarClasses,
            this.menuItem7,
            this.menuItemFilterNewCarClassesByDefault});
            //
            // menuItemSelectAllCarClasses
            //
            this.menuItemSelectAllCarClasses.Index = 0;
            this.menuItemSelectAllCarClasses.Text = "Select all car classes";
            this.menuItemSelectAllCarClasses.Click += new System.EventHandler(this.menuItemSelectAllCarClasses_Click);
            //
            // menuItemUnselectAllCarClasses
            //
            this.menuItemUnselectAllCarClasses.Index = 1;
            this.menuItemUnselectAllCarClasses.Text = "Unselect all car classes";
            this.menuItemUnselectAllCarClasses.Click += new System.EventHandler(this.menuItemUnselectAllCarClasses_Click);
            //
            // menuItem7
            //
            this.menuItem7.Index = 2;
            this.menuItem7.Text = "-";
            //
            // menuItemFilterNewCarClassesByDefault
            //
            this.menuItemFilterNewCarClassesByDefault.Index = 3;
            this.menuItemFilterNewCarClassesByDefault.Text = "Filter new car classes by default";
            this.menuItemFilterNewCarClassesByDefault.Click += new System.EventHandler(this.menuItemFilterNewCarClassesByDefault_Click);
            // 
            // lstTracks
            //   
            this.lstTracks.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstTracks.CheckOnClick = true;
			this.lstTracks.ContextMenu = this.ctxTracks;
			this.lstTracks.Enabled = false;
			this.lstTracks.Location = new System.Drawing.Point(0, 128);
			this.lstTracks.MultiColumn = true;
			this.lstTracks.Name = "lstTracks";
			this.lstTracks.Size = new System.Drawing.Size(400, 94);
			this.lstTracks.Sorted = true;
			this.lstTracks.TabIndex = 78;
			this.lstTracks.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstTracks_ItemCheck);
            //
			// ctxTracks
			//
			this.ctxTracks.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemSelectAllTracks,
            this.menuItemUnselectAllTracks,
            this.menuItem3,
            this.menuItemFilterNewTracksByDefault});
			//
			// menuItemSelectAllTracks
			//
			this.menuItemSelectAllTracks.Index = 0;
			this.menuItemSelectAllTracks.Text = "Select all tracks";
			this.menuItemSelectAllTracks.Click += new System.EventHandler(this.menuItemSelectAllTracks_Click);
			//
			// menuItemUnselectAllTracks
			//
			this.menuItemUnselectAllTracks.Index = 1;
			this.menuItemUnselectAllTracks.Text = "Unselect all tracks";
			this.menuItemUnselectAllTracks.Click += new System.EventHandler(this.menuItemUnselectAllTracks_Click);
			//
			// menuItem3
			//
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "-";
			//
			// menuItemFilterNewTracksByDefault
			//
			this.menuItemFilterNewTracksByDefault.Index = 3;
			this.menuItemFilterNewTracksByDefault.Text = "Filter new tracks by default";
			this.menuItemFilterNewTracksByDefault.Click += new System.EventHandler(this.menuItemFilterNewTracksByDefault_Click);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(0, 808);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(100, 16);
			this.label11.TabIndex = 77;
			this.label11.Text = "Misc.:";
			// 
			// chkPrivate
			// 
			this.chkPrivate.Location = new System.Drawing.Point(0, 824);
			this.chkPrivate.Name = "chkPrivate";
			this.chkPrivate.ReadOnly = false;
			this.chkPrivate.Size = new System.Drawing.Size(104, 16);
			this.chkPrivate.TabIndex = 70;
			this.chkPrivate.Text = "Private";
			this.chkPrivate.ThreeState = true;
			this.chkPrivate.CheckStateChanged += new System.EventHandler(this.chkRulePrivate_CheckStateChanged);
			// 
			// lnkResetMisc
			// 
			this.lnkResetMisc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkResetMisc.Location = new System.Drawing.Point(364, 792);
			this.lnkResetMisc.Name = "lnkResetMisc";
			this.lnkResetMisc.Size = new System.Drawing.Size(40, 16);
			this.lnkResetMisc.TabIndex = 58;
			this.lnkResetMisc.TabStop = true;
			this.lnkResetMisc.Text = "Reset";
			this.lnkResetMisc.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkResetMisc.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkResetRules_LinkClicked);
			// 
			// groupBox5
			// 
			this.groupBox5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox5.Location = new System.Drawing.Point(0, 784);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(402, 8);
			this.groupBox5.TabIndex = 57;
			this.groupBox5.TabStop = false;
			// 
			// lnkResetCars
			// 
			this.lnkResetCars.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkResetCars.Location = new System.Drawing.Point(364, 408);
			this.lnkResetCars.Name = "lnkResetCars";
			this.lnkResetCars.Size = new System.Drawing.Size(40, 16);
			this.lnkResetCars.TabIndex = 20;
			this.lnkResetCars.TabStop = true;
			this.lnkResetCars.Text = "Reset";
			this.lnkResetCars.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkResetCars.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkResetCars_LinkClicked);
			// 
			// groupBox4
			// 
			this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox4.Location = new System.Drawing.Point(0, 400);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(402, 8);
			this.groupBox4.TabIndex = 19;
			this.groupBox4.TabStop = false;
			// 
			// chkFilterFullServers
			// 
			this.chkFilterFullServers.Location = new System.Drawing.Point(0, 632);
			this.chkFilterFullServers.Name = "chkFilterFullServers";
			this.chkFilterFullServers.Size = new System.Drawing.Size(128, 16);
			this.chkFilterFullServers.TabIndex = 18;
			this.chkFilterFullServers.Text = "Filter full servers";
			this.chkFilterFullServers.CheckedChanged += new System.EventHandler(this.chkFilterFullServers_CheckedChanged);
			// 
			// numMinAmountOfServerSize
			// 
			this.numMinAmountOfServerSize.Location = new System.Drawing.Point(136, 600);
			this.numMinAmountOfServerSize.Maximum = new decimal(new int[] {
																			  50,
																			  0,
																			  0,
																			  0});
			this.numMinAmountOfServerSize.Name = "numMinAmountOfServerSize";
			this.numMinAmountOfServerSize.Size = new System.Drawing.Size(128, 20);
			this.numMinAmountOfServerSize.TabIndex = 17;
			this.numMinAmountOfServerSize.ValueChanged += new System.EventHandler(this.numMinAmountOfServerSize_ValueChanged);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(136, 584);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(168, 23);
			this.label6.TabIndex = 16;
			this.label6.Text = "Minimum server size:";
			// 
			// numMinAmountOfRacers
			// 
			this.numMinAmountOfRacers.Location = new System.Drawing.Point(0, 600);
			this.numMinAmountOfRacers.Maximum = new decimal(new int[] {
																		  50,
																		  0,
																		  0,
																		  0});
			this.numMinAmountOfRacers.Name = "numMinAmountOfRacers";
			this.numMinAmountOfRacers.Size = new System.Drawing.Size(136, 20);
			this.numMinAmountOfRacers.TabIndex = 15;
			this.numMinAmountOfRacers.ValueChanged += new System.EventHandler(this.numMinAmountOfRacers_ValueChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(0, 584);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(144, 16);
			this.label5.TabIndex = 14;
			this.label5.Text = "Minimum amount of racers:";
			// 
			// lnkResetOccupation
			// 
			this.lnkResetOccupation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkResetOccupation.Location = new System.Drawing.Point(364, 568);
			this.lnkResetOccupation.Name = "lnkResetOccupation";
			this.lnkResetOccupation.Size = new System.Drawing.Size(40, 16);
			this.lnkResetOccupation.TabIndex = 13;
			this.lnkResetOccupation.TabStop = true;
			this.lnkResetOccupation.Text = "Reset";
			this.lnkResetOccupation.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkResetOccupation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkResetOccupation_LinkClicked);
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox3.Location = new System.Drawing.Point(0, 560);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(404, 8);
			this.groupBox3.TabIndex = 12;
			this.groupBox3.TabStop = false;
			// 
			// lnkTrackReset
			// 
			this.lnkTrackReset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkTrackReset.Location = new System.Drawing.Point(362, 88);
			this.lnkTrackReset.Name = "lnkTrackReset";
			this.lnkTrackReset.Size = new System.Drawing.Size(40, 16);
			this.lnkTrackReset.TabIndex = 11;
			this.lnkTrackReset.TabStop = true;
			this.lnkTrackReset.Text = "Reset";
			this.lnkTrackReset.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkTrackReset.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkTrackReset_LinkClicked);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Location = new System.Drawing.Point(0, 80);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(402, 8);
			this.groupBox2.TabIndex = 10;
			this.groupBox2.TabStop = false;
			// 
			// lnkServerNameReset
			// 
			this.lnkServerNameReset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkServerNameReset.Location = new System.Drawing.Point(362, 8);
			this.lnkServerNameReset.Name = "lnkServerNameReset";
			this.lnkServerNameReset.Size = new System.Drawing.Size(40, 16);
			this.lnkServerNameReset.TabIndex = 9;
			this.lnkServerNameReset.TabStop = true;
			this.lnkServerNameReset.Text = "Reset";
			this.lnkServerNameReset.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkServerNameReset.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkServerNameReset_LinkClicked);
			// 
			// txtServerName
			// 
			this.txtServerName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtServerName.Location = new System.Drawing.Point(0, 40);
			this.txtServerName.Name = "txtServerName";
			this.txtServerName.Size = new System.Drawing.Size(402, 20);
			this.txtServerName.TabIndex = 8;
			this.txtServerName.Text = "";
			this.txtServerName.TextChanged += new System.EventHandler(this.txtServerName_TextChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(0, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Server name:";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(402, 8);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			// 
			// lstMods
			// 
			this.lstMods.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstMods.CheckOnClick = true;
			this.lstMods.ContextMenu = this.ctxMods;
			this.lstMods.Enabled = false;
			this.lstMods.Location = new System.Drawing.Point(0, 288);
			this.lstMods.MultiColumn = true;
			this.lstMods.Name = "lstMods";
			this.lstMods.Size = new System.Drawing.Size(400, 94);
			this.lstMods.Sorted = true;
			this.lstMods.TabIndex = 83;
			this.lstMods.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstMods_ItemCheck);
            // 
            // ctxMods
            // 
            this.ctxMods.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemSelectAllMods,
            this.menuItemUnselectAllMods,
            this.menuItem4,
            this.menuItemFilterNewModsByDefault});
            // 
            // menuItemSelectAllMods
            // 
            this.menuItemSelectAllMods.Index = 0;
            this.menuItemSelectAllMods.Text = "Select all mods";
            this.menuItemSelectAllMods.Click += new System.EventHandler(this.menuItemSelectAllMods_Click);
            // 
            // menuItemUnselectAllMods
            // 
            this.menuItemUnselectAllMods.Index = 1;
            this.menuItemUnselectAllMods.Text = "Unselect all mods";
            this.menuItemUnselectAllMods.Click += new System.EventHandler(this.menuItemUnselectAllMods_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 2;
            this.menuItem4.Text = "-";
            // 
            // menuItemFilterNewModsByDefault
            // 
            this.menuItemFilterNewModsByDefault.Index = 3;
            this.menuItemFilterNewModsByDefault.Text = "Filter new mods by default";
            this.menuItemFilterNewModsByDefault.Click += new System.EventHandler(this.menuItemFilterNewModsByDefault_Click);
            // 
            // lnkResetMods
            // 
            this.lnkResetMods.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkResetMods.Location = new System.Drawing.Point(362, 248);
            this.lnkResetMods.Name = "lnkResetMods";
			this.lnkResetMods.Size = new System.Drawing.Size(40, 16);
			this.lnkResetMods.TabIndex = 82;
			this.lnkResetMods.TabStop = true;
			this.lnkResetMods.Text = "Reset";
			this.lnkResetMods.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkResetMods.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkResetMods_LinkClicked);
			// 
			// groupBox6
			// 
			this.groupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox6.Location = new System.Drawing.Point(0, 240);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(402, 8);
			this.groupBox6.TabIndex = 81;
			this.groupBox6.TabStop = false;
			// 
			// chkMod
			// 
			this.chkMod.Location = new System.Drawing.Point(0, 264);
			this.chkMod.Name = "chkMod";
			this.chkMod.Size = new System.Drawing.Size(104, 16);
			this.chkMod.TabIndex = 84;
			this.chkMod.Text = "Filter on mods";
			this.chkMod.CheckedChanged += new System.EventHandler(this.chkMod_CheckedChanged);
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.Controls.Add(this.panel1);
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(420, 402);
			this.panel2.TabIndex = 8;
			// 
			// groupBox7
			// 
			this.groupBox7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox7.Location = new System.Drawing.Point(0, 397);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(420, 8);
			this.groupBox7.TabIndex = 11;
			this.groupBox7.TabStop = false;
			// 
			// lnkResetAll
			// 
			this.lnkResetAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkResetAll.Location = new System.Drawing.Point(280, 414);
			this.lnkResetAll.Name = "lnkResetAll";
			this.lnkResetAll.Size = new System.Drawing.Size(56, 16);
			this.lnkResetAll.TabIndex = 12;
			this.lnkResetAll.TabStop = true;
			this.lnkResetAll.Text = "Reset all";
			this.lnkResetAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkResetAll_LinkClicked);
			// 
			// cboFilters
			// 
			this.cboFilters.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cboFilters.Location = new System.Drawing.Point(8, 410);
			this.cboFilters.Name = "cboFilters";
			this.cboFilters.Size = new System.Drawing.Size(121, 21);
			this.cboFilters.Sorted = true;
			this.cboFilters.TabIndex = 13;
			this.cboFilters.SelectedIndexChanged += new System.EventHandler(this.cboFilters_SelectedIndexChanged);
			// 
			// lnkAddFilter
			// 
			this.lnkAddFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkAddFilter.Location = new System.Drawing.Point(136, 414);
			this.lnkAddFilter.Name = "lnkAddFilter";
			this.lnkAddFilter.Size = new System.Drawing.Size(24, 16);
			this.lnkAddFilter.TabIndex = 14;
			this.lnkAddFilter.TabStop = true;
			this.lnkAddFilter.Text = "Add";
			this.lnkAddFilter.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkAddFilter_LinkClicked);
			// 
			// lnkRemoveFilter
			// 
			this.lnkRemoveFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkRemoveFilter.Location = new System.Drawing.Point(161, 414);
			this.lnkRemoveFilter.Name = "lnkRemoveFilter";
			this.lnkRemoveFilter.Size = new System.Drawing.Size(48, 16);
			this.lnkRemoveFilter.TabIndex = 15;
			this.lnkRemoveFilter.TabStop = true;
			this.lnkRemoveFilter.Text = "Remove";
			this.lnkRemoveFilter.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRemoveFilter_LinkClicked);
			// 
			// lnkClearFilter
			// 
			this.lnkClearFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkClearFilter.Location = new System.Drawing.Point(208, 414);
			this.lnkClearFilter.Name = "lnkClearFilter";
			this.lnkClearFilter.Size = new System.Drawing.Size(40, 16);
			this.lnkClearFilter.TabIndex = 16;
			this.lnkClearFilter.TabStop = true;
			this.lnkClearFilter.Text = "Clear";
			this.lnkClearFilter.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkClearFilter_LinkClicked);
			// 
			// FrmServersFilter
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(420, 438);
			this.Controls.Add(this.lnkClearFilter);
			this.Controls.Add(this.lnkRemoveFilter);
			this.Controls.Add(this.lnkAddFilter);
			this.Controls.Add(this.cboFilters);
			this.Controls.Add(this.lnkResetAll);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.btnSet);
			this.Controls.Add(this.groupBox7);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "FrmServersFilter";
			this.ShowInTaskbar = false;
			this.Text = "Servers filter";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.FrmServersFilter_Load);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numMinAmountOfServerSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numMinAmountOfRacers)).EndInit();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code

        #region Filter managment
        private bool _filterChanged = false;
        private bool _localFilterChange = false;
		private RFactorServerInfoFilter _editingFilter = null;
        private RFactorServerInfoFilter _defaultFilter = null;
        private bool _localFiltersSelectedIndexChanged = false;

        private void setFilterChanged() {
            if (_localFilterChange == false) {
                _filterChanged = true;
                btnSet.Enabled = true;
            }
        }

        private void btnSet_Click(object sender, System.EventArgs e) {
            saveFilter(false);
            setEditingFilterAsActive();
        }

		private void setEditingFilterAsActive() {
			btnSet.Enabled = false;
            _filters.ActiveFilter = _editingFilter;
        }

        private void setEditingFilter(RFactorServerInfoFilter filter, bool save, bool queryUserForSave) {
            if (_editingFilter != filter) {
                if (_filterChanged && save != false) {
                    _filterChanged = false;
                    saveFilter(queryUserForSave);
                } else if (_filterChanged) {
                    _filterChanged = false;
                }

                _editingFilter = filter;
                dataToUi();
                _localFiltersSelectedIndexChanged = true;
                cboFilters.SelectedItem = filter;
                _localFiltersSelectedIndexChanged = false;
            }
        }

        private void lnkServerNameReset_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            txtServerName.Text = "";
        }

        private void txtServerName_TextChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void lnkTrackReset_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            chkTracks.Checked = false;
        }

        private void lnkResetOccupation_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            numMinAmountOfRacers.Value = 0;
            numMinAmountOfServerSize.Value = 0;
            chkFilterFullServers.Checked = false;
        }

        private void chkFilterFullServers_CheckedChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void numMinAmountOfRacers_ValueChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void numMinAmountOfServerSize_ValueChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkRulePrivate_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void lnkResetRules_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            chkPrivate.CheckState = CheckState.Indeterminate;
            chkRacecast.CheckState = CheckState.Indeterminate;
        }

        private void FrmServersFilter_Load(object sender, System.EventArgs e) {
            panel2.AutoScroll = true;
        }

        private void lnkResetAll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            txtServerName.Text = "";
            chkTracks.Checked = false;
            chkMod.Checked = false;
            chkCarClasses.Checked = false;
            numMinAmountOfRacers.Value = 0;
            numMinAmountOfServerSize.Value = 0;
            chkFilterFullServers.Checked = false;
            chkPrivate.CheckState = CheckState.Indeterminate;
            chkRacecast.CheckState = CheckState.Indeterminate;

            setAidsCheckState(CheckState.Indeterminate);
        }

        private void chkTracks_CheckedChanged(object sender, System.EventArgs e) {
            setFilterChanged();
            lstTracks.Enabled = chkTracks.Checked;
        }

        private void chkCarClasses_CheckedChanged(object sender, System.EventArgs e) {
            setFilterChanged();
            lstCarClasses.Enabled = chkCarClasses.Checked;
        }

        private void lstTracks_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e) {
            setFilterChanged();
        }

        private void lstCarClasses_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e) {
            setFilterChanged();
        }

        private void lnkResetCars_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            chkCarClasses.Checked = false;
        }

        private void menuItemSelectAllTracks_Click(object sender, System.EventArgs e) {
            for(int i = 0; i < lstTracks.Items.Count; i++) {
                lstTracks.SetItemChecked(i, true);
            }
        }

        private void menuItemUnselectAllTracks_Click(object sender, System.EventArgs e) {
            for(int i = 0; i < lstTracks.Items.Count; i++) {
                lstTracks.SetItemChecked(i, false);
            }
        }

        private void menuItemFilterNewTracksByDefault_Click(object sender, System.EventArgs e) {
            menuItemFilterNewTracksByDefault.Checked = !menuItemFilterNewTracksByDefault.Checked;
            setFilterChanged();
        }

        private void menuItemSelectAllCarClasses_Click(object sender, System.EventArgs e) {
            for(int i = 0; i < lstCarClasses.Items.Count; i++) {
                lstCarClasses.SetItemChecked(i, true);
            }
        }

        private void menuItemUnselectAllCarClasses_Click(object sender, System.EventArgs e) {
            for(int i = 0; i < lstCarClasses.Items.Count; i++) {
                lstCarClasses.SetItemChecked(i, false);
            }
        }

        private void menuItemFilterNewCarClassesByDefault_Click(object sender, System.EventArgs e) {
            menuItemFilterNewCarClassesByDefault.Checked = !menuItemFilterNewCarClassesByDefault.Checked;
            setFilterChanged();
        }

        private void chkRacecast_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void lnkResetMods_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            chkMod.Checked = false;
        }

        private void chkMod_CheckedChanged(object sender, System.EventArgs e) {
            setFilterChanged();
            lstMods.Enabled = chkMod.Checked;
        }

        private void lstMods_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e) {
            setFilterChanged();
        }

        private void menuItemSelectAllMods_Click(object sender, System.EventArgs e) {
            for(int i = 0; i < lstMods.Items.Count; i++) {
                lstMods.SetItemChecked(i, true);
            }
        }

        private void menuItemUnselectAllMods_Click(object sender, System.EventArgs e) {
            for(int i = 0; i < lstMods.Items.Count; i++) {
                lstMods.SetItemChecked(i, false);
            }
        }

        private void menuItemFilterNewModsByDefault_Click(object sender, System.EventArgs e) {
            menuItemFilterNewModsByDefault.Checked = !menuItemFilterNewModsByDefault.Checked;
            setFilterChanged();
	    }

        private void cboFilters_SelectedIndexChanged(object sender, System.EventArgs e) {
            if (!_localFiltersSelectedIndexChanged && cboFilters.SelectedItem.GetType() == typeof(RFactorServerInfoFilter)) {
		        saveFilter(true);
                setEditingFilter((RFactorServerInfoFilter)cboFilters.SelectedItem, true, true);
                setEditingFilterAsActive();
			}
        }

		private bool saveFilter(bool queryUser) {
            if (_editingFilter != null && _filterChanged) {
                _filterChanged = false;
				bool save = true;
				if (queryUser) {
				    DialogResult ret = MessageBox.Show(this, "Save the current filter?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (ret != DialogResult.Yes) {
                        save = false;
                    }
                }
                if (save) {
					uiToData();
			        return true;
				} else {
					return false;
				}
            }
			return true;
		}

		private void lnkAddFilter_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			saveFilter(true);
			ArrayList taken = new ArrayList();
			foreach (RFactorServerInfoFilter filter in _filters.GetFilters()) {
				taken.Add(filter.Name);
			}
			FrmFilterName frmF = new FrmFilterName(taken);
			DialogResult ret = frmF.ShowDialog(this);
			if (ret == DialogResult.OK) {
				RFactorServerInfoFilter filter = new RFactorServerInfoFilter(frmF.FilterName);
				_filters.AddFilter(filter);
				cboFilters.Items.Add(filter);
                setEditingFilter(filter, true, true);
			} else {
                dataToUi();
            }
			frmF.Dispose();
        }

        private void lnkRemoveFilter_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            if (_editingFilter != null) {
                int i = cboFilters.SelectedIndex;
                if (i != -1) {
                    if (cboFilters.Items.Count == i + 1) {
                        i--;
                    }
                    RFactorServerInfoFilter newFilter = null;
                    _localFiltersSelectedIndexChanged = true;
                    if (_defaultFilter == _editingFilter) {
                        _defaultFilter = null;
                    }
                    _filters.RemoveFilter(_editingFilter);
				    cboFilters.Items.Remove(cboFilters.SelectedItem);
                    if (i >= 0) {
                        newFilter = (RFactorServerInfoFilter)cboFilters.Items[i];
                    }
                    if (newFilter == null) {
                        newFilter = new RFactorServerInfoFilter(defaultFilterName);
                        _defaultFilter = newFilter;
					    cboFilters.Items.Add(newFilter);
                        _filters.AddFilter(newFilter);
                    }
                    setEditingFilter(newFilter, false, false);
                    setEditingFilterAsActive();
                    _localFiltersSelectedIndexChanged = false;
                }
            }
		}

		private void lnkClearFilter_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            if (_defaultFilter == null) {
                _defaultFilter = new RFactorServerInfoFilter(defaultFilterName);
                _filters.AddFilter(_defaultFilter);
                cboFilters.Items.Add(_defaultFilter);
                setEditingFilter(_defaultFilter, true, true);
                setEditingFilterAsActive();
            } else {
                _defaultFilter.SetDefaults();
                if (_editingFilter != _defaultFilter) {
                    setEditingFilter(_defaultFilter, true, true);
                } else {
                    dataToUi();
                }
                setEditingFilterAsActive();
            }
            _filterChanged = false;
        }
        #endregion

        private void lnkResetAids_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            setAidsCheckState(CheckState.Indeterminate);
        }

        private void chkAidTractionControl_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkAidAntiLockBraking_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkAidStabilityControl_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkAidAutoShifting_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkAidAutoClutch_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkAidInvulnerability_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkAidSteeringHelp_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkAidBrakingHelp_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkAidAutoPitStop_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkAidOppositeLock_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void chkAidSpinRecovery_CheckStateChanged(object sender, System.EventArgs e) {
            setFilterChanged();
        }

        private void setAidsCheckState(System.Windows.Forms.CheckState checkState) {
            chkAidAntiLockBraking.CheckState = checkState;
            chkAidAutoClutch.CheckState = checkState;
            chkAidAutoPitStop.CheckState = checkState;
            chkAidAutoShifting.CheckState = checkState;
            chkAidBrakingHelp.CheckState = checkState;
            chkAidInvulnerability.CheckState = checkState;
            chkAidOppositeLock.CheckState = checkState;
            chkAidSpinRecovery.CheckState = checkState;
            chkAidStabilityControl.CheckState = checkState;
            chkAidSteeringHelp.CheckState = checkState;
            chkAidTractionControl.CheckState = checkState;
        }

        private void lnkNoneAids_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            setAidsCheckState(CheckState.Unchecked);
        }

        private void lnkAllAids_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {

            setAidsCheckState(CheckState.Checked);
        }

        
    }
}
