/*
 * Shows RFactorServerInfo instances as rows of a sortable ListView and keeps each row in step with
 * its server. Adding a server maps it to a new ListViewItem in _serverToListViewItem, attaches one
 * shared handler to thirteen change events, and fills the row's eight cells. That handler rewrites
 * the cells when the server reports a change, and removal or disposal detaches it again. Column
 * clicks install a ListViewItemComparer, which reads each row's server from Tag and orders online
 * servers before offline ones before comparing the clicked column.
 */
using System;
using System.Windows.Forms;
using syneRia.Modules.RFactorUtil;

namespace syneRia.Modules.RFactorUtil.Gui.Controls
{
	/// <summary>
	/// A ListView that is capable of sorting rFactor server instances.
	/// </summary>
	public class ListViewServers : System.Windows.Forms.ListView
	{
		#region private Constants
		/// <summary>
		/// Every row is built with exactly this many cells, so each index below must stay under 8.
		/// The indices give the display order: passworded, game name, track, mod, occupation,
		/// session, ping, and finally car classes at 7.
		/// </summary>
		private const int SubItemCount = 8;

		private const int SubItemIndexPassworded = 0;	
		private const int SubItemIndexGameName = 1;
		private const int SubItemIndexTrack = 2;
		private const int SubItemIndexMod = 3;
		private const int SubItemIndexCarClasses = 7;
		private const int SubItemIndexOccupation = 4;
		private const int SubItemIndexSession = 5;
		private const int SubItemIndexPing = 6;

		#endregion

		#region Properties
		/// <summary>
		/// Get the selected server.
		/// </summary>
		public RFactorServerInfo SelectedServer
		{
			// Returns the server of the first selected row, or null when nothing is selected; any
			// further selected rows are ignored.
			get 
			{
				if(this.SelectedItems.Count > 0)
					return (RFactorServerInfo)this.SelectedItems[0].Tag;
				return null;
			}
		}
		#endregion
		
		#region Member Variables
		/// <summary>
		/// The map records which servers this control holds, and duplicate checks, updates and
		/// removal all look servers up here. The handler is created once, so the same delegate
		/// instance given to each Set call can later be given to the matching Remove call.
		/// </summary>
		private System.Collections.Hashtable _serverToListViewItem;	//Maps RFactorServerInfo instances to ListViewItem's
		private EventHandler _dataChangedEventHandler;				//EventHandler called whenever RFactorServerInfo instances inside this Control fire off data changed events

		/// <summary>
		/// These start at column 0 ascending while the initial comparer sorts by occupation. As a
		/// result, a first click on occupation sorts ascending and a first click on column 0 sorts
		/// descending.
		/// </summary>
		private int _currentColumnClicked = 0;
		private System.Windows.Forms.SortOrder _currentSortOrder = System.Windows.Forms.SortOrder.Ascending;

		#endregion

		#region constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public ListViewServers()
		{
			_serverToListViewItem = new System.Collections.Hashtable();
			_dataChangedEventHandler = new EventHandler(this.rFactorServerInfo_dataChanged); 

			this.ColumnClick += new ColumnClickEventHandler(ListViewServers_ColumnClick);
			// Rows start ordered by occupation ascending, which the comparer turns into busiest
			// servers first.
			this.ListViewItemSorter = new ListViewItemComparer(SubItemIndexOccupation, SortOrder.Ascending);
			this.Disposed += new EventHandler(ListViewServers_Disposed);			
		}
		#endregion

		#region functions (publics then internals then privates)

		/// <summary>
		/// Adds the servers passed.
		/// </summary>
		/// <param name="servers">The servers.</param>
		public void AddServers(RFactorServerInfo[] servers)
		{
			// Each server is added without sorting, and the list is sorted once at the end.
			// Servers already present are skipped. A null element throws, leaving the earlier ones
			// added but unsorted.
			foreach(RFactorServerInfo server in servers)
				addServer(server, false);
			this.Sort();
		}

		/// <summary>
		/// Adds the servers passed.
		/// </summary>
		/// <param name="servers">The servers.</param>
		public void AddServers(System.Collections.IEnumerator servers)
		{
			// Reads from the enumerator's current position to its end, and every element must be
			// an RFactorServerInfo or the cast throws.
			while(servers.MoveNext())
				addServer((RFactorServerInfo)servers.Current, false);
			this.Sort();
		}

