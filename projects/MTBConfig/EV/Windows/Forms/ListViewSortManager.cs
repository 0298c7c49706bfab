using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace EV.Windows.Forms
{
    /// <summary>
    /// Sorts a details list view when a column header is clicked: each column has a comparer type
    /// whose (int column, bool ascending) constructor gives the IComparer; a second click on the
    /// same column reverses the order.
    /// </summary>
    public class ListViewSortManager
    {
        private ListView m_list;
        private Type[] m_comparers;
        private int m_column = -1;
        private SortOrder m_order = SortOrder.None;

        public ListViewSortManager(ListView list, Type[] comparers)
        {
            m_list = list;
            m_comparers = comparers;
            m_list.ColumnClick += new ColumnClickEventHandler(this.OnColumnClick);
        }

        public void SetComparerTypes(Type[] comparers)
        {
            m_comparers = comparers;
            m_column = -1;
            m_order = SortOrder.None;
        }

        public void Sort(int column, SortOrder order)
        {
            if (column < 0 || column >= m_comparers.Length || order == SortOrder.None)
            {
                m_list.ListViewItemSorter = null;
                return;
            }
            m_column = column;
            m_order = order;
            m_list.ListViewItemSorter = (IComparer)Activator.CreateInstance(m_comparers[column], column, order == SortOrder.Ascending);
        }

        private void OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            Sort(e.Column, (e.Column == m_column && m_order == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending);
        }
    }

    /// <summary>
    /// Numeric column: both texts parsed as double (invariant culture); texts that do not parse
    /// sort as text.
    /// </summary>
    public class ListViewDoubleSort : ListViewTextSort
    {
        public ListViewDoubleSort(int sortColumn, bool ascending)
            : base(sortColumn, ascending)
        {
        }

        protected override int OnCompare(string lhs, string rhs)
        {
            double left, right;
            if (double.TryParse(lhs, NumberStyles.Float, CultureInfo.InvariantCulture, out left)
                && double.TryParse(rhs, NumberStyles.Float, CultureInfo.InvariantCulture, out right))
            {
                return left.CompareTo(right);
            }
            return base.OnCompare(lhs, rhs);
        }
    }
}
