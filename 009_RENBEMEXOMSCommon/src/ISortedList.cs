/*
 * Contract for a named list kept in order: items are added and removed by value or position, found
 * by binary or sequential search or IndexOf, and sorted with a supplied IComparer. StoreFactory's
 * CreateBinarySortedList methods return implementations of it, and SortedItemStore wraps one.
 */
using System;
using System.Collections;
namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for ISortedList.
	/// </summary>
	public interface ISortedList
	{
		string Name { get; }

		object this[int index]{get;}
		
		object Get(int pos);
		
		int Add(object storeItem);

		object[] GetItemList();

		void OverwriteIndexedRange(ArrayList srcList, int srcStart, int srcCount);
	
		int Count();

		bool Contains(object storeItem);
		
		int Remove(object storeItem);
		
		void RemoveRange(int start, int count);
		
		void Clear();

		void Sort(IComparer comparer);
	
		int BinarySearch(object value);
		
		int SequentialSearch(object value, IComparer comparer);
		
		int IndexOf(object value);
		
		int IndexOf(object value, int startIndex);
		
		int IndexOf(object value, int startIndex, int count);
		
		void RemoveAt(int index);
		
		void CopyTo(Array array, int index);
		
		void TrimToSize();	
	}
}
