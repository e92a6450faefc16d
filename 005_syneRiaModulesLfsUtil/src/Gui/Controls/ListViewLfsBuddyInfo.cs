/*
 * ListView of buddies whose rows are ordered by a comparer that puts online buddies ahead of
 * offline ones and then orders them by the text of the last clicked column. Each column click
 * swaps in a new comparer. Clicking the same column again flips the order, and clicking a
 * different column starts ascending. Each row's Tag must hold an LfsBuddyInfo, since the comparer
 * casts it without checking.
 */
using System.Collections;
using System.Windows.Forms;
using System.Globalization;

namespace syneRia.Modules.LfsUtil.Gui.Controls
{
    public class ListViewLfsBuddyInfo : ListView
    {
        /// <summary>
        /// Starts at column 0, so the first click on column 0 sorts it descending rather than
        /// ascending.
        /// </summary>
        private int currentColumnClicked = 0;
        private SortOrder currentSortOrder = SortOrder.Ascending;

        public ListViewLfsBuddyInfo()
        {
            this.ColumnClick += new ColumnClickEventHandler(ListViewLfsBuddyInfo_ColumnClick);
            this.ListViewItemSorter = new ListViewItemComparer();
        }

        private void ListViewLfsBuddyInfo_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column == this.currentColumnClicked)
            {
                this.currentSortOrder = (this.currentSortOrder == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
            }
            else
            {
                this.currentSortOrder = SortOrder.Ascending;
            }

            this.currentColumnClicked = e.Column;
            // Assigning a new sorter makes the ListView re-sort its items with it.
            this.ListViewItemSorter = new ListViewItemComparer(e.Column, this.currentSortOrder);
        }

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
                LfsBuddyInfo x_buddyInfo = (LfsBuddyInfo)((ListViewItem)x).Tag;
                LfsBuddyInfo y_buddyInfo = (LfsBuddyInfo)((ListViewItem)y).Tag;

                // online buddies go first, offline buddies go last
                if (x_buddyInfo.IsOnline != y_buddyInfo.IsOnline)
                {
                    // This check runs before sortOrder is consulted, so online buddies stay first
                    // in descending order too.
                    return (x_buddyInfo.IsOnline) ? -1 : 1;
                }

                if (this.sortOrder == SortOrder.Ascending)
                {
                    return compareInfo.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text, CompareOptions.IgnoreCase | CompareOptions.StringSort);
                }
                else
                {
                    // Descending swaps the operands, so with texts "a" and "b" the result flips
                    // and "b" comes first; IgnoreCase makes "A" and "a" compare equal.
                    return compareInfo.Compare(((ListViewItem)y).SubItems[col].Text, ((ListViewItem)x).SubItems[col].Text, CompareOptions.IgnoreCase | CompareOptions.StringSort);
                }
            }
        }
    }
}