		/// <summary>
		/// Removes the servers passed.
		/// </summary>
		/// <param name="servers">The servers.</param>
		public void RemoveServers(RFactorServerInfo[] servers)
		{
			// Servers not held here are skipped, and one sort follows all removals.
			foreach(RFactorServerInfo server in servers)
				removeServer(server, false);
			this.Sort();
		}

		/// <summary>
		/// Removes the servers passed.
		/// </summary>
		/// <param name="servers">The servers.</param>
		public void RemoveServers(System.Collections.IEnumerator servers)
		{
			while(servers.MoveNext())
				removeServer((RFactorServerInfo)servers.Current, false);
			this.Sort();
		}

		/// <summary>
		/// Removes all servers contained within this control.
		/// </summary>
		public void ClearServers()
		{
			// The keys are copied first because removeServer deletes Hashtable entries, which
			// cannot change while being enumerated. No sort follows, since the list ends up empty.
			System.Collections.ArrayList keys = new System.Collections.ArrayList(_serverToListViewItem.Keys);
			foreach(RFactorServerInfo server in keys)
				removeServer(server, false);
			_serverToListViewItem.Clear();
		}

		/// <summary>
		/// Adds the server.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="sort">Boolean value indicating whether the items should be sorted after this operation.</param>
		/// <returns>returns a boolean indicating whether addServer operation succeeded. Operation
		///  fails when the server is already contained in this control.
		///</returns>
		public bool AddServer(RFactorServerInfo server, bool sort)
		{
			return addServer(server, sort);
		}

		/// <summary>
		/// Removes the server.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="sort">Boolean value indicating whether the items should be sorted after this operation.</param>
		/// <returns>returns a boolean indicating whether removeServer operation succeeded. Operation
		/// fails when the server is not contained in this control.</returns>
		public bool RemoveServer(RFactorServerInfo server, bool sort)
		{
			return removeServer(server, sort);
		}

		/// <summary>
		/// Gets all servers in this control
		/// </summary>
		/// <returns>Returns an array of RFactorServerInfo objects. May be empty in 
		/// case there are not any in the list (but not null).</returns>
		public RFactorServerInfo[] GetServers()
		{
			// The array follows Hashtable order, not the rows' on-screen order.
			return (RFactorServerInfo[])(new System.Collections.ArrayList(_serverToListViewItem.Keys)).ToArray(typeof(RFactorServerInfo));
		}
		#endregion

		#region EventHandlers
		/// <summary>
		/// Note: For reasoning and explanation of below implementation discussion goes on here: http://bytes.com/forum/thread63986.html
		/// </summary>
		private void ListViewServers_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// The same column toggles the order and another column starts ascending. For example,
			// clicking track, then track again, then ping gives ascending, descending, ascending.
			if(e.Column == _currentColumnClicked)
				_currentSortOrder = (_currentSortOrder == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
			else
				_currentSortOrder = SortOrder.Ascending;
			_currentColumnClicked = e.Column;
			this.ListViewItemSorter = new ListViewItemComparer(e.Column, _currentSortOrder);
		}

		private void rFactorServerInfo_dataChanged(object sender, EventArgs e)
		{
			// Only servers still in the map are refreshed, so a late event from a removed server
			// changes nothing. Cells are rewritten without re-sorting, so row order can lag until
			// the next Sort.
			RFactorServerInfo server = (RFactorServerInfo)sender;			
			if(_serverToListViewItem.ContainsKey(server))
			{
				System.Windows.Forms.ListViewItem item = (System.Windows.Forms.ListViewItem)_serverToListViewItem[server];
				setListViewItemInfo(item, server);
			}
		}

