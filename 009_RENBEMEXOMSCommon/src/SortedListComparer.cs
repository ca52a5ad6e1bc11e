using System;
using System.Collections;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// A comparer to sort items in Sortedlist
	/// </summary>
	public class SortedListComparer : IComparer
	{
		#region IComparer Members

		/// <summary>
		/// Compares whether two given objects are in what order
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public int Compare(object x, object y)
		{
			IComparable xx = (IComparable)x;
			IComparable yy = (IComparable)y;
			return xx.CompareTo(yy);
		}
		#endregion
	}
}
