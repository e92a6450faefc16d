/*
 * Shows the rFactor servers that an RFactorUtil instance holds, hides any that the optional filter
 * set rejects, and lets the user refresh, join, inspect or add the selected server to favorites.
 * Initialise must run after construction. It subscribes to the util's add, remove and fetch
 * start/end events and to the filter's update event, then fills the list through syncData. Two
 * counts are kept: _totalAmountOfServers covers every server the util reports, while the list
 * holds only unfiltered ones, and the title shows both. Closing the form unsubscribes each handler
 * that Initialise added.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using syneRia.Modules.RFactorUtil.Gui.Controls;

namespace syneRia.Modules.RFactorUtil.Gui {
	public class FrmServers : Form {
		private syneRia.Modules.RFactorUtil.Gui.Controls.ListViewServers lstServers;
		private System.Windows.Forms.ColumnHeader chName;
		private System.Windows.Forms.ColumnHeader chTrack;
		private RFactorUtil _rFactorUtil;
		private RFactorUtilModule _rFactorUtilModule;
		private System.Windows.Forms.LinkLabel lnkFilter;
		private RFactorServerInfoFilters _filters;
		private RFactorFavorites _favorites;
		private System.Windows.Forms.LinkLabel lnkJoinServer;
		private System.Windows.Forms.LinkLabel lnkRefresh;
		private System.Windows.Forms.LinkLabel lnkServerInfo;
		private System.Windows.Forms.ColumnHeader chOccupation;
		/// <summary>
		/// Handlers are kept in fields so FrmServers_Closed can remove the same delegate instances
		/// that Initialise added.
		/// </summary>
		private EventHandler _filterUpdatedEventHandler;
		private RFactorServerInfoEventHandler _rFactorUtilRFactorServerInfoAddedEventHandler;
		private RFactorServerInfoEventHandler _rFactorUtilRFactorServerInfoRemovedEventHandler;
		private RaceListFetchEndedEventHandler _rFactorUtilRaceListFetchEndedEventHandler;
		private EventHandler _rFactorUtilRaceListFetchStartedEventHandler;
		private System.Windows.Forms.LinkLabel lnkClearFilter;
		private System.Windows.Forms.ColumnHeader chMod;
		private System.Windows.Forms.ColumnHeader chCarsClasses;
		private System.Windows.Forms.ColumnHeader chPassworded;
		private System.Windows.Forms.ColumnHeader chSession;
		private System.Windows.Forms.ColumnHeader chPing;
		private System.Windows.Forms.LinkLabel lnkAddToFavorites;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// True while a filter window is open, so that a second one is refused.
		/// </summary>
		private bool _filterWindowShown = false;
		/// <summary>
		/// Includes servers hidden by the filter; the list's Items.Count gives the shown number.
		/// </summary>
		private int _totalAmountOfServers = 0;
		/// <summary>
		/// Set only by the Refresh link, so that a failed fetch the user did not start shows no
		/// message box.
		/// </summary>
		private bool _refreshRequested = false;

		public FrmServers() {
			InitializeComponent();
		}

		/// <summary>
		/// filters may be null, in which case every server is shown. The Refresh link starts
		/// disabled if a fetch is already running, because its start event has already passed.
		/// </summary>
		public void Initialise(RFactorUtilModule module, RFactorUtil rFactorUtil, RFactorServerInfoFilters filters, RFactorFavorites favorites) {
			_filterUpdatedEventHandler = new EventHandler(_filter_filterUpdated);
			_rFactorUtilRFactorServerInfoAddedEventHandler = new RFactorServerInfoEventHandler(_rFactorUtil_RFactorServerInfoAdded);
			_rFactorUtilRFactorServerInfoRemovedEventHandler = new RFactorServerInfoEventHandler(_rFactorUtil_RFactorServerInfoRemoved);
			_rFactorUtilRaceListFetchEndedEventHandler = new RaceListFetchEndedEventHandler(_rFactorUtil_RaceListFetchEnded);
			_rFactorUtilRaceListFetchStartedEventHandler = new EventHandler(_rFactorUtil_RaceListFetchStarted);
			this.Icon = module.IconRFactor;
			_rFactorUtil = rFactorUtil;
			_rFactorUtilModule = module;
			_rFactorUtil.RFactorServerInfoAdded += _rFactorUtilRFactorServerInfoAddedEventHandler;
			_rFactorUtil.RFactorServerInfoRemoved += _rFactorUtilRFactorServerInfoRemovedEventHandler;
			_rFactorUtil.RaceListFetchStarted += _rFactorUtilRaceListFetchStartedEventHandler;
			_rFactorUtil.RaceListFetchEnded += _rFactorUtilRaceListFetchEndedEventHandler;
			lnkRefresh.Enabled = !_rFactorUtil.FetchingRaceList;
			_filters = filters;
			if (_filters != null) {
				_filters.ActiveFilterUpdated += _filterUpdatedEventHandler;
			}
			_favorites = favorites;
			syncData();
			setTitleText();
		}

		/// <summary>
		/// Rebuilds the list from scratch. For example, with 10 servers and a filter that hides 3,
		/// the list holds 7 and the total is 10.
		/// </summary>
		private void syncData() {
			lstServers.ClearServers();
			_totalAmountOfServers = 0;
			ArrayList serverList = new ArrayList();
			if (_filters != null) {				
				foreach(RFactorServerInfo serverInfo in _rFactorUtil.GetServerInfos()) {
					_totalAmountOfServers++;
					if (!_filters.IsServerFiltered(serverInfo)) {
						serverList.Add(serverInfo);
					}
				}
				lstServers.AddServers((RFactorServerInfo[]) serverList.ToArray(typeof(RFactorServerInfo)));
			} else {
				RFactorServerInfo[] servers = _rFactorUtil.GetServerInfos();
				_totalAmountOfServers = servers.Length;
				lstServers.AddServers(servers);
			}
			// Only servers now in the list are pinged, so filtered-out servers get no ping.
			_rFactorUtil.PingServers(lstServers.GetServers());
		}

		/// <summary>
		/// Any change to the active filter triggers a full rebuild and a title update.
		/// </summary>
		private void _filter_filterUpdated(object sender, EventArgs e) {
			syncData();
			setTitleText();
		}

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
			this.lstServers = new syneRia.Modules.RFactorUtil.Gui.Controls.ListViewServers();
			this.chPassworded = new System.Windows.Forms.ColumnHeader();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chTrack = new System.Windows.Forms.ColumnHeader();
			this.chMod = new System.Windows.Forms.ColumnHeader();
			this.chOccupation = new System.Windows.Forms.ColumnHeader();
			this.chSession = new System.Windows.Forms.ColumnHeader();
			this.chPing = new System.Windows.Forms.ColumnHeader();
			this.chCarsClasses = new System.Windows.Forms.ColumnHeader();
			this.lnkFilter = new System.Windows.Forms.LinkLabel();
			this.lnkJoinServer = new System.Windows.Forms.LinkLabel();
			this.lnkRefresh = new System.Windows.Forms.LinkLabel();
			this.lnkServerInfo = new System.Windows.Forms.LinkLabel();
			this.lnkClearFilter = new System.Windows.Forms.LinkLabel();
			this.lnkAddToFavorites = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// lstServers
			// 
			this.lstServers.AllowColumnReorder = true;
			this.lstServers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lstServers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.chPassworded,
																						 this.chName,
																						 this.chTrack,
																						 this.chMod,
																						 this.chOccupation,
																						 this.chSession,
																						 this.chPing,
																						 this.chCarsClasses});
			this.lstServers.FullRowSelect = true;
			this.lstServers.Location = new System.Drawing.Point(8, 8);
			this.lstServers.MultiSelect = false;
			this.lstServers.Name = "lstServers";
			this.lstServers.Size = new System.Drawing.Size(720, 560);
			this.lstServers.TabIndex = 0;
			this.lstServers.View = System.Windows.Forms.View.Details;
			this.lstServers.SelectedIndexChanged += new System.EventHandler(this.lstServers_SelectedIndexChanged);
			// 
			// chPassworded
			// 
			this.chPassworded.Text = "P";
			this.chPassworded.Width = 21;
			// 
			// chName
			// 
			this.chName.Text = "Name";
			this.chName.Width = 107;
			// 
			// chTrack
			// 
			this.chTrack.Text = "Track";
			this.chTrack.Width = 129;
			// 
			// chMod
			// 
			this.chMod.Text = "Mod";
			this.chMod.Width = 100;
			// 
			// chOccupation
			// 
			this.chOccupation.Text = "Racers";
			this.chOccupation.Width = 57;
			// 
			// chSession
			// 
			this.chSession.Text = "Session";
			this.chSession.Width = 73;
			// 
			// chPing
			// 
			this.chPing.Text = "Ping";
			this.chPing.Width = 83;
			// 
			// chCarsClasses
			// 
			this.chCarsClasses.Text = "Car classes";
			this.chCarsClasses.Width = 302;
			// 
			// lnkFilter
			// 
			this.lnkFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkFilter.Location = new System.Drawing.Point(8, 576);
			this.lnkFilter.Name = "lnkFilter";
			this.lnkFilter.Size = new System.Drawing.Size(80, 16);
			this.lnkFilter.TabIndex = 1;
			this.lnkFilter.TabStop = true;
			this.lnkFilter.Text = "Configure filter";
			this.lnkFilter.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkFilter_LinkClicked);
			// 
			// lnkJoinServer
			// 
			this.lnkJoinServer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkJoinServer.Enabled = false;
			this.lnkJoinServer.Location = new System.Drawing.Point(160, 576);
			this.lnkJoinServer.Name = "lnkJoinServer";
			this.lnkJoinServer.Size = new System.Drawing.Size(72, 23);
			this.lnkJoinServer.TabIndex = 2;
			this.lnkJoinServer.TabStop = true;
			this.lnkJoinServer.Text = "Join server";
			this.lnkJoinServer.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkJoinServer_LinkClicked);
			// 
			// lnkRefresh
			// 
			this.lnkRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkRefresh.Location = new System.Drawing.Point(672, 576);
			this.lnkRefresh.Name = "lnkRefresh";
			this.lnkRefresh.Size = new System.Drawing.Size(48, 16);
			this.lnkRefresh.TabIndex = 3;
			this.lnkRefresh.TabStop = true;
			this.lnkRefresh.Text = "Refresh";
			this.lnkRefresh.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRefresh_LinkClicked);
			// 
			// lnkServerInfo
			// 
			this.lnkServerInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkServerInfo.Enabled = false;
			this.lnkServerInfo.Location = new System.Drawing.Point(224, 576);
			this.lnkServerInfo.Name = "lnkServerInfo";
			this.lnkServerInfo.TabIndex = 4;
			this.lnkServerInfo.TabStop = true;
			this.lnkServerInfo.Text = "Server info";
			this.lnkServerInfo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkServerInfo_LinkClicked);
			// 
			// lnkClearFilter
			// 
			this.lnkClearFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkClearFilter.Location = new System.Drawing.Point(88, 576);
			this.lnkClearFilter.Name = "lnkClearFilter";
			this.lnkClearFilter.Size = new System.Drawing.Size(56, 16);
			this.lnkClearFilter.TabIndex = 5;
			this.lnkClearFilter.TabStop = true;
			this.lnkClearFilter.Text = "Clear filter";
			this.lnkClearFilter.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkClearFilter_LinkClicked);
			// 
			// lnkAddToFavorites
			// 
			this.lnkAddToFavorites.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkAddToFavorites.Enabled = false;
			this.lnkAddToFavorites.Location = new System.Drawing.Point(288, 576);
			this.lnkAddToFavorites.Name = "lnkAddToFavorites";
			this.lnkAddToFavorites.Size = new System.Drawing.Size(88, 16);
			this.lnkAddToFavorites.TabIndex = 6;
			this.lnkAddToFavorites.TabStop = true;
			this.lnkAddToFavorites.Text = "Add to favorites";
			this.lnkAddToFavorites.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkAddToFavorites_LinkClicked);
			// 
			// FrmServers
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(736, 603);
			this.Controls.Add(this.lnkAddToFavorites);
			this.Controls.Add(this.lnkClearFilter);
			this.Controls.Add(this.lnkServerInfo);
			this.Controls.Add(this.lnkRefresh);
			this.Controls.Add(this.lnkJoinServer);
			this.Controls.Add(this.lnkFilter);
			this.Controls.Add(this.lstServers);
			this.Name = "FrmServers";
			this.Text = "FrmServerBrowser";
			this.Closed += new System.EventHandler(this.FrmServers_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The total grows even when the filter hides the new server; only servers that pass the
		/// filter reach the list.
		/// </summary>
		private void _rFactorUtil_RFactorServerInfoAdded(object sender, RFactorServerInfoEventArgs e) {
			_totalAmountOfServers++;
			if (_filters == null || !_filters.IsServerFiltered(e.Server)) {
				lstServers.AddServer(e.Server, false);
			}
		}

		/// <summary>
		/// The server is removed from the list whether or not it was shown. The title is not
		/// updated here; it changes on the next successful fetch end or filter change.
		/// </summary>
		private void _rFactorUtil_RFactorServerInfoRemoved(object sender, RFactorServerInfoEventArgs e) {
			_totalAmountOfServers--;
			lstServers.RemoveServer(e.Server, false);
		}

		/// <summary>
		/// Produces, for example, "Servers: 7/10 (latest update: ...)". DateTime.MinValue is
		/// treated as meaning no update has happened yet.
		/// </summary>
		private void setTitleText() {
			Text = "Servers: " + lstServers.Items.Count + "/" + _totalAmountOfServers + " (" + (_rFactorUtil.LatestServerListUpdateTime == DateTime.MinValue ? "no update done yet)" : "latest update: " + _rFactorUtil.LatestServerListUpdateTime.ToLongTimeString() + ")");
		}

		/// <summary>
		/// The filter window is not modal, so both filter links stay disabled until its Closed
		/// event re-enables them.
		/// </summary>
		private void lnkFilter_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			if (_filterWindowShown) {
				MessageBox.Show(this, "A filterwindow is already open.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			} else {
				_filterWindowShown = true;
				lnkClearFilter.Enabled = false;
				lnkFilter.Enabled = false;
				FrmServersFilter frmFilter = new FrmServersFilter();
				frmFilter.Initialise(_filters, _rFactorUtil);
				frmFilter.Closed += new EventHandler(frmFilter_Closed);
				frmFilter.Show();
			}
		}

		private void frmFilter_Closed(object sender, EventArgs e) {
			_filterWindowShown = false;
			lnkClearFilter.Enabled = true;
			lnkFilter.Enabled = true;
		}

		/// <summary>
		/// The null checks cover a form closed before Initialise ran. Unsubscribing stops the util
		/// and filter events from calling into a closed form.
		/// </summary>
		private void FrmServers_Closed(object sender, EventArgs e) {
			if (_filters != null) {
				_filters.ActiveFilterUpdated -= _filterUpdatedEventHandler;
			}
			if (_rFactorUtil != null) {
				_rFactorUtil.RFactorServerInfoAdded -= _rFactorUtilRFactorServerInfoAddedEventHandler;
				_rFactorUtil.RFactorServerInfoRemoved -= _rFactorUtilRFactorServerInfoRemovedEventHandler;
				_rFactorUtil.RaceListFetchStarted -= _rFactorUtilRaceListFetchStartedEventHandler;
				_rFactorUtil.RaceListFetchEnded -= _rFactorUtilRaceListFetchEndedEventHandler;
			}
		}

		private void lnkJoinServer_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			RFactorServerInfo selectedServerInfo = lstServers.SelectedServer;
			if (selectedServerInfo != null && _rFactorUtil != null) {
				_rFactorUtil.JoinServer(selectedServerInfo);
			}
		}

		/// <summary>
		/// The flag is set before Refresh so that the fetch-ended handler knows the user asked for
		/// this fetch.
		/// </summary>
		private void lnkRefresh_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			if (_rFactorUtil != null) {
				_refreshRequested = true;
				_rFactorUtil.Refresh();
			}
		}

		/// <summary>
		/// Join and Server info need a selection. Add to favorites also requires that the server's
		/// GameName is not already a favorite.
		/// </summary>
		private void lstServers_SelectedIndexChanged(object sender, System.EventArgs e) {
			RFactorServerInfo serverInfo = lstServers.SelectedServer;
			lnkJoinServer.Enabled = serverInfo == null ? false : true;
			lnkServerInfo.Enabled = serverInfo == null ? false : true;
			lnkAddToFavorites.Enabled = serverInfo == null || _favorites.IsFavorite(serverInfo.GameName) ? false : true;
		}

		private void lnkServerInfo_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			RFactorServerInfo serverInfo = lstServers.SelectedServer;
			if (serverInfo != null) {
				FrmServer frmServer = new FrmServer();
				frmServer.Initialise(_rFactorUtilModule, serverInfo, _rFactorUtil);
				frmServer.Show();
			}
		}

		/// <summary>
		/// Clears the active filter on the shared filter set. The list is rebuilt only through the
		/// ActiveFilterUpdated handler.
		/// </summary>
		private void lnkClearFilter_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			if (_filters != null) {
				_filters.ActiveFilter = null;
			}
		}

		/// <summary>
		/// Disables Refresh while any fetch runs, whoever started it.
		/// </summary>
		private void _rFactorUtil_RaceListFetchStarted(object sender, EventArgs e) {
			lnkRefresh.Enabled = false;
		}

		/// <summary>
		/// An error appears only for a user-requested refresh. On success the listed servers are
		/// pinged again, re-sorted and counted in the title. The flag is cleared and Refresh
		/// re-enabled in every case.
		/// </summary>
		private void _rFactorUtil_RaceListFetchEnded(object sender, RaceListFetchEndedEventArgs e) {
			if (_refreshRequested && !e.ServersListUpdateSuccesfull) {
				MessageBox.Show(this, "An error occured when trying to refresh the server list. Error message: " + e.ServersListUpdateException.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if (e.ServersListUpdateSuccesfull) {
				_rFactorUtil.PingServers(lstServers.GetServers());
				lstServers.Sort();
				setTitleText();
			}
			_refreshRequested = false;
			lnkRefresh.Enabled = true;
		}

		/// <summary>
		/// Favorites are keyed by GameName. The link is disabled afterwards so the same server is
		/// not added twice before the selection changes.
		/// </summary>
		private void lnkAddToFavorites_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			RFactorServerInfo serverInfo = lstServers.SelectedServer;
			_favorites.AddFavorite(new RFactorFavorite(serverInfo.GameName));
			lnkAddToFavorites.Enabled = false;
		}
	}
}