		private void ListViewServers_Disposed(object sender, EventArgs e)
		{
			// Detaches the shared handler from the same thirteen events that addServer attached it
			// to, for every held server; the map and rows are left as they are.
			foreach(RFactorServerInfo server in _serverToListViewItem.Keys)
			{
				server.RemoveGameNameChangedEventHandler(_dataChangedEventHandler);
				server.RemoveMaximumNumberOfPlayersChangedEventHandler(_dataChangedEventHandler);
				server.RemoveNumberOfPlayersChangedEventHandler(_dataChangedEventHandler);
				server.RemoveNumberOfAiChangedEventHandler(_dataChangedEventHandler);
				server.RemoveTrackNameChangedEventHandler(_dataChangedEventHandler);
				server.RemoveModNameChangedEventHandler(_dataChangedEventHandler);
				server.RemoveCarFilterClassesChangedEventHandler(_dataChangedEventHandler);
				server.RemoveLapsLeftChangedEventHandler(_dataChangedEventHandler);
				server.RemoveTimeLeftChangedEventHandler(_dataChangedEventHandler);
				server.RemovePasswordedChangedEventHandler(_dataChangedEventHandler);
				server.RemoveLocalPingInfoChangedEventHandler(_dataChangedEventHandler);
				server.RemoveSessionChangedEventHandler(_dataChangedEventHandler);
				server.RemoveGlobalPingChangedEventHandler(_dataChangedEventHandler);
			}
		}
		#endregion

		#region sorting helper class
		private class ListViewItemComparer : System.Collections.IComparer
		{
			private int col;
			private SortOrder sortOrder;
			private System.Globalization.CompareInfo compareInfo;

			public ListViewItemComparer() : this(0, SortOrder.Ascending)
			{
			}
			
			public ListViewItemComparer(int column, SortOrder sortOrder)
			{
				col = column;
				this.sortOrder = sortOrder;
				compareInfo = System.Globalization.CultureInfo.CurrentCulture.CompareInfo;
			}

			public int Compare(object x, object y)
			{
				// Rows must carry an RFactorServerInfo in Tag, which createListViewItem sets
				// before the row is added. Online servers precede offline ones whatever the sort
				// order.
				RFactorServerInfo xserver = (RFactorServerInfo)((System.Windows.Forms.ListViewItem)x).Tag;
				RFactorServerInfo yserver = (RFactorServerInfo)((System.Windows.Forms.ListViewItem)y).Tag;
				
				//Handle online/offline first
				if(xserver.Online != yserver.Online)
					if(!xserver.Online)
						return 1;
					else
						return -1;

				//Handle other cases
				switch(col)
				{
					//GameName
					case SubItemIndexGameName:
					{
						// Text columns compare the server's properties rather than the cell text,
						// ordinally and ignoring case.
						return compareText(xserver.GameName, yserver.GameName);
					}
					//TrackName
					case SubItemIndexTrack:
					{
						return compareText(xserver.TrackName, yserver.TrackName);
					}
					//ModName
					case SubItemIndexMod:
					{
						return compareText(xserver.ModName, yserver.ModName);
					}
					//CarClasses
					case SubItemIndexCarClasses:
					{
						return compareText(xserver.CarFilterClassesConcatenate, yserver.CarFilterClassesConcatenate);
					}
					//Occupation
					case SubItemIndexOccupation:
					{
						// Arguments are swapped, so ascending means larger numbers first: more
						// human players, then more AI, then a larger maximum. For example, with x
						// at 5 players and y at 3 under ascending, compareInt(3, 5) returns -1, so
						// x comes first.
						if(xserver.NumberOfPlayers == yserver.NumberOfPlayers)
							if(xserver.NumberOfAi == yserver.NumberOfAi)
								return compareInt(yserver.MaximumNumberOfPlayers, xserver.MaximumNumberOfPlayers);
							else
								return compareInt(yserver.NumberOfAi, xserver.NumberOfAi);
						else
							return compareInt(yserver.NumberOfPlayers, xserver.NumberOfPlayers);
					}
					//Ping
					case SubItemIndexPing:
					{
						//-1 (no ping data) is treated as the highest ping
						if(xserver.LocalPingInfo.AveragePing == -1 && yserver.LocalPingInfo.AveragePing == -1)
							return 0;
						// An average of -1 goes last when ascending and first when descending. For
						// example, ascending with x at -1 and y at 40 returns 1, placing x after
						// y.
						if(xserver.LocalPingInfo.AveragePing == -1 && yserver.LocalPingInfo.AveragePing != -1)
							return ((sortOrder == SortOrder.Ascending) ? 1 : -1);
						if(xserver.LocalPingInfo.AveragePing != -1 && yserver.LocalPingInfo.AveragePing == -1)
							return ((sortOrder == SortOrder.Ascending) ? -1 : 1);

						//Handle ping cases
						return compareInt(xserver.LocalPingInfo.AveragePing, yserver.LocalPingInfo.AveragePing);
					}
					//Default
					default:
					{
						// The passworded and session columns, and any unknown index, compare equal
						// here, so clicking them only separates online rows from offline ones.
						return 0;
					}
				}
			}

