/*
 * Shows the user's favorite servers, each bound to the detected servers whose GameName equals its
 * ServerName, or to an offline placeholder row when none match. Initialise must run after
 * construction: it loads favorites keyed by name, binds the currently detected servers, and only
 * then subscribes to the server-list and favorites events. Server added/removed events keep each
 * favorite's bound list and the list view in step, swapping the placeholder in or out so every
 * favorite keeps at least one row. Add/remove links go through the favorites store, whose events
 * then update this form; handlers are detached when the form closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using syneRia;
using syneRia.Modules.RFactorUtil.Gui.Controls;

namespace syneRia.Modules.RFactorUtil.Gui
{
	/// <summary>
	/// Lists the favorite servers and their current state.
	/// </summary>
	public class FrmFavorites : System.Windows.Forms.Form
	{	

		RFactorUtilModule _rFactorUtilModule;
		RFactorUtil _rFactorUtil;
		RFactorFavorites _rFactorFavorites;

		/// <summary>
		/// Set only by the Refresh link, so a failed fetch started elsewhere shows no error box;
		/// cleared at the end of every fetch.
		/// </summary>
		private bool _refreshRequested = false;

		// Avoid the automatic creation of trashy methods
		EventHandler _rFactorUtilRaceListFetchStartedEventHandler;
		RaceListFetchEndedEventHandler _rFactorUtilRaceListFetchEndedEventHandler;
		RFactorServerInfoEventHandler _rFactorUtilRFactorServerInfoAddedEventHandler;
		RFactorServerInfoEventHandler _rFactorUtilRFactorServerInfoRemovedEventHandler;

		/// <summary>
		/// These and the four fields above hold the exact delegate instances that addEventHandlers
		/// attaches, so removeEventHandlers can detach the same ones.
		/// </summary>
		RFactorFavoriteEventHandler _rFactorFavoritesFavoriteAddedEventHandler;
		RFactorFavoriteEventHandler _rFactorFavoritesFavoriteRemovedEventHandler;

		/// <summary>
		/// Hashtable for bookkeeping.
		/// Keys is RFactorFavorite and values is an ArrayList of RFactorServerInfo.
		/// </summary>
		Hashtable _boundFavorites;

		private syneRia.Modules.RFactorUtil.Gui.Controls.ListViewServers lstServers;
		private System.Windows.Forms.ColumnHeader chPassworded;
		private System.Windows.Forms.ColumnHeader chName;
		private System.Windows.Forms.ColumnHeader chTrack;
		private System.Windows.Forms.ColumnHeader chMod;
		private System.Windows.Forms.ColumnHeader chOccupation;
		private System.Windows.Forms.ColumnHeader chSession;
		private System.Windows.Forms.ColumnHeader chPing;
		private System.Windows.Forms.ColumnHeader chCarsClasses;
		private System.Windows.Forms.LinkLabel lnkServerInfo;
		private System.Windows.Forms.LinkLabel lnkJoinServer;
		private System.Windows.Forms.LinkLabel lnkRefresh;
		
		/// <summary>
		/// Maps a favorite's ServerName string to its RFactorFavorite; server matching is an exact
		/// key lookup on GameName.
		/// </summary>
		Hashtable _favorites;

		private System.Windows.Forms.LinkLabel lnkAddFavorite;
		private System.Windows.Forms.LinkLabel lnkRemoveFavorite;
		

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Both tables start empty; nothing is bound or subscribed until Initialise is called.
		/// </summary>
		public FrmFavorites()
		{
			InitializeComponent();

			_favorites = new Hashtable();
			_boundFavorites = new Hashtable();
		}

		/// <summary>
		/// Order matters: initFavorites must fill _favorites before initServers looks names up, and
		/// events are subscribed last so no add/remove arrives before the initial binding exists.
		/// </summary>
		public void Initialise( RFactorUtilModule module, RFactorUtil rFactorUtil, RFactorFavorites rFactorFavorites )
		{
			_rFactorUtilModule = module;
			_rFactorUtil = rFactorUtil;
			_rFactorFavorites = rFactorFavorites;

			initFavorites();
			initServers();
			
			_rFactorUtilRaceListFetchStartedEventHandler = new EventHandler( _rFactorUtil_raceListFetchStarted );
			_rFactorUtilRaceListFetchEndedEventHandler = new RaceListFetchEndedEventHandler( _rFactorUtil_raceListFetchEnded );
			_rFactorUtilRFactorServerInfoAddedEventHandler = new RFactorServerInfoEventHandler( _rFactorUtil_rFactorServerInfoAdded );
			_rFactorUtilRFactorServerInfoRemovedEventHandler =new RFactorServerInfoEventHandler( _rFactorUtil_rFactorServerInfoRemoved );

			_rFactorFavoritesFavoriteAddedEventHandler = new RFactorFavoriteEventHandler( _rFactorFavorites_favoriteAdded );
			_rFactorFavoritesFavoriteRemovedEventHandler = new RFactorFavoriteEventHandler( _rFactorFavorites_favoriteRemoved );

			this.Icon = _rFactorUtilModule.IconRFactor;

			setTitleText();

			addEventHandlers();
		}

		/// <summary>
		/// Sets the title text of the form. This includes RFactorUtil.LatestServerListUpdateTime
		/// in the title if available.
		/// </summary>
		private void setTitleText()
		{
			// DateTime.MinValue means no fetch has finished yet, giving "Favorites (no update done
			// yet)"; otherwise the time is appended, e.g. "Favorites (latest update: 14:05:31)".
			this.Text = "Favorites (" + 
				( _rFactorUtil.LatestServerListUpdateTime == DateTime.MinValue ? 
				"no update done yet)" : 
				"latest update: " + _rFactorUtil.LatestServerListUpdateTime.ToLongTimeString() + ")" );
		}

		private void _rFactorUtil_raceListFetchStarted(object sender, EventArgs e)
		{
			lnkRefresh.Enabled = false;
		}

		private void _rFactorUtil_raceListFetchEnded(object sender, RaceListFetchEndedEventArgs e)
		{
			
			// Update request was requested
			if( _refreshRequested == true && e.ServersListUpdateSuccesfull == false )
			{	
				// Only a user-requested refresh reports failure; background fetch failures stay
				// silent.
				MessageBox.Show( this,
					"An error occured when trying to refresh the server list. Error message: " +
					e.ServersListUpdateException.Message,
					"Error", MessageBoxButtons.OK,
					MessageBoxIcon.Error );
			}

			// Ping servers and update title if fetch was successful.
			if( e.ServersListUpdateSuccesfull )
			{
				// Pings every row now in the list, offline placeholders included, then re-sorts
				// since ping and data changed.
				_rFactorUtil.PingServers( lstServers.GetServers() );

				// Sort servers
				lstServers.Sort();

				setTitleText();
			}
			
			// Resetting here keeps later fetches not started by the link silent, and re-enables
			// the link that fetch start disabled.
			_refreshRequested = false;
			lnkRefresh.Enabled = true;
		}

		private void _rFactorUtil_rFactorServerInfoAdded( object sender, RFactorServerInfoEventArgs e )
		{
			// Servers whose name matches no favorite are ignored by this form.
			if( _favorites.ContainsKey( e.Server.GameName ) )
			{
				RFactorFavorite favorit = (RFactorFavorite) _favorites[e.Server.GameName];

				if( _boundFavorites.ContainsKey( favorit ) )
				{
					// Add new server to the bound servers
					ArrayList boundServers = (ArrayList)_boundFavorites[favorit];
					
					// See if the only server in the bound server is the offline one
					if( boundServers.Count == 1 && ((RFactorServerInfo)boundServers[0]).Online == false )
					{
						// A lone offline entry is the placeholder; it is replaced by the real
						// server. E.g. favorite "X" bound to [offline X]; server X appears, so the
						// list becomes [X].
						lstServers.RemoveServer( (RFactorServerInfo)boundServers[0], false );
						boundServers.Clear();
					}

					// Guards against the same server being added twice to the bound list and the
					// view.
					if( boundServers.Contains( e.Server ) == false )
					{
						boundServers.Add( e.Server );
						lstServers.AddServer( e.Server, false );
					}
				}
			}
		}

		private void _rFactorUtil_rFactorServerInfoRemoved( object sender, RFactorServerInfoEventArgs e )
		{
			if( _favorites.ContainsKey( e.Server.GameName ) )
			{
				RFactorFavorite favorit = (RFactorFavorite) _favorites[e.Server.GameName];

				if( _boundFavorites.ContainsKey( favorit ) )
				{
					// Remove server from the bound servers
					ArrayList boundServers = (ArrayList)_boundFavorites[favorit];
					
					if( boundServers.Contains( e.Server ) )
					{
						boundServers.Remove( e.Server );
						lstServers.RemoveServer( e.Server, false );
					}

					// If now no more servers remain bound, add offline server
					if( boundServers.Count == 0 )
					{
						// Keeps at least one row per favorite: e.g. bound [A], A removed, list
						// becomes [], so an offline placeholder is bound and shown.
						RFactorServerInfo offlineServer = getOfflineServer( favorit.ServerName );

						boundServers.Add( offlineServer );
						lstServers.AddServer( offlineServer, false );
					}
				}
			}
		}

		private void _rFactorFavorites_favoriteAdded( object sender, RFactorFavoriteEventArgs e )
		{
			// A second favorite with an already used name is ignored; the first one stays bound.
			if( _favorites.ContainsKey( e.Favorite.ServerName ) == false )
			{
				_favorites.Add( e.Favorite.ServerName, e.Favorite );

				// Find possible matchingservers
				RFactorServerInfo[] serverInfos = _rFactorUtil.GetServerInfos();

				bool foundMatchingServer = false;
				// Stops at the first match, so only one server is bound here even if several share
				// the name; later added events bind the rest.
				for( int i=0; foundMatchingServer == false && i<serverInfos.Length; i++ )
				{
					RFactorServerInfo serverInfo = serverInfos[i];

					if( serverInfo.GameName == e.Favorite.ServerName )
					{
						foundMatchingServer = true;
						
						// Bind a favorite to a server
						ArrayList boundServers = new ArrayList();
						boundServers.Add( serverInfo );

						_boundFavorites.Add( e.Favorite, boundServers );
						lstServers.AddServer( serverInfo, false );
					}
				}

				// No servers running with a matching name. Add an offline-server
				if( foundMatchingServer == false )
				{
					// No match: the favorite is bound to a placeholder so it still has a row.
					RFactorServerInfo tmpInfo = getOfflineServer( e.Favorite.ServerName );

					_boundFavorites.Add( e.Favorite, new ArrayList( new RFactorServerInfo[]{ tmpInfo } ) );
					lstServers.AddServer( tmpInfo, false );
				}
			}
		}

		private void _rFactorFavorites_favoriteRemoved( object sender, RFactorFavoriteEventArgs e )
		{
			if( _favorites.ContainsKey( e.Favorite.ServerName ) )
			{
				_favorites.Remove( e.Favorite.ServerName );

				if( _boundFavorites.ContainsKey( e.Favorite ) )
				{
					// Remove all servers bound to the removed favorite
					ArrayList boundServers = (ArrayList) _boundFavorites[e.Favorite];
					
					// Removes every row bound to the favorite, real servers or placeholder alike,
					// before the binding itself is dropped.
					lstServers.RemoveServers( (RFactorServerInfo[])boundServers.ToArray( typeof(RFactorServerInfo) ) );

					_boundFavorites.Remove( e.Favorite );
				}
			}
		}

		private void initFavorites()
		{
			foreach( RFactorFavorite favorite in _rFactorFavorites.GetFavorites() )
			{
				// Hashtable.Add throws ArgumentException if two favorites share a ServerName.
				_favorites.Add( favorite.ServerName, favorite );
			}
		}


		/// <summary>
		/// Unlike favoriteAdded, this binds every detected server with a matching name, so one
		/// favorite may get several rows; foundFavorites records which favorites matched so the
		/// second pass gives placeholders only to the rest.
		/// </summary>
		private void initServers()
		{
			// Used to determine whether favorite has been checked
			Hashtable foundFavorites = new Hashtable();

			// Find matching servers from the detected servers
			foreach( RFactorServerInfo info in _rFactorUtil.GetServerInfos() )
			{
				if( _favorites.ContainsKey( info.GameName ) )
				{
					RFactorFavorite favorite = (RFactorFavorite)_favorites[info.GameName];

					if( foundFavorites.ContainsKey( favorite ) == false )
					{
						foundFavorites.Add( favorite, null );
					}
					
					// Bind the found server to the favorite
					if( _boundFavorites.ContainsKey( favorite ) )
					{
						ArrayList boundServers = (ArrayList)_boundFavorites[favorite];

						boundServers.Add( info );
						lstServers.AddServer( info, false );
					}
					// Create a server bunch for the favorite
					else
					{
						ArrayList boundServers = new ArrayList();
						boundServers.Add( info );
						_boundFavorites.Add( favorite, boundServers );
						lstServers.AddServer( info, false );
					}
				}
			}

			// Add offline servers for unfound favorites
			foreach( RFactorFavorite favorite in _favorites.Values )
			{
				if( foundFavorites.ContainsKey( favorite ) == false )
				{
					RFactorServerInfo info = getOfflineServer( favorite.ServerName );
						
					// Safe to Add here because favorites in foundFavorites are exactly those
					// already bound in the first loop.
					_boundFavorites.Add( favorite, new ArrayList( new RFactorServerInfo[]{info} ) );
					lstServers.AddServer( info, false );
				}
			}

			// Ping servers for ping latency
			_rFactorUtil.PingServers( lstServers.GetServers() );
		}

		/// <summary>
		/// Builds the placeholder row with IPAddress.None and zero values; Online false is what
		/// disables Join and Server info for it and what the added handler uses to recognise it.
		/// </summary>
		private RFactorServerInfo getOfflineServer( string gamename )
		{
			RFactorServerInfo info = new RFactorServerInfo(
				IPAddress.None, 0, 0 );

			info.Online = false;
			info.GameName = gamename;

			return info;
		}
		

		/// <summary>
		/// Each call adds another subscription, so this must run once per Initialise.
		/// </summary>
		private void addEventHandlers()
		{
			_rFactorUtil.RaceListFetchStarted += _rFactorUtilRaceListFetchStartedEventHandler;
			_rFactorUtil.RFactorServerInfoAdded += _rFactorUtilRFactorServerInfoAddedEventHandler;
			_rFactorUtil.RFactorServerInfoRemoved += _rFactorUtilRFactorServerInfoRemovedEventHandler;
			_rFactorUtil.RaceListFetchEnded += _rFactorUtilRaceListFetchEndedEventHandler;

			_rFactorFavorites.FavoriteAdded += _rFactorFavoritesFavoriteAddedEventHandler;
			_rFactorFavorites.FavoriteRemoved += _rFactorFavoritesFavoriteRemovedEventHandler;
		}

		/// <summary>
		/// Runs on Closed so the util and favorites objects stop calling handlers of a closed form.
		/// </summary>
		private void removeEventHandlers()
		{
			_rFactorUtil.RaceListFetchStarted -= _rFactorUtilRaceListFetchStartedEventHandler;
			_rFactorUtil.RFactorServerInfoAdded -= _rFactorUtilRFactorServerInfoAddedEventHandler;
			_rFactorUtil.RFactorServerInfoRemoved -= _rFactorUtilRFactorServerInfoRemovedEventHandler;
			_rFactorUtil.RaceListFetchEnded -= _rFactorUtilRaceListFetchEndedEventHandler;

			_rFactorFavorites.FavoriteAdded -= _rFactorFavoritesFavoriteAddedEventHandler;
			_rFactorFavorites.FavoriteRemoved -= _rFactorFavoritesFavoriteRemovedEventHandler;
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
			this.lstServers = new syneRia.Modules.RFactorUtil.Gui.Controls.ListViewServers();
			this.chPassworded = new System.Windows.Forms.ColumnHeader();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chTrack = new System.Windows.Forms.ColumnHeader();
			this.chMod = new System.Windows.Forms.ColumnHeader();
			this.chOccupation = new System.Windows.Forms.ColumnHeader();
			this.chSession = new System.Windows.Forms.ColumnHeader();
			this.chPing = new System.Windows.Forms.ColumnHeader();
			this.chCarsClasses = new System.Windows.Forms.ColumnHeader();
			this.lnkServerInfo = new System.Windows.Forms.LinkLabel();
			this.lnkJoinServer = new System.Windows.Forms.LinkLabel();
			this.lnkRefresh = new System.Windows.Forms.LinkLabel();
			this.lnkAddFavorite = new System.Windows.Forms.LinkLabel();
			this.lnkRemoveFavorite = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// lstServers
			// 
			this.lstServers.AllowColumnReorder = true;
			this.lstServers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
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
			this.lstServers.Size = new System.Drawing.Size(720, 344);
			this.lstServers.TabIndex = 1;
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
			// lnkServerInfo
			// 
			this.lnkServerInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkServerInfo.Enabled = false;
			this.lnkServerInfo.Location = new System.Drawing.Point(72, 360);
			this.lnkServerInfo.Name = "lnkServerInfo";
			this.lnkServerInfo.TabIndex = 6;
			this.lnkServerInfo.TabStop = true;
			this.lnkServerInfo.Text = "Server info";
			this.lnkServerInfo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkServerInfo_LinkClicked);
			// 
			// lnkJoinServer
			// 
			this.lnkJoinServer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkJoinServer.Enabled = false;
			this.lnkJoinServer.Location = new System.Drawing.Point(8, 360);
			this.lnkJoinServer.Name = "lnkJoinServer";
			this.lnkJoinServer.Size = new System.Drawing.Size(72, 23);
			this.lnkJoinServer.TabIndex = 5;
			this.lnkJoinServer.TabStop = true;
			this.lnkJoinServer.Text = "Join server";
			this.lnkJoinServer.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkJoinServer_LinkClicked);
			// 
			// lnkRefresh
			// 
			this.lnkRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkRefresh.Location = new System.Drawing.Point(680, 360);
			this.lnkRefresh.Name = "lnkRefresh";
			this.lnkRefresh.Size = new System.Drawing.Size(48, 16);
			this.lnkRefresh.TabIndex = 7;
			this.lnkRefresh.TabStop = true;
			this.lnkRefresh.Text = "Refresh";
			this.lnkRefresh.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRefresh_LinkClicked);
			// 
			// lnkAddFavorite
			// 
			this.lnkAddFavorite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkAddFavorite.Location = new System.Drawing.Point(152, 360);
			this.lnkAddFavorite.Name = "lnkAddFavorite";
			this.lnkAddFavorite.Size = new System.Drawing.Size(80, 23);
			this.lnkAddFavorite.TabIndex = 8;
			this.lnkAddFavorite.TabStop = true;
			this.lnkAddFavorite.Text = "Add favorite";
			this.lnkAddFavorite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkAddFavorite_LinkClicked);
			// 
			// lnkRemoveFavorite
			// 
			this.lnkRemoveFavorite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkRemoveFavorite.Enabled = false;
			this.lnkRemoveFavorite.Location = new System.Drawing.Point(224, 360);
			this.lnkRemoveFavorite.Name = "lnkRemoveFavorite";
			this.lnkRemoveFavorite.Size = new System.Drawing.Size(96, 23);
			this.lnkRemoveFavorite.TabIndex = 9;
			this.lnkRemoveFavorite.TabStop = true;
			this.lnkRemoveFavorite.Text = "Remove favorite";
			this.lnkRemoveFavorite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRemoveFavorite_LinkClicked);
			// 
			// FrmFavorites
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(736, 382);
			this.Controls.Add(this.lnkRemoveFavorite);
			this.Controls.Add(this.lnkAddFavorite);
			this.Controls.Add(this.lnkRefresh);
			this.Controls.Add(this.lnkServerInfo);
			this.Controls.Add(this.lnkJoinServer);
			this.Controls.Add(this.lstServers);
			this.Name = "FrmFavorites";
			this.Text = "FrmFavorites";
			this.Closed += new System.EventHandler(this.FrmFavorites_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		private void FrmFavorites_Closed(object sender, EventArgs e)
		{
			removeEventHandlers();
		}


		private void lnkJoinServer_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			RFactorServerInfo info = lstServers.SelectedServer;

			if( info != null && _rFactorUtil != null )
			{
				// The link is enabled only for online rows, so placeholders are never joined.
				_rFactorUtil.JoinServer( info );
			}
		}

		private void lnkServerInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			RFactorServerInfo info = lstServers.SelectedServer;

			if( info != null )
			{
				// Opens a separate non-modal window per click.
				FrmServer frmServer = new FrmServer();

				frmServer.Initialise( _rFactorUtilModule, info, _rFactorUtil );
				frmServer.Show();
			}		
		}

		private void lstServers_SelectedIndexChanged(object sender, EventArgs e)
		{
			RFactorServerInfo selectedServer = lstServers.SelectedServer;

			// Placeholders can be removed as favorites but not joined or inspected.
			lnkJoinServer.Enabled = ( selectedServer != null && selectedServer.Online == true );
			lnkServerInfo.Enabled = ( selectedServer != null && selectedServer.Online == true );
			lnkRemoveFavorite.Enabled = ( selectedServer != null );
		}

		private void lnkRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if( _rFactorUtil != null )
			{
				// If refresh was not successful, inform user through msgbox
				_refreshRequested = true;

				// The flag is set before Refresh so the fetch-ended handler sees it even if the
				// event is raised during the call.
				_rFactorUtil.Refresh();
			}
		}

		private void lnkRemoveFavorite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			RFactorServerInfo info = lstServers.SelectedServer;
			

			if( info != null )
			{
				DialogResult result = MessageBox.Show( this,
					"Are you sure you want to remove this favorite from the list?",
					"Question",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question );

				if( result == DialogResult.Yes )
				{
					// Search for the corresponding favorite
					RFactorFavorite favorite = null;
					// Finds the favorite whose bound list holds the selected row; every row this
					// form adds is in one bound list, placeholders included.
					foreach( RFactorFavorite key in _boundFavorites.Keys )
					{
						ArrayList boundData = (ArrayList)_boundFavorites[key];

						foreach( RFactorServerInfo item in boundData )
						{
							if( item == info )
							{
								favorite = key;
								break;
							}
						}
						if( favorite != null )
						{
							break;
						}
					}

					if( favorite != null )
					{
						// Remove the favorite
						_rFactorFavorites.RemoveFavorite( favorite );
					}
				}
			}
		}

		private void lnkAddFavorite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Show add new dialog
			FrmNewFavorite dlg = new FrmNewFavorite( _rFactorFavorites );

			DialogResult result = dlg.ShowDialog(this);

			if( result == DialogResult.OK )
			{
				// The new favorite reaches this list through the FavoriteAdded handler, which
				// binds it to a server or a placeholder.
				_rFactorFavorites.AddFavorite( new RFactorFavorite( dlg.ServerName ) );
			}
		}
	}
}
