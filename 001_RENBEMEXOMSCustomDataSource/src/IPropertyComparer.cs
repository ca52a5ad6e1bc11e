/*
 * A non-generic comparer that also reports which property index it compares and carries a settable
 * sort direction.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace RENBEMEX.OMS.CustomDataSource
{
    public interface IPropertyComparer : System.Collections.IComparer
    {
        int PropertyIndex { get; }

        ListSortDirection SortDirection { get; set; }
    }
}
