/*
 * Keeps a list view of the buddies known to an LfsUtil instance, showing name, online state and
 * server. From it the user can open a buddy's profile, inspect or join a buddy's server, configure
 * buddies or start a refresh. The constructor only wires control events, so Initialise must follow
 * it: that call stores the LfsUtil and module, subscribes to LfsUtil's buddy and race-list events,
 * and fills the list. A Hashtable from each buddy object to its ListViewItem lets the event
 * handlers update single rows in place. Closing the form removes the same stored delegates from
 * LfsUtil's events.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using syneRia.Modules.LfsUtil.Gui.Controls;

namespace syneRia.Modules.LfsUtil.Gui
{
	/// <summary>
	/// Shows the buddies with their online status and server.
	/// </summary>
	public class FrmBuddies : System.Windows.Forms.Form
	{
		private syneRia.Modules.LfsUtil.Gui.Controls.ListViewLfsBuddyInfo lstBuddies;
		private System.Windows.Forms.ColumnHeader chName;
		private System.Windows.Forms.ColumnHeader chIsOnline;
		private System.Windows.Forms.ColumnHeader chServer;
		private System.Windows.Forms.LinkLabel lnkProfile;
		private System.Windows.Forms.LinkLabel lnkServerInfo;
		private System.Windows.Forms.LinkLabel lnkJoinServer;
		private System.Windows.Forms.LinkLabel lnkConfigureBuddies;
		private System.Windows.Forms.LinkLabel lnkRefresh;

 	
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Null until Initialise is called; the refresh, join, title and close paths check _lfsUtil
		/// for null before using it.
		/// </summary>
		private LfsUtil _lfsUtil = null;
		private LfsUtilModule _lfsUtilModule = null;
		/// <summary>
		/// Maps each displayed LfsBuddyInfo to its ListViewItem, and each item's Tag points back to
		/// the buddy; map entries and rows are always added and removed together.
		/// </summary>
		private Hashtable _displayedBuddies;
		/// <summary>
		/// The delegates are kept in fields so FrmBuddies_Closed can remove exactly the instances
		/// Initialise added.
		/// </summary>
		private LfsBuddyInfoEventHandler _lfsBuddyInfoAddedEventHandler;
		private LfsBuddyInfoEventHandler _lfsBuddyInfoRemovedEventHandler;
		private LfsBuddyInfoEventHandler _lfsBuddyInfoNameChangedEventHandler;
		private LfsBuddyInfoEventHandler _lfsBuddyInfoOnlineStatusChangedEventHandler;
		private EventHandler _racelistFetchStartedEventHandler;
		private RaceListFetchEndedEventHandler _raceListFetchEndedEventHandler;

		/// <summary>
		/// Set only when the user clicks Refresh, so a failed fetch shows an error box for that
		/// refresh but not for fetches not started from this link; cleared at the end of every
		/// fetch.
		/// </summary>
		private bool _refreshRequested = false;

		public FrmBuddies()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Additional constructor code
			//

			_displayedBuddies = new Hashtable();

			// A selection change re-evaluates which of the profile, server-info and join links are
			// enabled.
			lstBuddies.SelectedIndexChanged +=new EventHandler(lstBuddies_SelectedIndexChanged);

			this.lnkJoinServer.Click +=new EventHandler(lnkJoinServer_Click);
			this.lnkServerInfo.Click +=new EventHandler(lnkServerInfo_Click);
			this.lnkProfile.Click +=new EventHandler(lnkProfile_Click);

			// Unsubscribing on Closed stops LfsUtil's events from invoking handlers on a closed
			// form and drops the references those events hold to it.
			this.Closed +=new EventHandler(FrmBuddies_Closed);

		}

		#region Initialise
		public void Initialise(LfsUtilModule lfsUtilModule, LfsUtil lfsUtil)
		{
			_lfsUtil = lfsUtil;
			_lfsUtilModule = lfsUtilModule;
			_lfsBuddyInfoAddedEventHandler = new LfsBuddyInfoEventHandler(_lfsUtil_LfsBuddyAdded);
			_lfsBuddyInfoRemovedEventHandler = new LfsBuddyInfoEventHandler(_lfsUtil_LfsBuddyRemoved);
			_lfsBuddyInfoNameChangedEventHandler = new LfsBuddyInfoEventHandler(_lfsUtil_LfsBuddyNameChanged);
			_lfsBuddyInfoOnlineStatusChangedEventHandler = new LfsBuddyInfoEventHandler(_lfsUtil_LfsBuddyOnlineStatusChanged);
			_racelistFetchStartedEventHandler = new EventHandler(_lfsUtil_RaceListFetchStarted);
			_raceListFetchEndedEventHandler = new RaceListFetchEndedEventHandler(_lfsUtil_RaceListFetchEnded);

			_lfsUtil.LfsBuddyInfoAdded += _lfsBuddyInfoAddedEventHandler;
			_lfsUtil.LfsBuddyInfoRemoved += _lfsBuddyInfoRemovedEventHandler;
			_lfsUtil.LfsBuddyInfoNameChanged += _lfsBuddyInfoNameChangedEventHandler;
			_lfsUtil.LfsBuddyInfoOnlineStatusChanged += _lfsBuddyInfoOnlineStatusChangedEventHandler;
			_lfsUtil.RaceListFetchStarted += _racelistFetchStartedEventHandler;
			_lfsUtil.RaceListFetchEnded += _raceListFetchEndedEventHandler;

			this.Icon = lfsUtilModule.IconLfs;
			
			// Fills the list once from the current buddy set; after this the subscribed events
			// keep individual rows current.
			syncBuddiesList();
			refreshFormTitle();
		}
		#endregion

		/// <summary>
		/// Reconciles the rows with the buddies LfsUtil reports: existing rows are updated, new
		/// buddies get rows, and rows whose buddy is no longer reported are dropped. Example: shown
		/// {A, B}, reported {B, C} gives B updated, C added, A removed.
		/// </summary>
		private void syncBuddiesList()
		{
			LfsBuddyInfo[] buddyInfos = _lfsUtil.GetBuddyInfos();
			// Starts as a copy of every displayed buddy; each buddy still reported is struck off
			// below, so whatever remains has disappeared.
			ArrayList itemsToDelete = new ArrayList(_displayedBuddies.Keys);

			foreach(LfsBuddyInfo buddy in buddyInfos)
			{
				if(_displayedBuddies.ContainsKey(buddy))
				{
					// Buddy already displayed, just update
					ListViewItem item = (ListViewItem)_displayedBuddies[buddy];
					// Subitem indexes 0, 1 and 2 follow the Name, Online and Server column order
					// set up in InitializeComponent. A buddy with no server gets an empty cell;
					// otherwise the cell holds the server name with colour codes stripped and
					// trimmed.
					item.SubItems[0].Text = buddy.DisplayName;
					item.SubItems[1].Text = buddy.IsOnline ? "Yes" : "No";
					item.SubItems[2].Text = buddy.Server == null ? "" : LfsCommon.stripColorCodes(buddy.Server.Name).Trim();
				}
				else
				{
					// Buddy not yet displayed, create and add to list
					ListViewItem item = new ListViewItem(new string[] {
						buddy.DisplayName,
						buddy.IsOnline?"Yes":"No",
						buddy.Server == null ? "" : LfsCommon.stripColorCodes(buddy.Server.Name).Trim()});
					item.Tag = buddy;
					lstBuddies.Items.Add(item);
					_displayedBuddies.Add(buddy, item);
				}
				// ArrayList.Remove ignores an item it does not hold, so newly added buddies pass
				// through here without effect.
				itemsToDelete.Remove(buddy);
			}

			// Each leftover buddy loses both its map entry and its row.
			foreach(LfsBuddyInfo buddyToDelete in itemsToDelete)
			{
				ListViewItem itemToDelete = (ListViewItem)_displayedBuddies[buddyToDelete];
				_displayedBuddies.Remove(buddyToDelete);
				lstBuddies.Items.Remove(itemToDelete);
			}
		}
		
		/// <summary>
		/// A LatestUpdateTime equal to DateTime.MinValue is taken to mean no update has finished
		/// yet; otherwise the time is shown as a long time string. Before Initialise the title is
		/// left unchanged.
		/// </summary>
		private void refreshFormTitle()
		{
			if(_lfsUtil != null)
			{
				if(_lfsUtil.LatestUpdateTime != DateTime.MinValue)
				{
					Text = "Buddies (latest update: " + _lfsUtil.LatestUpdateTime.ToLongTimeString() + ")";
				}
				else
				{
					Text = "Buddies (no update done yet)";
				}
			}
		}

		private void lstBuddies_SelectedIndexChanged(object sender, EventArgs e)
		{
			refreshSelectedBuddyLinks();
		}

		private void refreshSelectedBuddyLinks()
		{
			// MultiSelect is false, so at most one index is selected; -1 stands for no selection.
			int selectedIndex = lstBuddies.SelectedIndices.Count > 0 ? lstBuddies.SelectedIndices[0] : -1;
			if(selectedIndex == -1)
			{
				// Disable all links
				lnkJoinServer.Enabled = false;
				lnkProfile.Enabled = false;
				lnkServerInfo.Enabled = false;
			}
			else
			{
				// Enable buddy profile link
                lnkProfile.Enabled = true;
				// A profile can be opened for any selected buddy, but server info and join follow
				// IsOnline.
				LfsBuddyInfo selectedBuddy = (LfsBuddyInfo)lstBuddies.Items[selectedIndex].Tag;
				lnkServerInfo.Enabled = (selectedBuddy.IsOnline);
				lnkJoinServer.Enabled = (selectedBuddy.IsOnline);
			}
		}

		#region Dispose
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
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.lstBuddies = new Gui.Controls.ListViewLfsBuddyInfo();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chIsOnline = new System.Windows.Forms.ColumnHeader();
			this.chServer = new System.Windows.Forms.ColumnHeader();
			this.lnkProfile = new System.Windows.Forms.LinkLabel();
			this.lnkServerInfo = new System.Windows.Forms.LinkLabel();
			this.lnkJoinServer = new System.Windows.Forms.LinkLabel();
			this.lnkConfigureBuddies = new System.Windows.Forms.LinkLabel();
			this.lnkRefresh = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// lstBuddies
			// 
			this.lstBuddies.AllowColumnReorder = true;
			this.lstBuddies.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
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
			// lnkProfile
			// 
			this.lnkProfile.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.lnkProfile.Enabled = false;
			this.lnkProfile.Location = new System.Drawing.Point(104, 304);
			this.lnkProfile.Name = "lnkProfile";
			this.lnkProfile.Size = new System.Drawing.Size(104, 16);
			this.lnkProfile.TabIndex = 2;
			this.lnkProfile.TabStop = true;
			this.lnkProfile.Text = "Profile at LFSWorld";
			// 
			// lnkServerInfo
			// 
			this.lnkServerInfo.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.lnkServerInfo.Enabled = false;
			this.lnkServerInfo.Location = new System.Drawing.Point(272, 304);
			this.lnkServerInfo.Name = "lnkServerInfo";
			this.lnkServerInfo.Size = new System.Drawing.Size(64, 16);
			this.lnkServerInfo.TabIndex = 3;
			this.lnkServerInfo.TabStop = true;
			this.lnkServerInfo.Text = "Server info";
			// 
			// lnkJoinServer
			// 
			this.lnkJoinServer.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.lnkJoinServer.Enabled = false;
			this.lnkJoinServer.Location = new System.Drawing.Point(208, 304);
			this.lnkJoinServer.Name = "lnkJoinServer";
			this.lnkJoinServer.Size = new System.Drawing.Size(64, 16);
			this.lnkJoinServer.TabIndex = 4;
			this.lnkJoinServer.TabStop = true;
			this.lnkJoinServer.Text = "Join server";
			// 
			// lnkConfigureBuddies
			// 
			this.lnkConfigureBuddies.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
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
			this.lnkRefresh.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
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
			this.Controls.Add(this.lnkProfile);
			this.Controls.Add(this.lstBuddies);
			this.Controls.Add(this.lnkConfigureBuddies);
			this.Name = "FrmBuddies";
			this.Text = "Buddies";
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Does nothing when no row is selected, when the buddy has no Server, or before
		/// Initialise.
		/// </summary>
		private void lnkJoinServer_Click(object sender, EventArgs e)
		{
			int selectedIndex = lstBuddies.SelectedIndices.Count > 0 ? lstBuddies.SelectedIndices[0] : -1;
			if(selectedIndex != -1)
			{
				LfsBuddyInfo selectedBuddy = (LfsBuddyInfo)lstBuddies.Items[selectedIndex].Tag;
				if(selectedBuddy.Server != null && _lfsUtil!=null)
				{
					_lfsUtil.JoinServer(selectedBuddy.Server);
				}
			}
		}

		private void lnkServerInfo_Click(object sender, EventArgs e)
		{
			int selectedIndex = lstBuddies.SelectedIndices.Count > 0 ? lstBuddies.SelectedIndices[0] : -1;
			if(selectedIndex != -1)
			{				
				LfsBuddyInfo selectedBuddy = (LfsBuddyInfo)lstBuddies.Items[selectedIndex].Tag;
				if(selectedBuddy.Server != null)
				{
					// Opens a separate FrmServer window for the selected buddy's server; each
					// click creates a new one.
					FrmServer frm = new FrmServer();
					frm.Initialise(_lfsUtilModule, selectedBuddy.Server, _lfsUtil);
					frm.Show();

				}
			}
		}
		
		private void lnkProfile_Click(object sender, EventArgs e)
		{
			int selectedIndex = lstBuddies.SelectedIndices.Count > 0 ? lstBuddies.SelectedIndices[0] : -1;
			if(selectedIndex != -1)
			{
				LfsBuddyInfo selectedBuddy = (LfsBuddyInfo)lstBuddies.Items[selectedIndex].Tag;
				// The buddy's registered name, escaped, goes in place of the {{name}} placeholder in
				// the stats URL, and the page opens in the default browser.
				System.Diagnostics.Process.Start(
					Constants.StatsUrlLfsWorld.Replace("{{name}}", Uri.EscapeDataString(selectedBuddy.RegisteredName)));
			}
		}			
		
		/// <summary>
		/// Adds a row only if the buddy is not already shown, then calls Sort so the new row takes
		/// its ordered place.
		/// </summary>
		private void _lfsUtil_LfsBuddyAdded(object sender, LfsBuddyInfoEventArgs e)
		{
			if(!_displayedBuddies.ContainsKey(e.Buddy))
			{
				ListViewItem item = new ListViewItem(new string[] {
					e.Buddy.DisplayName,
					e.Buddy.IsOnline?"Yes":"No",
					e.Buddy.Server == null ? "" : LfsCommon.stripColorCodes(e.Buddy.Server.Name).Trim()});
				item.Tag = e.Buddy;
				lstBuddies.Items.Add(item);
				_displayedBuddies.Add(e.Buddy, item);
				lstBuddies.Sort();
			}
		}
		
		/// <summary>
		/// Drops the buddy's map entry and row together; a buddy that is not shown is ignored.
		/// </summary>
		private void _lfsUtil_LfsBuddyRemoved(object sender, LfsBuddyInfoEventArgs e)
		{
			if(_displayedBuddies.ContainsKey(e.Buddy))
			{
				ListViewItem item = (ListViewItem)_displayedBuddies[e.Buddy];
				_displayedBuddies.Remove(e.Buddy);
				lstBuddies.Items.Remove(item);
			}
		}
		
		/// <summary>
		/// Only the name cell changes, and Sort is called again so the order reflects the new text.
		/// </summary>
		private void _lfsUtil_LfsBuddyNameChanged(object sender, LfsBuddyInfoEventArgs e)
		{
			if(_displayedBuddies.ContainsKey(e.Buddy))
			{
				ListViewItem item = (ListViewItem)_displayedBuddies[e.Buddy];
				item.SubItems[0].Text = e.Buddy.DisplayName;
				lstBuddies.Sort();
			}
		}
		
		/// <summary>
		/// Online state and server are rewritten together. The enabled links are not recomputed
		/// here, only on the next selection change or successful fetch.
		/// </summary>
		private void _lfsUtil_LfsBuddyOnlineStatusChanged(object sender, LfsBuddyInfoEventArgs e)
		{
			if(_displayedBuddies.ContainsKey(e.Buddy))
			{
				ListViewItem item = (ListViewItem)_displayedBuddies[e.Buddy];
				item.SubItems[1].Text = e.Buddy.IsOnline ? "Yes" : "No";
				item.SubItems[2].Text = e.Buddy.Server == null ? "" : LfsCommon.stripColorCodes(e.Buddy.Server.Name).Trim();
				lstBuddies.Sort();
			}
		}

		private void lnkConfigureBuddies_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			_lfsUtilModule.ShowConfigurationPanel();
		}

		private void lnkRefresh_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(_lfsUtil!=null)
			{
				// The flag is set before Refresh so the fetch-ended handler knows to report a
				// failure to the user.
				_refreshRequested = true;
				_lfsUtil.Refresh();
			}
		}

		/// <summary>
		/// Disables Refresh while any race-list fetch runs, so another one cannot be started from
		/// this form; RaceListFetchEnded re-enables it.
		/// </summary>
		private void _lfsUtil_RaceListFetchStarted(object sender, EventArgs e)
		{
			lnkRefresh.Enabled = false;		
		}

		private void _lfsUtil_RaceListFetchEnded(object sender, RaceListFetchEndedEventArgs e)
		{
			// Only a refresh the user asked for reports an error, and e.Exception is read only
			// when the fetch failed.
			if(_refreshRequested && !e.FetchSuccesFull)
			{
				MessageBox.Show(
					this, 
					"An error occured when trying to refresh. Error message: " + e.Exception.Message,
					"Error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
			// On success the title gets the new update time and the links are recomputed, since
			// online states may have changed.
			if(e.FetchSuccesFull)
			{
				refreshFormTitle();
				refreshSelectedBuddyLinks();
			}
			// Reset on every outcome so the next fetch started elsewhere is not treated as a user
			// refresh.
			_refreshRequested = false;
			lnkRefresh.Enabled = true;		
		}

		private void FrmBuddies_Closed(object sender, EventArgs e)
		{
			if(_lfsUtil != null)
			{			
				_lfsUtil.LfsBuddyInfoAdded -= _lfsBuddyInfoAddedEventHandler;
				_lfsUtil.LfsBuddyInfoRemoved -= _lfsBuddyInfoRemovedEventHandler;
				_lfsUtil.LfsBuddyInfoNameChanged -= _lfsBuddyInfoNameChangedEventHandler;
				_lfsUtil.LfsBuddyInfoOnlineStatusChanged -= _lfsBuddyInfoOnlineStatusChangedEventHandler;
				_lfsUtil.RaceListFetchStarted -= _racelistFetchStartedEventHandler;
				_lfsUtil.RaceListFetchEnded -= _raceListFetchEndedEventHandler;
			}
		}

	}	
}
