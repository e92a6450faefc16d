/*
 * ListView of servers that keeps one row per LfsServerInfo, with name, track, allowed cars and
 * racers/maximum players columns. A Hashtable maps each server to its row. Adding a server
 * subscribes one shared handler to four of its change events, so the row's texts are rewritten
 * when the server changes; removing, clearing or disposing the control unsubscribes it. Bulk add
 * and remove sort once at the end, while single add and remove sort after each call. Sorting
 * follows the last clicked column, and the occupation column orders by racer count and then by
 * maximum players, most first in ascending order.
 */
using System.Collections;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;
using System;

namespace syneRia.Modules.LfsUtil.Gui.Controls
{
    public class ListViewServers : ListView
    {
        /// <summary>
        /// Number of columns per row; the four indexes below address them and also serve as column
        /// numbers in the comparer.
        /// </summary>
        private const int SubItemCount = 4;

        private const int SubItemIndexName = 0;
        private const int SubItemIndexTrack = 1;
        private const int SubItemIndexAllowedCars = 2;
        private const int SubItemIndexOccupation = 3;

        /// <summary>
        /// The key set of this map decides which servers are shown, and each value is the row whose
        /// Tag is that same server.
        /// </summary>
        private Hashtable _serverToListViewItem;
        /// <summary>
        /// One delegate instance shared by all subscriptions, so the same object can be passed to
        /// the Remove calls to unsubscribe.
        /// </summary>
        private EventHandler _dataChangedEventHandler;

