/*
 * Lists RFactorBuddyInfo entries in a ListView that re-sorts when a column header is clicked. The
 * click handler tracks the last column and order and installs a new ListViewItemComparer. That
 * comparer reads each row's buddy from Tag, puts online buddies before offline ones, and then
 * compares the clicked column's cell text.
 */
using System.Windows.Forms;
using syneRia.Modules.RFactorUtil;

namespace syneRia.Modules.RFactorUtil.Gui.Controls
{
	/// <summary>
	/// A ListView that is capable of sorting rFactor buddy info instances.
	/// </summary>
	public class ListViewRFactorBuddyInfo : System.Windows.Forms.ListView
	{
		
		#region enums, constants, delegates

		#endregion

		#region Member Variables
		/// <summary>
		/// Last sorted column and its order. They start as column 0 ascending, matching the
		/// constructor's comparer, so a first click on column 0 flips the sort to descending.
		/// </summary>
		private int currentColumnClicked = 0;
		private System.Windows.Forms.SortOrder currentSortOrder = System.Windows.Forms.SortOrder.Ascending;
		#endregion

		#region constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public ListViewRFactorBuddyInfo()
		{
			this.ColumnClick += new ColumnClickEventHandler(ListViewRFactorBuddyInfo_ColumnClick);
			this.ListViewItemSorter = new ListViewItemComparer();
		}
		#endregion

		#region functions (publics then internals then privates)

		#endregion

		#region EventHandlers
		/// <summary>
		/// Note: For reasoning and explanation of below implementation discussion goes on here: http://bytes.com/forum/thread63986.html
		/// </summary>
		private void ListViewRFactorBuddyInfo_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Clicking the same column again toggles the order, and clicking any other column
			// starts ascending. For example, clicking column 2 twice gives ascending and then
			// descending.
			if(e.Column == currentColumnClicked)
				currentSortOrder = (currentSortOrder == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
			else
				currentSortOrder = SortOrder.Ascending;
			currentColumnClicked = e.Column;
			// Assigning a new comparer makes the ListView re-sort its items with it.
			this.ListViewItemSorter = new ListViewItemComparer(e.Column, currentSortOrder);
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
				// Every item's Tag must hold an RFactorBuddyInfo or the cast fails. Online buddies
				// precede offline ones in either order, and only ties on that are settled by
				// ordinal, case-ignoring text at col, with x and y swapped for descending.
				RFactorBuddyInfo xbuddyInfo = (RFactorBuddyInfo)((System.Windows.Forms.ListViewItem)x).Tag;
				RFactorBuddyInfo ybuddyInfo = (RFactorBuddyInfo)((System.Windows.Forms.ListViewItem)y).Tag;
				
				//Handle online/offline first
				if(xbuddyInfo.IsOnline != ybuddyInfo.IsOnline)
					if(!xbuddyInfo.IsOnline)
						return 1;
					else
						return -1;

				//Handle other cases
				if(sortOrder == SortOrder.Ascending)
					return compareInfo.Compare(((System.Windows.Forms.ListViewItem)x).SubItems[col].Text, ((System.Windows.Forms.ListViewItem)y).SubItems[col].Text, System.Globalization.CompareOptions.OrdinalIgnoreCase);
				else
					return compareInfo.Compare(((System.Windows.Forms.ListViewItem)y).SubItems[col].Text, ((System.Windows.Forms.ListViewItem)x).SubItems[col].Text, System.Globalization.CompareOptions.OrdinalIgnoreCase);
			}
		}
		#endregion
	}
}
