/*
 * Keeps store items in a SortedDictionary ordered by key with its default comparer, so keys must
 * be comparable. Add keeps the first value for a duplicate key, while the key indexer's setter
 * overwrites it. GetItemList and the integer indexer read values in ascending key order.
 */
using System;
using System.Collections;

using System.Collections.Generic;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// This is a sorted dictionary store.
	/// </summary>
	internal class SortedDictionaryStore : IStoreDict
	{
		private IComparer Comparer = new SortedListComparer();

		Type StoreType;

		SortedDictionary<object,object> m_SortedDictionaryStore;

		public SortedDictionaryStore(Type StoreType)
		{
			m_SortedDictionaryStore = new SortedDictionary<object,object>();	
			this.StoreType = StoreType;
		}

		public virtual void Add(object key, object storeItem)
		{
			try
			{
				// A duplicate key makes Add throw ArgumentException, which is caught here, so the
				// existing value stays and only a console line is written.
				m_SortedDictionaryStore.Add(key, storeItem);
			}
			catch (ArgumentException)
			{
				Console.WriteLine("An element already exists.");
			}
			
		}

		public virtual object Get(object key)
		{
			if(m_SortedDictionaryStore.ContainsKey(key))
				return m_SortedDictionaryStore[key];
			else
				return null;
		}

		public virtual object[] GetItemList()
		{
			// The array's element type is StoreType, and the cast to object[] holds only for
			// reference types, e.g. typeof(string) gives a string[] viewed as object[].
			var itemList = (object[]) Array.CreateInstance(StoreType, m_SortedDictionaryStore.Count);

			m_SortedDictionaryStore.Values.CopyTo(itemList, 0);
	
			return itemList;
		}

		public string Name { get { return Count().ToString() + " items"; } }

		public object[] ItemList { get { return GetItemList(); } }

		public object this[int index]
		{
			get
			{
				if (index >= 0 && index < Count())
				{
					// Copies every value on each call, so reading any index costs time
					// proportional to Count.
					return new List<object>(m_SortedDictionaryStore.Values)[index];
				}
				else
				{
					return null;
				}
			}
		}

        public virtual bool Contains(object key)
        {
            // A key stored with a null value also gives false.
            return (Get(key) != null) ? true : false;
        }

        public void Remove(object key)
        {
            m_SortedDictionaryStore.Remove(key);
        }

		public void Clear()
		{
			m_SortedDictionaryStore.Clear();
		}

		public virtual int Count()
		{
			return m_SortedDictionaryStore.Count;
		}




        public object this[object key]
        {
            get
            {
                if (key != null && m_SortedDictionaryStore.ContainsKey(key))
                    return m_SortedDictionaryStore[key];

                return null;
            }
            set
            {
                m_SortedDictionaryStore[key] = value;
            }
        }
    }

    public class SortedKeyListComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            System.IComparable X = (System.IComparable)x;
            IComparable Y = (IComparable)y;
            // Both arguments are cast to IComparable, so a non-comparable argument throws
            // InvalidCastException.
            return X.CompareTo(Y);
        }
    }
}
