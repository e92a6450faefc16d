/*
 * A Windows Forms window that lists the buddies an RFactorUtil reports, with name, online and
 * server columns, and keeps the rows current through that object's events. Initialise must be
 * called after construction: it stores the module and util, attaches handlers, sets the Refresh
 * link and fills the list through syncBuddiesList. A Hashtable maps each buddy object to its
 * ListViewItem so handlers can update a row directly, while each row's Tag points back to its
 * buddy for the join and server-info links. Fetch start and end events disable and re-enable
 * Refresh, report failed refreshes and update the title and links.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace syneRia.Modules.RFactorUtil.Gui
{
	public class FrmBuddies : Form
	{
		private syneRia.Modules.RFactorUtil.Gui.Controls.ListViewRFactorBuddyInfo lstBuddies;
		private System.Windows.Forms.ColumnHeader chName;
		private System.Windows.Forms.ColumnHeader chIsOnline;
		private System.Windows.Forms.ColumnHeader chServer;
		private System.Windows.Forms.LinkLabel lnkServerInfo;
		private System.Windows.Forms.LinkLabel lnkJoinServer;
		private System.Windows.Forms.LinkLabel lnkConfigureBuddies;
		private System.Windows.Forms.LinkLabel lnkRefresh;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Keys are buddy objects and values are their ListViewItems; lookups rely on the buddy
		/// type's own equality, and every add or remove here is paired with the same change to
		/// lstBuddies.Items.
		/// </summary>
		private Hashtable _displayedBuddies;

        private RFactorUtil _rFactorUtil = null;
        private RFactorUtilModule _rFactorUtilModule = null;
        /// <summary>
        /// These delegates are kept in fields so FrmBuddies_Closed detaches the same instances that
        /// Initialise attached.
        /// </summary>
        private RFactorBuddyInfoEventHandler _rFactorBuddyInfoAddedEventHandler = null;
        private RFactorBuddyInfoEventHandler _rFactorBuddyInfoRemovedEventHandler = null;
        private RFactorBuddyInfoEventHandler _rFactorBuddyInfoNameChangedEventHandler = null;
        private RFactorBuddyInfoEventHandler _rFactorBuddyInfoOnlineStatusChangedEventHandler = null;
        private RFactorBuddyInfoEventHandler _rFactorBuddyInfoServerChangedEventHandler = null;
        private EventHandler _raceListFetchStartedEventHandler = null;
        private RaceListFetchEndedEventHandler _raceListFetchEndedEventHandler = null;

        /// <summary>
        /// Set only by a Refresh link click and cleared at the next RaceListFetchEnded, so a failed
        /// fetch this form did not start shows no message box.
        /// </summary>
        private bool _refreshRequested = false;

		/// <summary>
		/// Only list and link events are wired here; the util events are attached in Initialise,
		/// which must run before the links are used because their handlers dereference
		/// _rFactorUtil.
		/// </summary>
		public FrmBuddies()
		{
			InitializeComponent();

			_displayedBuddies = new Hashtable();

			// Register events.
			lstBuddies.SelectedIndexChanged += new EventHandler(this.lstBuddies_SelectedIndexChanged);
			this.lnkJoinServer.Click += new EventHandler(lnkJoinServer_Click);
			this.lnkServerInfo.Click += new EventHandler(lnkServerInfo_Click);
		}

		public void Initialise(RFactorUtilModule rFactorUtilModule, RFactorUtil rFactorUtil)
		{
			_rFactorUtil = rFactorUtil;
			_rFactorUtilModule = rFactorUtilModule;

			// Build event handlers.
			_rFactorBuddyInfoAddedEventHandler = new RFactorBuddyInfoEventHandler(this._rFactorUtil_RFactorBuddyAdded);
			_rFactorBuddyInfoRemovedEventHandler = new RFactorBuddyInfoEventHandler(this._rFactorUtil_RFactorBuddyRemoved);
			_rFactorBuddyInfoNameChangedEventHandler = new RFactorBuddyInfoEventHandler(this._rFactorUtil_RFactorBuddyNameChanged);
			_rFactorBuddyInfoOnlineStatusChangedEventHandler = new RFactorBuddyInfoEventHandler(this._rFactorUtil_RFactorBuddyOnlineStatusChanged);
			_rFactorBuddyInfoServerChangedEventHandler = new RFactorBuddyInfoEventHandler(this._rFactorUtil_RFactorBuddyInfoServerChanged);
            _raceListFetchStartedEventHandler = new EventHandler(this._rFactorUtil_RaceListFetchStarted);
            _raceListFetchEndedEventHandler = new RaceListFetchEndedEventHandler(this._rFactorUtil_RaceListFetchEnded);

			_rFactorUtil.RFactorBuddyInfoAdded += _rFactorBuddyInfoAddedEventHandler;
			_rFactorUtil.RFactorBuddyInfoRemoved += _rFactorBuddyInfoRemovedEventHandler;
			_rFactorUtil.RFactorBuddyInfoNameChanged += _rFactorBuddyInfoNameChangedEventHandler;
			_rFactorUtil.RFactorBuddyInfoOnlineStatusChanged += _rFactorBuddyInfoOnlineStatusChangedEventHandler;
			_rFactorUtil.RFactorBuddyInfoServerChanged += _rFactorBuddyInfoServerChangedEventHandler;
            _rFactorUtil.RaceListFetchStarted += _raceListFetchStartedEventHandler;
            _rFactorUtil.RaceListFetchEnded += _raceListFetchEndedEventHandler;

            // Adjust button states.
            this.lnkRefresh.Enabled = !_rFactorUtil.FetchingRaceList;

			// Set form icon.
			this.Icon = rFactorUtilModule.IconRFactor;

			// Sync buddy list.
			syncBuddiesList();

			refreshFormTitle();
		}

		/// <summary>
		/// Reconciles the rows with GetBuddyInfos: known buddies get their text rewritten, unknown
		/// ones get new rows, and displayed buddies not returned are removed. For example, with A
		/// and B shown and B and C returned, B is updated, C is added and A is removed.
		/// </summary>
		private void syncBuddiesList()
		{
			RFactorBuddyInfo[] buddyInfos = _rFactorUtil.GetBuddyInfos();
			// The keys are copied because the second loop removes entries from _displayedBuddies,
			// which cannot change while its own Keys collection is being enumerated.
			ArrayList buddiesToCheck = new ArrayList(_displayedBuddies.Keys);
			
			foreach(RFactorBuddyInfo buddyInfo in buddyInfos)
			{
				if(_displayedBuddies.ContainsKey(buddyInfo))
				{
					ListViewItem lvi = (ListViewItem) _displayedBuddies[buddyInfo];
					lvi.SubItems[0].Text = buddyInfo.DisplayName;
					lvi.SubItems[1].Text = buddyInfo.IsOnline ? "Yes" : "No";
					// Server column rule used throughout: the game name when a server object is
					// known, "<Unknown>" when online without one, and empty when offline.
					lvi.SubItems[2].Text = buddyInfo.Server == null ? (buddyInfo.IsOnline ? "<Unknown>" : "") : buddyInfo.Server.GameName;
				}
				else
				{
					ListViewItem lvi = new ListViewItem(new string[] { buddyInfo.DisplayName,
											   buddyInfo.IsOnline ? "Yes" : "No",
											   buddyInfo.Server == null ? (buddyInfo.IsOnline ? "<Unknown>" : "") : buddyInfo.Server.GameName });
					lvi.Tag = buddyInfo;
					lstBuddies.Items.Add(lvi);
					_displayedBuddies.Add(buddyInfo, lvi);
				}

				// Each returned buddy is struck off, so whatever remains afterwards is no longer
				// reported and gets its row removed; removing an absent item from an ArrayList
				// does nothing.
				buddiesToCheck.Remove(buddyInfo);
			}
			
			foreach(RFactorBuddyInfo buddyInfo in buddiesToCheck)
			{
				ListViewItem lvi = (ListViewItem) _displayedBuddies[buddyInfo];
				_displayedBuddies.Remove(buddyInfo);
				lstBuddies.Items.Remove(lvi);
			}
		}

		/// <summary>
		/// Does nothing before Initialise; DateTime.MinValue marks that the util has not yet
		/// completed a buddy update.
		/// </summary>
		private void refreshFormTitle()
		{
			if(_rFactorUtil != null)
			{
				if(_rFactorUtil.LastestBuddiesUpdateTime != DateTime.MinValue)
				{
					this.Text = "Buddies (latest update: " + _rFactorUtil.LastestBuddiesUpdateTime.ToLongTimeString() + ")";
					return;
				}
				
				this.Text = "Buddies (no update done yet)";
			}
		}

		private void lstBuddies_SelectedIndexChanged(object sender, EventArgs e)
		{
			refreshSelectedBuddyLinks();
		}

		private void refreshSelectedBuddyLinks()
		{
			// MultiSelect is off in the designer, so at most one index is selected; -1 stands for
			// no selection.
			int selectedIndex = (lstBuddies.SelectedIndices.Count == 0) ? -1 : lstBuddies.SelectedIndices[0];
			
			if(selectedIndex == -1)
			{
				lnkJoinServer.Enabled = false;
				lnkServerInfo.Enabled = false;
			}
			else
			{
				RFactorBuddyInfo rFactorBuddyInfo = (RFactorBuddyInfo) lstBuddies.Items[selectedIndex].Tag;

				// Enable or disable server info and join links.
				lnkServerInfo.Enabled = rFactorBuddyInfo.IsOnline && rFactorBuddyInfo.Server != null;
				lnkJoinServer.Enabled = rFactorBuddyInfo.IsOnline;
			}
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


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lstBuddies = new syneRia.Modules.RFactorUtil.Gui.Controls.ListViewRFactorBuddyInfo();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chIsOnline = new System.Windows.Forms.ColumnHeader();
            this.chServer = new System.Windows.Forms.ColumnHeader();
            this.lnkServerInfo = new System.Windows.Forms.LinkLabel();
            this.lnkJoinServer = new System.Windows.Forms.LinkLabel();
            this.lnkConfigureBuddies = new System.Windows.Forms.LinkLabel();
            this.lnkRefresh = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // lstBuddies
            // 
            this.lstBuddies.AllowColumnReorder = true;
            this.lstBuddies.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstBuddies.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chName,
            this.chIsOnline,
            this.chServer});
            this.lstBuddies.FullRowSelect = true;
            this.lstBuddies.HideSelection = false;
            this.lstBuddies.Location = new System.Drawing.Point(8, 8);
            this.lstBuddies.MultiSelect = false;
            this.lstBuddies.Name = "lstBuddies";
            this.lstBuddies.Size = new System.Drawing.Size(464, 288);
            this.lstBuddies.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lstBuddies.TabIndex = 0;
            this.lstBuddies.View = System.Windows.Forms.View.Details;
            // 
            // chName
            // 
            this.chName.Text = "Name";
            this.chName.Width = 120;
            // 
            // chIsOnline
            // 
            this.chIsOnline.Text = "Online";
            // 
            // chServer
            // 
            this.chServer.Text = "Server";
            this.chServer.Width = 280;
            // 
            // lnkServerInfo
            // 
            this.lnkServerInfo.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lnkServerInfo.Enabled = false;
            this.lnkServerInfo.Location = new System.Drawing.Point(168, 304);
            this.lnkServerInfo.Name = "lnkServerInfo";
            this.lnkServerInfo.Size = new System.Drawing.Size(64, 16);
            this.lnkServerInfo.TabIndex = 3;
            this.lnkServerInfo.TabStop = true;
            this.lnkServerInfo.Text = "Server info";
            // 
            // lnkJoinServer
            // 
            this.lnkJoinServer.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lnkJoinServer.Enabled = false;
            this.lnkJoinServer.Location = new System.Drawing.Point(104, 304);
            this.lnkJoinServer.Name = "lnkJoinServer";
            this.lnkJoinServer.Size = new System.Drawing.Size(64, 16);
            this.lnkJoinServer.TabIndex = 4;
            this.lnkJoinServer.TabStop = true;
            this.lnkJoinServer.Text = "Join server";
            // 
            // lnkConfigureBuddies
            // 
            this.lnkConfigureBuddies.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lnkConfigureBuddies.Location = new System.Drawing.Point(8, 304);
            this.lnkConfigureBuddies.Name = "lnkConfigureBuddies";
            this.lnkConfigureBuddies.Size = new System.Drawing.Size(96, 16);
            this.lnkConfigureBuddies.TabIndex = 5;
            this.lnkConfigureBuddies.TabStop = true;
            this.lnkConfigureBuddies.Text = "Configure buddies";
            this.lnkConfigureBuddies.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkConfigureBuddies_LinkClicked);
            // 
            // lnkRefresh
            // 
            this.lnkRefresh.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkRefresh.Location = new System.Drawing.Point(408, 304);
            this.lnkRefresh.Name = "lnkRefresh";
            this.lnkRefresh.Size = new System.Drawing.Size(64, 16);
            this.lnkRefresh.TabIndex = 6;
            this.lnkRefresh.TabStop = true;
            this.lnkRefresh.Text = "Refresh";
            this.lnkRefresh.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lnkRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRefresh_LinkClicked);
            // 
            // FrmBuddies
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(480, 331);
            this.Controls.Add(this.lnkRefresh);
            this.Controls.Add(this.lnkJoinServer);
            this.Controls.Add(this.lnkServerInfo);
            this.Controls.Add(this.lstBuddies);
            this.Controls.Add(this.lnkConfigureBuddies);
            this.Name = "FrmBuddies";
            this.Text = "Buddies";
            this.Closed += new System.EventHandler(this.FrmBuddies_Closed);
            this.ResumeLayout(false);
        }
		#endregion

		/// <summary>
		/// Prefers the buddy's server object and otherwise joins by IP and port when the IP is
		/// non-null and the port positive; an offline buddy, or one with neither, leads to no call.
		/// </summary>
		private void lnkJoinServer_Click(object sender, EventArgs e)
		{
			int selectedIndex = (lstBuddies.SelectedIndices.Count == 0) ? -1 : lstBuddies.SelectedIndices[0];
			
			if(selectedIndex != -1)
			{
				RFactorBuddyInfo rFactorBuddyInfo = (RFactorBuddyInfo) lstBuddies.Items[selectedIndex].Tag;
				if(rFactorBuddyInfo.IsOnline)
				{
					if(rFactorBuddyInfo.Server != null)
					{
						_rFactorUtil.JoinServer(rFactorBuddyInfo.Server);
					}
					else if(
						rFactorBuddyInfo.ServerIp != null && 
						rFactorBuddyInfo.ServerPort > 0)
					{
						_rFactorUtil.JoinServer(rFactorBuddyInfo.ServerIp, rFactorBuddyInfo.ServerPort);
					}
				}
			}
		}

		private void lnkServerInfo_Click(object sender, EventArgs e)
		{
			int selectedIndex = (lstBuddies.SelectedIndices.Count == 0) ? -1 : lstBuddies.SelectedIndices[0];
			
			if(selectedIndex != -1)
			{
				RFactorBuddyInfo rFactorBuddyInfo = (RFactorBuddyInfo) lstBuddies.Items[selectedIndex].Tag;
				if(rFactorBuddyInfo.Server != null)
				{
					// Each click opens a separate modeless window for that buddy's server.
					FrmServer serverFrm = new FrmServer();
					serverFrm.Initialise(_rFactorUtilModule, rFactorBuddyInfo.Server, _rFactorUtil);
					serverFrm.Show();
				}
			}
		}

		/// <summary>
		/// Ignores a buddy already shown, so a repeated add event creates no duplicate row; the
		/// Sort call re-orders the rows after the insert.
		/// </summary>
		private void _rFactorUtil_RFactorBuddyAdded(object sender, RFactorBuddyInfoEventArgs e)
		{
			if(!_displayedBuddies.ContainsKey(e.Buddy))
			{
				ListViewItem lvi = new ListViewItem(new string[] { e.Buddy.DisplayName,
																 e.Buddy.IsOnline ? "Yes" : "No",
																 e.Buddy.Server == null ? (e.Buddy.IsOnline ? "<Unknown>" : "") : e.Buddy.Server.GameName });
				lvi.Tag = e.Buddy;
				lstBuddies.Items.Add(lvi);
				_displayedBuddies.Add(e.Buddy, lvi);

				lstBuddies.Sort();
			}
		}

		private void _rFactorUtil_RFactorBuddyRemoved(object sender, RFactorBuddyInfoEventArgs e)
		{
			if(_displayedBuddies.ContainsKey(e.Buddy))
			{
				ListViewItem lvi = (ListViewItem) _displayedBuddies[e.Buddy];
				_displayedBuddies.Remove(e.Buddy);
				lstBuddies.Items.Remove(lvi);
			}
		}

		/// <summary>
		/// Only the name column changes, and resorting keeps the ascending order set in the
		/// designer after the text changes.
		/// </summary>
		private void _rFactorUtil_RFactorBuddyNameChanged(object sender, RFactorBuddyInfoEventArgs e)
		{
			if(_displayedBuddies.ContainsKey(e.Buddy))
			{
				ListViewItem lvi = (ListViewItem) _displayedBuddies[e.Buddy];
				lvi.SubItems[0].Text = e.Buddy.DisplayName;

				lstBuddies.Sort();
			}
		}

		/// <summary>
		/// Updates the server column as well, since its text depends on IsOnline: going offline
		/// with no server clears it, and coming online without one shows "&lt;Unknown&gt;".
		/// </summary>
		private void _rFactorUtil_RFactorBuddyOnlineStatusChanged(object sender, RFactorBuddyInfoEventArgs e)
		{
			if(_displayedBuddies.ContainsKey(e.Buddy))
			{
				ListViewItem lvi = (ListViewItem) _displayedBuddies[e.Buddy];
				
				lvi.SubItems[1].Text = e.Buddy.IsOnline ? "Yes" : "No";
				lvi.SubItems[2].Text = e.Buddy.Server == null ? (e.Buddy.IsOnline ? "<Unknown>" : "") : e.Buddy.Server.GameName;

				lstBuddies.Sort();
			}
		}

		/// <summary>
		/// Identical to the online-status handler, so a server change also refreshes the online
		/// column.
		/// </summary>
		private void _rFactorUtil_RFactorBuddyInfoServerChanged(object sender, RFactorBuddyInfoEventArgs e)
		{
			if(_displayedBuddies.ContainsKey(e.Buddy))
			{
				ListViewItem lvi = (ListViewItem) _displayedBuddies[e.Buddy];
				
				lvi.SubItems[1].Text = e.Buddy.IsOnline ? "Yes" : "No";
				lvi.SubItems[2].Text = e.Buddy.Server == null ? (e.Buddy.IsOnline ? "<Unknown>" : "") : e.Buddy.Server.GameName;

				lstBuddies.Sort();
			}
		}

		private void lnkConfigureBuddies_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			_rFactorUtilModule.ShowConfigurationPanel();
		}

		/// <summary>
		/// Before Initialise the click does nothing; otherwise the flag is set before Refresh is
		/// called, so it is already true when RaceListFetchEnded fires.
		/// </summary>
		private void lnkRefresh_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
	
            if(_rFactorUtil != null)
            {
                _refreshRequested = true;
                _rFactorUtil.Refresh();
            }

		}

		private void _rFactorUtil_RaceListFetchStarted(object sender, EventArgs e)
		{
			this.lnkRefresh.Enabled = false;
		}

		/// <summary>
		/// Shows the error only for refreshes this form requested; on success the title and links
		/// are redone because the selected buddy's status may have changed. The flag is cleared and
		/// Refresh re-enabled on both outcomes.
		/// </summary>
		private void _rFactorUtil_RaceListFetchEnded(object sender, RaceListFetchEndedEventArgs e)
		{
			if(_refreshRequested && !e.BuddiesListUpdateSuccesfull)
			{
				MessageBox.Show(this, "An error occured when trying to refresh the buddy list. Error message: " + e.BuddiesListUpdateException.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			if(e.BuddiesListUpdateSuccesfull)
			{
				refreshFormTitle();
				refreshSelectedBuddyLinks();
			}

			_refreshRequested = false;
			this.lnkRefresh.Enabled = true;
		}

		/// <summary>
		/// Detaches all seven util handlers so the util no longer calls into this form once it is
		/// closed.
		/// </summary>
		private void FrmBuddies_Closed(object sender, EventArgs e)
		{
			// Unregister event handlers.
			_rFactorUtil.RFactorBuddyInfoAdded -= _rFactorBuddyInfoAddedEventHandler;
			_rFactorUtil.RFactorBuddyInfoRemoved -= _rFactorBuddyInfoRemovedEventHandler;
			_rFactorUtil.RFactorBuddyInfoNameChanged -= _rFactorBuddyInfoNameChangedEventHandler;
			_rFactorUtil.RFactorBuddyInfoOnlineStatusChanged -= _rFactorBuddyInfoOnlineStatusChangedEventHandler;
			_rFactorUtil.RFactorBuddyInfoServerChanged -= _rFactorBuddyInfoServerChangedEventHandler;
            _rFactorUtil.RaceListFetchStarted -= _raceListFetchStartedEventHandler;
            _rFactorUtil.RaceListFetchEnded -= _raceListFetchEndedEventHandler;
		}
	}
}