			/// <summary>
			/// Utility function.
			/// </summary>
			private int compareText(string text1, string text2)
			{
				// Descending order is obtained by swapping the arguments rather than negating the
				// result.
				if(sortOrder == SortOrder.Ascending)
					return compareInfo.Compare(text1, text2, System.Globalization.CompareOptions.OrdinalIgnoreCase);
				else
					return compareInfo.Compare(text2, text1, System.Globalization.CompareOptions.OrdinalIgnoreCase);
			}

			/// <summary>
			/// Utility function.
			/// </summary>
			private int compareInt(int int1, int int2)
			{
				if(sortOrder == SortOrder.Ascending)
					return int1.CompareTo(int2);
				else
					return int2.CompareTo(int1);
			}
		}
		#endregion
		
		#region Helper functions
		/// <summary>
		/// A server already held returns false before any handler is attached, so this control
		/// never attaches the shared handler to a server twice. The row is then built with Tag set,
		/// recorded in the map and added to Items. A null server throws NullReferenceException.
		/// </summary>
		private bool addServer(RFactorServerInfo server, bool sort)
		{
			if(server != null)
			{
				if(_serverToListViewItem.ContainsKey(server))
					return false;

				//Configure data changed event handler
				server.SetGameNameChangedEventHandler(_dataChangedEventHandler);
				server.SetMaximumNumberOfPlayersChangedEventHandler(_dataChangedEventHandler);
				server.SetNumberOfPlayersChangedEventHandler(_dataChangedEventHandler);
				server.SetNumberOfAiChangedEventHandler(_dataChangedEventHandler);
				server.SetTrackNameChangedEventHandler(_dataChangedEventHandler);
				server.SetModNameChangedEventHandler(_dataChangedEventHandler);
				server.SetCarFilterClassesChangedEventHandler(_dataChangedEventHandler);
				server.SetLapsLeftChangedEventHandler(_dataChangedEventHandler);
				server.SetTimeLeftChangedEventHandler(_dataChangedEventHandler);
				server.SetPasswordedChangedEventHandler(_dataChangedEventHandler);
				server.SetLocalPingInfoChangedEventHandler(_dataChangedEventHandler);
				server.SetSessionChangedEventHandler(_dataChangedEventHandler);
				server.SetGlobalPingChangedEventHandler(_dataChangedEventHandler);

				//Create and add listview item
				System.Windows.Forms.ListViewItem item = createListViewItem(server);
				_serverToListViewItem.Add(server, item);
				this.Items.Add(item);

				//Do sorting
				if(sort)
					this.Sort();

				return true;
			}
			throw new NullReferenceException("RFactorServerInfo server can't be null");
		}

		/// <summary>
		/// Returns false for a server not held. The row leaves the map and Items before the
		/// handlers are detached, and a null server throws NullReferenceException.
		/// </summary>
		private bool removeServer(RFactorServerInfo server, bool sort)
		{
			if(server != null)
			{
				if(!_serverToListViewItem.ContainsKey(server))
					return false;

				//Remove listview item
				System.Windows.Forms.ListViewItem item = (System.Windows.Forms.ListViewItem)_serverToListViewItem[server];
				_serverToListViewItem.Remove(server);
				this.Items.Remove(item);

				//Configure data changed event handler
				server.RemoveGameNameChangedEventHandler(_dataChangedEventHandler);
				server.RemoveMaximumNumberOfPlayersChangedEventHandler(_dataChangedEventHandler);
				server.RemoveNumberOfPlayersChangedEventHandler(_dataChangedEventHandler);
				server.RemoveNumberOfAiChangedEventHandler(_dataChangedEventHandler);
				server.RemoveTrackNameChangedEventHandler(_dataChangedEventHandler);
				server.RemoveModNameChangedEventHandler(_dataChangedEventHandler);
				server.RemoveCarFilterClassesChangedEventHandler(_dataChangedEventHandler);
				server.RemoveLapsLeftChangedEventHandler(_dataChangedEventHandler);
				server.RemoveTimeLeftChangedEventHandler(_dataChangedEventHandler);
				server.RemovePasswordedChangedEventHandler(_dataChangedEventHandler);
				server.RemoveLocalPingInfoChangedEventHandler(_dataChangedEventHandler);
				server.RemoveSessionChangedEventHandler(_dataChangedEventHandler);
				server.RemoveGlobalPingChangedEventHandler(_dataChangedEventHandler);

				if(sort)
					this.Sort();

				return true;
			}
			throw new NullReferenceException("RFactorServerInfo server can't be null");
		}

