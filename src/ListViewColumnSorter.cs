using System;
using System.Collections;
using System.Windows.Forms;

namespace LJ_Sec
{
	/// <summary>
	/// Compares two rows of a ListView by one column, so the list can be sorted on it
	/// </summary>
	public class ListViewColumnSorter : IComparer
	{
		public int SortColumn = 0;
		public SortOrder Order = SortOrder.None;

		public int Compare(object x, object y)
		{
			string a = ((ListViewItem)x).SubItems[SortColumn].Text;
			string b = ((ListViewItem)y).SubItems[SortColumn].Text;
			DateTime da, db;
			int result;
			// Texts that read as dates compare as dates, other texts ignore case
			if (DateTime.TryParse(a, out da) && DateTime.TryParse(b, out db))
				result = DateTime.Compare(da, db);
			else
				result = String.Compare(a, b, true);
			if (Order == SortOrder.Descending)
				return -result;
			return Order == SortOrder.Ascending ? result : 0;
		}
	}
}