        /// <summary>
        /// Server of the first selected row, or null when nothing is selected; with several rows
        /// selected only the first is returned.
        /// </summary>
        public LfsServerInfo SelectedServer
        {
            get
            {
                if (this.SelectedItems.Count > 0)
                {
                    return (LfsServerInfo)this.SelectedItems[0].Tag;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Starts on the occupation column to match the initial sorter, so a first click on that
        /// column flips to descending.
        /// </summary>
        private int _currentColumnClicked = SubItemIndexOccupation;
        private SortOrder _currentSortOrder = SortOrder.Ascending;
        
        public ListViewServers()
        {
            this._serverToListViewItem = new Hashtable();
            this._dataChangedEventHandler = new EventHandler(this.lfsServerInfo_dataChanged);

            this.ColumnClick += new ColumnClickEventHandler(this.ListViewServers_ColumnClick);
            // The initial order is by occupation, which in ascending order puts the busiest
            // servers first (see the comparer).
            this.ListViewItemSorter = new ListViewItemComparer(SubItemIndexOccupation, SortOrder.Ascending);
            this.Disposed += new EventHandler(this.ListViewServers_Disposed);
        }

        /// <summary>
        /// Rows are added without sorting, and Sort runs once after the loop; duplicates are
        /// skipped, and a null element throws partway, leaving the servers before it added but not
        /// yet sorted.
        /// </summary>
        public void AddServers(LfsServerInfo[] servers)
        {
            foreach (LfsServerInfo server in servers)
            {
                this.addServer(server, false);
            }

            this.Sort();
        }

        /// <summary>
        /// Works like the array overload but drains an enumerator whose elements must be
        /// LfsServerInfo; any other type fails the cast.
        /// </summary>
        public void AddServers(IEnumerator servers)
        {
            while (servers.MoveNext())
            {
                this.addServer((LfsServerInfo)servers.Current, false);
            }

            this.Sort();
        }

        /// <summary>
        /// Servers not in the list are skipped, and Sort runs once after all removals.
        /// </summary>
        public void RemoveServers(LfsServerInfo[] servers)
        {
            foreach (LfsServerInfo server in servers)
            {
                this.removeServer(server, false);
            }

            this.Sort();
        }

        public void RemoveServers(IEnumerator servers)
        {
            while (servers.MoveNext())
            {
                this.removeServer((LfsServerInfo)servers.Current, false);
            }

            this.Sort();
        }

        /// <summary>
        /// Rows and map are cleared and the servers' change handlers removed, as RemoveServer does
        /// for one server.
        /// </summary>
        public void ClearServers()
        {
            foreach (LfsServerInfo server in this._serverToListViewItem.Keys)
            {
                server.RemoveTrackChangedEventHandler(this._dataChangedEventHandler);
                server.RemoveAllowedCarsChangedEventHandler(this._dataChangedEventHandler);
                server.RemoveRacersChangedEventHandler(this._dataChangedEventHandler);
                server.RemoveMaximumPlayersChangedEventHandler(this._dataChangedEventHandler);
            }
            this.Items.Clear();
            this._serverToListViewItem.Clear();

        }

        public bool AddServer(LfsServerInfo server)
        {
            return this.addServer(server, true);
        }

        public bool RemoveServer(LfsServerInfo server)
        {
            return this.removeServer(server, true);
        }


        /// <summary>
        /// The enumerator walks the live Hashtable keys, so the list must not change while it is in
        /// use; the order is the Hashtable's, not the display order.
        /// </summary>
        public IEnumerator GetServers()
        {
            return this._serverToListViewItem.Keys.GetEnumerator();
        }

        /// <summary>
        /// Returns false without changing anything if the server is already mapped, and true after
        /// subscribing, creating and adding the row; a null server throws NullReferenceException.
        /// </summary>
        private bool addServer(LfsServerInfo server, bool sort)
        {
            if (server != null)
            {
                if (!this._serverToListViewItem.ContainsKey(server))
                {
                    server.SetTrackChangedEventHandler(this._dataChangedEventHandler);
                    server.SetAllowedCarsChangedEventHandler(this._dataChangedEventHandler);
                    server.SetRacersChangedEventHandler(this._dataChangedEventHandler);
                    server.SetMaximumPlayersChangedEventHandler(this._dataChangedEventHandler);

                    ListViewItem item = this.createListViewItem(server);

                    // The map entry and the row are added together so the two stay in step.
                    this._serverToListViewItem.Add(server, item);
                    this.Items.Add(item);

                    if (sort) this.Sort();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new NullReferenceException("LfsServerInfo server can't be null");
            }
        }

        /// <summary>
        /// Mirror of addServer: returns false for an unknown server; otherwise it drops the map
        /// entry and the row and unsubscribes the four handlers, so later changes no longer reach
        /// this control.
        /// </summary>
        private bool removeServer(LfsServerInfo server, bool sort)
        {
            if (server != null)
            {
                if (this._serverToListViewItem.ContainsKey(server))
                {
                    ListViewItem removingItem = (ListViewItem)this._serverToListViewItem[server];

                    this._serverToListViewItem.Remove(server);
                    this.Items.Remove(removingItem);

                    server.RemoveTrackChangedEventHandler(this._dataChangedEventHandler);
                    server.RemoveAllowedCarsChangedEventHandler(this._dataChangedEventHandler);
                    server.RemoveRacersChangedEventHandler(this._dataChangedEventHandler);
                    server.RemoveMaximumPlayersChangedEventHandler(this._dataChangedEventHandler);

                    if (sort) this.Sort();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new NullReferenceException("LfsServerInfo server can't be null");
            }
        }

        /// <summary>
        /// An array of SubItemCount nulls gives a row with four sub-items, the first being the
        /// item's own text, so the fixed indexes used in setListViewItemInfo are valid.
        /// </summary>
        private ListViewItem createListViewItem(LfsServerInfo server)
        {
            string[] subItems = new string[SubItemCount];

            ListViewItem item = new ListViewItem(subItems);
            item.Tag = server;

            this.setListViewItemInfo(item, server);

            return item;
        }

        private void setListViewItemInfo(ListViewItem item, LfsServerInfo server)
        {
            this.refreshListViewSubItem(item.SubItems[SubItemIndexName], server.DisplayName);
            this.refreshListViewSubItem(item.SubItems[SubItemIndexTrack], server.Track.ToString());
            this.refreshListViewSubItem(item.SubItems[SubItemIndexAllowedCars], server.AllowedCarsText);
            // Occupation is shown as racers/maximum; for example, 5 racers on a 12-player server
            // reads "5/12".
            this.refreshListViewSubItem(item.SubItems[SubItemIndexOccupation], server.AmountOfRacers + "/" + server.MaximumPlayers);
        }

        /// <summary>
        /// Assigns only when the text differs, so an unchanged value leaves the sub-item untouched.
        /// </summary>
        private void refreshListViewSubItem(ListViewItem.ListViewSubItem subItem, string text)
        {
            if (subItem != null && subItem.Text != text)
                subItem.Text = text;
        }

        /// <summary>
        /// Clicking the same column toggles between ascending and descending, and a different
        /// column starts ascending; either way a fresh comparer is assigned, which re-sorts the
        /// list.
        /// </summary>
        private void ListViewServers_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column == this._currentColumnClicked)
            {
                this._currentSortOrder = (this._currentSortOrder == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
            }
            else
            {
                this._currentSortOrder = SortOrder.Ascending;
            }

            this._currentColumnClicked = e.Column;
            this.ListViewItemSorter = new ListViewItemComparer(e.Column, this._currentSortOrder);
        }

        /// <summary>
        /// Shared handler for all four change events, where sender is the changed server; servers
        /// no longer in the map are ignored. Only the row texts are rewritten here, and the row
        /// order is not recomputed.
        /// </summary>
        private void lfsServerInfo_dataChanged(object sender, EventArgs e)
        {
            LfsServerInfo server = (LfsServerInfo)sender;

            if (this._serverToListViewItem.ContainsKey(server))
            {
                ListViewItem item = (ListViewItem)this._serverToListViewItem[server];
                this.setListViewItemInfo(item, server);
            }
        }
        
        /// <summary>
        /// Unsubscribes from every mapped server so they stop holding and calling this control's
        /// handler after disposal; the map itself is left as it is.
        /// </summary>
        private void ListViewServers_Disposed(object sender, EventArgs e)
        {
            foreach (LfsServerInfo server in this._serverToListViewItem.Keys)
            {
                server.RemoveTrackChangedEventHandler(this._dataChangedEventHandler);
                server.RemoveAllowedCarsChangedEventHandler(this._dataChangedEventHandler);
                server.RemoveRacersChangedEventHandler(this._dataChangedEventHandler);
                server.RemoveMaximumPlayersChangedEventHandler(this._dataChangedEventHandler);
            }
        }

        /// <summary>
        /// Orders rows by the server in each Tag rather than by cell text, so the occupation column
        /// can compare numbers.
        /// </summary>
        private class ListViewItemComparer : IComparer
        {
            private int col;
            private SortOrder sortOrder;
            private CompareInfo compareInfo;

            public ListViewItemComparer()
                : this(0, SortOrder.Ascending)
            {
            }

            public ListViewItemComparer(int column, SortOrder sortOrder)
            {
                this.col = column;
                this.sortOrder = sortOrder;
                this.compareInfo = CultureInfo.CurrentCulture.CompareInfo;
            }

            public int Compare(object x, object y)
            {
                LfsServerInfo x_server = (LfsServerInfo)((ListViewItem)x).Tag;
                LfsServerInfo y_server = (LfsServerInfo)((ListViewItem)y).Tag;

                // An unknown column index falls to default and compares all rows as equal.
                switch (col)
                {
                    case SubItemIndexName:
                        return this.compareText(x_server.DisplayName, y_server.DisplayName);

                    case SubItemIndexTrack:
                        return this.compareText(x_server.Track.ToString(), y_server.Track.ToString());

                    case SubItemIndexAllowedCars:
                        return this.compareText(x_server.AllowedCarsText, y_server.AllowedCarsText);

                    case SubItemIndexOccupation:
                        // With sortOrder ascending, compareInt(y, x) puts the most first: x with 5
                        // racers and y with 3 gives 3.CompareTo(5) = -1, so x comes first. When
                        // racer counts are equal, the larger maximum wins, so 8/16 comes before
                        // 8/12.
                        if (x_server.AmountOfRacers == y_server.AmountOfRacers)
                        {
                            // [IMPORTANT] Statics are set the other way around (default sorted by maximum players descending)
                            return this.compareInt(y_server.MaximumPlayers, x_server.MaximumPlayers);
                        }
                        else
                        {
                            // [IMPORTANT] Statics are set the other way around (default sorted by amount of racers descending)
                            return this.compareInt(y_server.AmountOfRacers, x_server.AmountOfRacers);
                        }

                    default:
                        return 0;
                }
            }


            /// <summary>
            /// Culture-aware, case-insensitive text comparison; descending swaps the operands
            /// instead of negating the result.
            /// </summary>
            private int compareText(string text1, string text2)
            {
                if (this.sortOrder == SortOrder.Ascending)
                {
                    return this.compareInfo.Compare(text1, text2, CompareOptions.IgnoreCase | CompareOptions.StringSort);
                }
                else
                {
                    return this.compareInfo.Compare(text2, text1, CompareOptions.IgnoreCase | CompareOptions.StringSort);
                }
            }

            /// <summary>
            /// Descending swaps the operands; since the occupation case already passes them
            /// reversed, descending there puts the fewest racers first.
            /// </summary>
            private int compareInt(int int1, int int2)
            {
                if (this.sortOrder == SortOrder.Ascending)
                {
                    return int1.CompareTo(int2);
                }
                else
                {
                    return int2.CompareTo(int1);
                }
            }
        }
    }
}