		private System.Windows.Forms.ListViewItem createListViewItem(RFactorServerInfo server)
		{
			// Eight null strings give the item eight cells for setListViewItemInfo to fill. Tag is
			// set first so the comparer and SelectedServer can find the server.
			string[] itemState = new string[SubItemCount];

			System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(itemState);
			item.Tag = server;
			setListViewItemInfo(item, server);
			return item;
		}

		private void setListViewItemInfo(System.Windows.Forms.ListViewItem item, RFactorServerInfo server)
		{
			if(server.Online)
			{
				refreshListViewSubItem(item.SubItems[SubItemIndexPassworded], (server.Passworded) ? "+" : "");
				refreshListViewSubItem(item.SubItems[SubItemIndexGameName], server.GameName);
				refreshListViewSubItem(item.SubItems[SubItemIndexTrack], server.TrackName);
				refreshListViewSubItem(item.SubItems[SubItemIndexMod], server.ModName);
				refreshListViewSubItem(item.SubItems[SubItemIndexCarClasses], server.CarFilterClassesConcatenate);
				// Occupation shows players, then AI in brackets only when non-zero, then the
				// maximum. For example, 5 players, 2 AI and a maximum of 20 give 5(2)/20, and with
				// 0 AI it gives 5/20.
				refreshListViewSubItem(item.SubItems[SubItemIndexOccupation], server.NumberOfPlayers + ((server.NumberOfAi != 0) ? "(" + server.NumberOfAi + ")" : "") + "/" + server.MaximumNumberOfPlayers);
				string session = EnumUtil.GetShortSessionString(server.Session);
				// A LapsLeft of -1 shows time only, a TimeLeft of 0 shows laps only, and otherwise
				// both are shown. TimeLeft is divided by 60 with integer division, so 1250 with 5
				// laps left appends (20m/5L).
				if(server.LapsLeft == -1)
					session = session + " (" + server.TimeLeft/60 + "m)";
				else
					if(server.TimeLeft == 0)
						session = session + " (" + server.LapsLeft + "L)";
					else
						session = session + " (" + server.TimeLeft/60 + "m/" + server.LapsLeft + "L)";
				refreshListViewSubItem(item.SubItems[SubItemIndexSession], session);
				// Ping shows latest/average/global once any local ping exists, and -/-/global
				// otherwise, with a global ping of -1 shown as -. For example, latest 48, average
				// 52 and global -1 give 48/52/-.
				refreshListViewSubItem(item.SubItems[SubItemIndexPing], ((server.LocalPingInfo.PingCount != 0) ? server.LocalPingInfo.LatestPing + "/" + server.LocalPingInfo.AveragePing + "/" + ((server.GlobalPing != -1) ? server.GlobalPing.ToString() : "-") : "-/-/" + ((server.GlobalPing != -1) ? server.GlobalPing.ToString() : "-")));
			}
			else
			{
				// Offline rows show only the game name, and every other cell is set to -.
				refreshListViewSubItem(item.SubItems[SubItemIndexPassworded], "-");
				refreshListViewSubItem(item.SubItems[SubItemIndexGameName], server.GameName);
				refreshListViewSubItem(item.SubItems[SubItemIndexTrack], "-");
				refreshListViewSubItem(item.SubItems[SubItemIndexMod], "-");
				refreshListViewSubItem(item.SubItems[SubItemIndexCarClasses], "-");
				refreshListViewSubItem(item.SubItems[SubItemIndexOccupation], "-");
				refreshListViewSubItem(item.SubItems[SubItemIndexSession], "-");
				refreshListViewSubItem(item.SubItems[SubItemIndexPing], "-");
			}
		}

		private void refreshListViewSubItem(System.Windows.Forms.ListViewItem.ListViewSubItem subItem, string text)
		{
			// Text is assigned only when it differs, so an event that leaves a cell's value
			// unchanged does not reassign it. A null cell is skipped.
			if(subItem != null && subItem.Text != text)
				subItem.Text = text;
		}
		
		#endregion
	}
}
