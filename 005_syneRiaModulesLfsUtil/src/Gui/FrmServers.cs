/*
 * Shows the servers known to an LfsUtil instance in a list, hiding any that an optional filter
 * rejects. The window title reports the visible count against the total count. Initialise must be
 * called after construction. It subscribes to the LfsUtil and filter events through delegates kept
 * in fields, so FrmServers_Closed can detach those same instances. Links on the form open a filter
 * window, clear the filter, join the selected server, show its details, or trigger a refresh, and
 * refresh errors are shown only for refreshes started here.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace syneRia.Modules.LfsUtil.Gui
{
public class FrmServers : System.Windows.Forms.Form
	{
		private syneRia.Modules.LfsUtil.Gui.Controls.ListViewServers lstServers;
		private System.Windows.Forms.ColumnHeader chName;
		private System.Windows.Forms.ColumnHeader chTrack;
		private System.Windows.Forms.ColumnHeader chCarsAllowed;
		private LfsUtil _lfsUtil;
		private LfsUtilModule _lfsUtilModule;
		private LinkLabel lnkFilter;
		private LfsServerInfoFilter _filter;
		private LinkLabel lnkJoinServer;
		private System.Windows.Forms.LinkLabel lnkRefresh;
		private LinkLabel lnkServerInfo;
		private ColumnHeader chOccupation;
		/// <summary>
		/// Each handler is created once and stored so that the -= calls on close remove exactly the
		/// delegate that was added.
		/// </summary>
		private EventHandler _filterUpdatedEventHandler;
		private EventHandler _raceListFetchStartedEventHandler;
		private RaceListFetchEndedEventHandler _raceListFetchEndedEventHandler;
		private LfsServerInfoEventHandler _lfsUtilLfsServerInfoAddedEventHandler;
		private LfsServerInfoEventHandler _lfsUtilLfsServerInfoRemovedEventHandler;
		private LinkLabel lnkClearFilter;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Allows only one filter window at a time; it is set when the window opens and cleared by
		/// frmFilter_Closed.
		/// </summary>
		private bool _filterWindowShown = false;
		/// <summary>
		/// Set only by the Refresh link, so a failed fetch raises an error box only when the user
		/// asked for it.
		/// </summary>
		private bool _refreshRequested = false;
		/// <summary>
		/// Counts every server, including those the filter hides, so the title can show
		/// visible/total.
		/// </summary>
		private int _totalAmountOfServers = 0;

		public FrmServers()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A null filter means no filtering, and filter events are then never subscribed.
		/// </summary>
		public void Initialise(LfsUtilModule module, LfsUtil lfsUtil, syneRia.Modules.LfsUtil.LfsServerInfoFilter filter)
		{
			_filterUpdatedEventHandler = new EventHandler(_filter_filterUpdated);
			_lfsUtilLfsServerInfoAddedEventHandler = new LfsServerInfoEventHandler(_lfsUtil_LfsServerInfoAdded);
			_lfsUtilLfsServerInfoRemovedEventHandler = new LfsServerInfoEventHandler(_lfsUtil_LfsServerInfoRemoved);
			_raceListFetchStartedEventHandler = new EventHandler(_lfsUtil_RaceListFetchStarted);
			_raceListFetchEndedEventHandler = new RaceListFetchEndedEventHandler(_lfsUtil_RaceListFetchEnded);
			this.Icon = module.IconLfs;
			_lfsUtil = lfsUtil;
			_lfsUtilModule = module;
			_lfsUtil.RaceListFetchStarted += _raceListFetchStartedEventHandler;
			_lfsUtil.RaceListFetchEnded += _raceListFetchEndedEventHandler;
			_lfsUtil.LfsServerInfoAdded += _lfsUtilLfsServerInfoAddedEventHandler;
			_lfsUtil.LfsServerInfoRemoved += _lfsUtilLfsServerInfoRemovedEventHandler;

			_filter = filter;
			if(_filter != null)
			{
				_filter.FilterUpdated += _filterUpdatedEventHandler;
			}
			
			syncData();
			setTitleText();			
		}

		/// <summary>
		/// Rebuilds the list from scratch. For example, with 10 servers of which 3 are filtered,
		/// the list holds 7 and the total is 10, so the title reads "Servers: 7/10".
		/// </summary>
		private void syncData()
		{
			lstServers.ClearServers();
			_totalAmountOfServers = 0;
			ArrayList list = new ArrayList();
			if(_filter != null)
			{
				foreach(LfsServerInfo server in _lfsUtil.GetServerInfos())
				{
					_totalAmountOfServers++;
					if(!_filter.IsServerFiltered(server))
					{
						list.Add(server);
					}
				}
				lstServers.AddServers((LfsServerInfo[])list.ToArray(typeof(LfsServerInfo)));
			}
			else
			{
				lstServers.AddServers(_lfsUtil.GetServerInfos());
				// With no filter every server is added, so the item count equals the total.
				_totalAmountOfServers = lstServers.Items.Count;
			}
		}

		/// <summary>
		/// Any filter change re-runs the full rebuild rather than adjusting rows one by one.
		/// </summary>
		private void _filter_filterUpdated(object sender, EventArgs e)
		{
			syncData();
			setTitleText();			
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
			this.lstServers = new syneRia.Modules.LfsUtil.Gui.Controls.ListViewServers();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chTrack = new System.Windows.Forms.ColumnHeader();
			this.chCarsAllowed = new System.Windows.Forms.ColumnHeader();
			this.chOccupation = new System.Windows.Forms.ColumnHeader();
			this.lnkFilter = new System.Windows.Forms.LinkLabel();
			this.lnkJoinServer = new System.Windows.Forms.LinkLabel();
			this.lnkRefresh = new System.Windows.Forms.LinkLabel();
			this.lnkServerInfo = new System.Windows.Forms.LinkLabel();
			this.lnkClearFilter = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// lstServers
			// 
			this.lstServers.AllowColumnReorder = true;
			this.lstServers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstServers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.chName,
																						 this.chTrack,
																						 this.chCarsAllowed,
																						 this.chOccupation});
			this.lstServers.FullRowSelect = true;
			this.lstServers.Location = new System.Drawing.Point(8, 8);
			this.lstServers.MultiSelect = false;
			this.lstServers.Name = "lstServers";
			this.lstServers.Size = new System.Drawing.Size(728, 560);
			this.lstServers.TabIndex = 0;
			this.lstServers.View = System.Windows.Forms.View.Details;
			this.lstServers.SelectedIndexChanged += new System.EventHandler(this.lstServers_SelectedIndexChanged);
			// 
			// chName
			// 
			this.chName.Text = "Name";
			this.chName.Width = 144;
			// 
			// chTrack
			// 
			this.chTrack.Text = "Track";
			this.chTrack.Width = 163;
			// 
			// chCarsAllowed
			// 
			this.chCarsAllowed.Text = "Cars allowed";
			this.chCarsAllowed.Width = 218;
			// 
			// chOccupation
			// 
			this.chOccupation.Text = "Racers";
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
			this.lnkJoinServer.Location = new System.Drawing.Point(144, 576);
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
			this.lnkRefresh.Location = new System.Drawing.Point(680, 576);
			this.lnkRefresh.Name = "lnkRefresh";
			this.lnkRefresh.Size = new System.Drawing.Size(48, 16);
			this.lnkRefresh.TabIndex = 3;
			this.lnkRefresh.TabStop = true;
			this.lnkRefresh.Text = "Refresh";
			this.lnkRefresh.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.lnkRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRefresh_LinkClicked);
			// 
			// lnkServerInfo
			// 
			this.lnkServerInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkServerInfo.Enabled = false;
			this.lnkServerInfo.Location = new System.Drawing.Point(208, 576);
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
			// FrmServers
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(744, 603);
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

		private void _lfsUtil_LfsServerInfoAdded(object sender, LfsServerInfoEventArgs e)
		{
			// The total grows even when the new server is hidden by the filter. The title is not
			// refreshed here; it only changes on the next setTitleText call.
			_totalAmountOfServers++;
			if(_filter == null || !_filter.IsServerFiltered(e.Server))
			{
				lstServers.AddServer(e.Server);
			}
		}

		private void _lfsUtil_LfsServerInfoRemoved(object sender, LfsServerInfoEventArgs e)
		{
			// The decrement happens whether or not the server was visible, mirroring the
			// unconditional increment on add.
			_totalAmountOfServers--;
			lstServers.RemoveServer(e.Server);
		}

		private void setTitleText()
		{
			// DateTime.MinValue is treated as "never updated".
			this.Text = "Servers: " + lstServers.Items.Count + "/" + _totalAmountOfServers + " (" + (_lfsUtil.LatestUpdateTime == DateTime.MinValue ? "no update done yet)" : ("latest update: " + _lfsUtil.LatestUpdateTime.ToLongTimeString() + ")"));
		}

		private void lnkFilter_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// A second click while the filter window is open shows an error instead of opening
			// another window.
			if(_filterWindowShown)
			{
				MessageBox.Show(this, "A filterwindow is already open.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			_filterWindowShown = true;
			FrmServersFilter frmFilter = new FrmServersFilter();
			frmFilter.Initialise(_filter);
			frmFilter.Closed += new EventHandler(frmFilter_Closed);
			frmFilter.Show();
		}

		private void frmFilter_Closed(object sender, EventArgs e)
		{
			_filterWindowShown = false;
		}

		private void FrmServers_Closed(object sender, System.EventArgs e)
		{
			// Detaching here stops the filter and LfsUtil from calling into a closed form.
			if(_filter != null)
			{
				_filter.FilterUpdated -= _filterUpdatedEventHandler;
			}
			if(_lfsUtil != null)
			{
				_lfsUtil.RaceListFetchStarted -= _raceListFetchStartedEventHandler;
				_lfsUtil.RaceListFetchEnded -= _raceListFetchEndedEventHandler;
				_lfsUtil.LfsServerInfoAdded -= _lfsUtilLfsServerInfoAddedEventHandler;
				_lfsUtil.LfsServerInfoRemoved -= _lfsUtilLfsServerInfoRemovedEventHandler;
			}
		}

		private void lnkJoinServer_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LfsServerInfo server = lstServers.SelectedServer;
			if(server != null && _lfsUtil != null)
			{
				_lfsUtil.JoinServer(server);
			}
		}

		private void lnkRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (_lfsUtil != null)
			{
				// The flag must be set before Refresh so the fetch-ended handler can tell this
				// fetch came from the user.
				_refreshRequested = true;
				_lfsUtil.Refresh();
			}
		}

		private void lstServers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Join and info both act on SelectedServer, so they are enabled only while a row is
			// selected.
			lnkJoinServer.Enabled = !(lstServers.SelectedItems.Count == 0);
			lnkServerInfo.Enabled = !(lstServers.SelectedItems.Count == 0);
		}

		private void lnkServerInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LfsServerInfo server = lstServers.SelectedServer;
			if(server != null)
			{
				FrmServer frmServer = new FrmServer();
				frmServer.Initialise(_lfsUtilModule, server, _lfsUtil);
				frmServer.Show();
			}
		}

		private void lnkClearFilter_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if(_filter != null)
			{
				_filter.SetDefaults();
			}
		}

		private void _lfsUtil_RaceListFetchStarted(object sender, System.EventArgs e)
		{
			// The link stays disabled until RaceListFetchEnded re-enables it, which prevents
			// overlapping refreshes.
			lnkRefresh.Enabled = false;
		}

		private void _lfsUtil_RaceListFetchEnded(object sender, RaceListFetchEndedEventArgs e)
		{
			// Failures of fetches not started by this form stay silent.
			if(_refreshRequested && !e.FetchSuccesFull)
			{
				MessageBox.Show(this, "An error occured when trying to refresh. Error message: " + e.Exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if(e.FetchSuccesFull)
			{
				// The title, with its update time, changes only after a successful fetch.
				this.setTitleText();
			}
			// Reset on both success and failure, so the next background fetch is not treated as
			// user-requested.
			_refreshRequested = false;
			lnkRefresh.Enabled = true;
		}
	}
}
