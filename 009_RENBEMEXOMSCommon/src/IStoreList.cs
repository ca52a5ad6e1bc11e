/*
 * Declares a named store contract for untyped objects with ArrayList-like members: items are
 * reached through an indexer, Get or IndexOf, added with or without an IComparer, found by linear
 * or binary search, sorted, inserted or removed by position, and copied to arrays or from other
 * stores.
 */
using System;
using System.Collections;

namespace RENBEMEX.OMS.Common
{
	public interface IStoreList 
	{
		string Name
		{ 
			get; 
		}
		
		object this[int index]
		{
			get;
			set;
		}

		object Get(int pos);
		int Add(object storeItem);
		int Add(object storeItem, IComparer comparer);
		object[] GetItemList();
		object[] GetItemList(int startPosition);
		int Count();
		bool Contains(object item);
		int Remove(object item);
		void Clear();
        void CopyFrom(IStoreList list);
		void CopyFrom(IStoreList list, int startPosition);
        void CopyTo(System.Array array);
        void CopyTo(System.Array array, int index);
        void CopyTo(int index, Array array, int arrayIndex, int count);
		/// <summary>
		/// A binary search only gives meaningful results if the list is already ordered by the same
		/// comparison it searches with, so Sort should use the matching comparer first.
		/// </summary>
		int BinarySearch(object value);
		int BinarySearch(object value, IComparer comparer);
        int Search(object value, IComparer comparer);
		int Search(object value, IComparer comparer, int startPos);
        int BinarySearch(int index, int count, object value, IComparer comparer);
        void Sort(IComparer comparer);
        int IndexOf(object value);
        int IndexOf(object value, int startIndex);
        int IndexOf(object value, int startIndex, int count);
        void Insert(int index, object value);
        void RemoveAt(int index);
        void TrimToSize();
	}
}
