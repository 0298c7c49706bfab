using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EV.Windows.Forms
{
    /// <summary>
    /// hook up like this:
    /// this.myListViewCtrl.ListViewItemSorter = new ListViewTextSort(m_column, m_ascending);
    /// </summary>
    public class ListViewTextSort : IComparer
    {
        /// <summary>
        /// Column index into SubItems. Index 0 is the item's own text; rows with fewer sub items
        /// sort as if that column were empty.
        /// </summary>
        int m_column;
        bool m_ascending;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sortColumn">the column to use for text based sorting</param>
        /// <param name="ascending">if true sort ascending, if false sort descending</param>
        public ListViewTextSort(int sortColumn, bool ascending)
        {
            m_column = sortColumn;
            m_ascending = ascending;
        }

        /// <summary>
        /// performs comparison of the two given listview items
        /// </summary>
        /// <param name="lhs">must be of type ListViewItem</param>
        /// <param name="rhs">must be of type ListViewItem</param>
        /// <returns></returns>
        public int Compare(object lhs, object rhs)
        {
            ListViewItem itemLeft = lhs as ListViewItem;
            ListViewItem itemRight = rhs as ListViewItem;

            // Objects that are not ListViewItems compare as equal, so their relative order is left
            // to the list view.
            if (itemLeft == null || itemRight == null)
            {
                return 0;
            }

            ListViewItem.ListViewSubItemCollection subItemsLeft = itemLeft.SubItems;
            ListViewItem.ListViewSubItemCollection subItemsRight = itemRight.SubItems;

            string valueLeft = subItemsLeft.Count > m_column ? subItemsLeft[m_column].Text : string.Empty;
            string valueRight = subItemsRight.Count > m_column ? subItemsRight[m_column].Text : string.Empty;

            int result = 0;
            // When either value is empty, the base string comparison is used. Empty values sort
            // first in ascending order, and OnCompare overrides never receive an empty string.
            if (valueLeft.Length == 0 || valueRight.Length == 0)
            {
                result = valueLeft.CompareTo(valueRight);
            }
            else
            {
                result = OnCompare(valueLeft, valueRight);
            }

            // Descending order only negates the result, so empty values end up last.
            if (!m_ascending)
            {
                result = -result;
            }

            return result;
        }

        /// <summary>
        /// performs comparison between the two given strings
        /// 
        /// is called by Compare(). can be overloaded to implement custom sort algorithms in derived classes
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        protected virtual int OnCompare(string lhs, string rhs)
        {
            // The comparison is case sensitive and uses the invariant culture, so the order does
            // not change with the user's locale.
            return string.Compare(lhs, rhs, false, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
