using System;
using System.Collections;
using System.Threading;
namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for ListSyncStore.
	/// </summary>
	//Thread safe class
	[Serializable]
	internal  class ListSyncStore: IStoreList
	{
		private ArrayList m_StoreItemList;
		private Type StoreType;
		private CustomRWLock rwlStore;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of list.</param>
		public ListSyncStore(string name)
		{
			SetName(name);
			m_StoreItemList = new ArrayList();
			StoreType = typeof(object);
			rwlStore = new CustomRWLock();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of list.</param>
		/// <param name="capacity">Initial list capacity.</param>
		public ListSyncStore(string name, int capacity)
		{
			SetName(name);
			m_StoreItemList = new ArrayList(capacity);
			StoreType = typeof(object);
			rwlStore = new CustomRWLock();
		}
	
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of list.</param>
		/// <param name="type">Type of list.</param>
		public ListSyncStore(string name, Type type)
		{
			if(type == null) 
			{
				StoreType = typeof(object);
			}
			else
			{
				StoreType = type;
			}
			SetName(name);
			m_StoreItemList = new ArrayList();
			rwlStore = new CustomRWLock();
		}
	
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of list.</param>
		/// <param name="capacity">Initial list capacity.</param>
		/// <param name="type">Type of list.</param>
		public ListSyncStore(string name, int capacity, Type type)
		{
			if(type == null) 
			{
				StoreType = typeof(object);
			}
			else
			{
				StoreType = type;
			}
			SetName(name);
			m_StoreItemList = new ArrayList(capacity);
			rwlStore = new CustomRWLock();
		}
	
		/// <summary>
		/// Description of the list, giving its item count
		/// </summary>
		public string Name
		{
			get
			{	
				return Count().ToString()+" items";
			}
		}

		private void SetName(string name)
		{
		}

		/// <summary>
		/// Native IList
		/// </summary>
		protected ArrayList  StoreItemList
		{
			get {return m_StoreItemList;}
		}
		/// <summary>
		/// Indexer
		/// </summary>
		public object this[int index] 
		{
			get 
			{
				if(index >=0 && index < Count())
				{
					rwlStore.AcquireReaderLock(Timeout.Infinite);
					try
					{
						return m_StoreItemList[index];
					}
					finally
					{
						rwlStore.ReleaseReaderLock();
					}
				}
				else
				{
					return null;
				}
			}
			set
			{
				rwlStore.AcquireWriterLock(Timeout.Infinite);
				try
				{
					m_StoreItemList[index] = value;
				}
				finally
				{
					rwlStore.ReleaseWriterLock();
				}
			}
		}	
	
	

		/// <summary>
		/// Return the value at  specified position
		/// </summary>
		public virtual object Get(int pos)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList[pos];
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}
		
		/// <summary>
		/// Inserts value at the last and returns the position where it is inserted.
		/// </summary>
		/// <param name="storeItem">Item to be inserted.</param>
		/// <returns>Index where storeItem is inserted.</returns>
		public virtual int Add(object storeItem)
		{
			int retVal = 0;
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				retVal =  m_StoreItemList.Add(storeItem); 
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
			return retVal;
		}

		/// <summary>
		/// Inserts value to the list in order. List needs not be presorted.
		/// </summary>
		/// <param name="storeItem">Item to be inserted</param>
		/// <param name="comparer">IComparer object</param>
		/// <returns>Position at which value is added.</returns>
		public int Add(object storeItem, IComparer comparer)
		{
			if(storeItem ==  null) 
			{
				throw new ArgumentNullException("storeItem", "storeItem cannot be null while adding to IStoreList");
			}
			if(comparer == null) 
			{
				throw new ArgumentNullException("comparer", "comparer cannot be null while adding storeItem to IStoreList");
			}
			int pos = 0, alternatePos;
			int retVal = 0;
			
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
			if(m_StoreItemList.Count == 0)
			{
				retVal = m_StoreItemList.Add(storeItem);
				return retVal;
			}

			pos = BinarySearch(storeItem, comparer);
			if(pos >= 0)
			{
				retVal = pos;
				m_StoreItemList.Insert(retVal, storeItem); 
			}
			else
			{
				alternatePos = ~pos;
				if(alternatePos < StoreItemList.Count)
				{
					object objChk = StoreItemList[alternatePos];
					if(comparer.Compare(objChk, storeItem) < 0)
					{
					
						retVal = alternatePos + 1;
					}
					else
					{
						retVal = alternatePos;
					}
				
					m_StoreItemList.Insert(retVal, storeItem); 
				}
				else
				{
					retVal = m_StoreItemList.Add(storeItem);
				}
			}
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
			return retVal;
		}
		
		/// <summary>
		/// Returns items of the list in an array.
		/// </summary>
		/// <returns>Items of the list in an object Array.</returns>
		public virtual object[] GetItemList()
		{
			object[] myArray;
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				myArray = (object[])Array.CreateInstance(StoreType, m_StoreItemList.Count);
				m_StoreItemList.CopyTo(myArray, 0);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
			return myArray;
		}

		/// <summary>
		/// Returns items of the list beginning from specified index in an array.
		/// </summary>
		/// <param name="startPosition">Index from which to start copy to the Array.</param>
		/// <returns>Items of the list from specified index in an object Array.</returns>
		public object[] GetItemList(int startPosition)
		{
			object[] myArray;
			int length = 0;
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{   
				length = m_StoreItemList.Count - startPosition;
				if(length < 0)
				{
					throw new IndexOutOfRangeException("startPosition higher or equal to the item counts.");
				}
				myArray = (object[])Array.CreateInstance(StoreType, length);
				if(length > 0)
				{
					m_StoreItemList.CopyTo(startPosition, myArray, 0, length);
				}
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
			return myArray;
		}
		
		/// <summary>
		/// Returns total number of items in the list.
		/// </summary>
		/// <returns>Total number of items.</returns>
		public virtual int Count()
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList.Count;
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}
		
		/// <summary>
		/// Determines whether a value is in list.
		/// </summary>
		/// <param name="storeItem">Value to be checked for in the list.</param>
		/// <returns>True if already exists else False.</returns>
		public virtual bool Contains(object storeItem)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList.Contains(storeItem);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}
		
		/// <summary>
		/// Removes an item from the list.
		/// </summary>
		/// <param name="storeItem">Item to be removed from the list.</param>
		/// <returns>Index of the item just removed.</returns>
		public virtual int Remove(object storeItem)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				int foundIndex = IndexOf(storeItem);
				if(foundIndex >= 0)
				{
					m_StoreItemList.RemoveAt(foundIndex);
					return foundIndex;
				}
				else
				{
					return -1;
				}
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}
		/// <summary>
		/// Removes all items from the list.
		/// </summary>
		public void Clear()
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				m_StoreItemList.Clear();
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Copies items from another IStoreList to itself.
		/// </summary>
		/// <param name="list">IStoreList whose items are to be copied.</param>
		public void CopyFrom(IStoreList list)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				StoreItemList.AddRange(list.GetItemList());
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Copies items from another IStoreList to itself from specified 
		/// position.
		/// </summary>
		/// <param name="list">IStoreList whose items are to be copied</param>
		/// <param name="startPosition">Index from which items of list to be copied.</param>
		public void CopyFrom(IStoreList list, int startPosition)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				StoreItemList.AddRange(list.GetItemList(startPosition));
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}
		
		/// <summary>
		/// Copies items of list into Array.
		///	</summary>
		/// <param name="array">Array to which items of list is to be copied.</param>
		public void CopyTo(Array array)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				StoreItemList.CopyTo(array);
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}
		
		/// <summary>
		/// Copies the items of list into Array beginning from the specified
		/// Index.
		/// </summary>
		/// <param name="array">Array to which items of list is to be copied.</param>
		/// <param name="index">Starting index of the Array.</param>
		public void CopyTo(Array array, int index)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				StoreItemList.CopyTo(array, index);
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}
		
		/// <summary>
		/// Copies the items of list into Array beginning from the specified
		/// Index accross specified range.
		/// </summary>
		/// <param name="index">Starting index of list</param>
		/// <param name="array">Array to which items of list is to be copied.</param>
		/// <param name="arrayIndex">Starting index of the Array.</param>
		/// <param name="count">Number of items from the List to be copied.</param>
		public void CopyTo(int index, Array array, int arrayIndex, int count)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				StoreItemList.CopyTo(index, array, arrayIndex, count);
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// BinarySearch value.
		/// </summary>
		/// <param name="value">Item whose index has to searched in the list.</param>
		/// <returns>Index of the item in the list.</returns>
		public int BinarySearch(object value)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList.BinarySearch(value);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}
		/// <summary>
		/// BinarySearch value.
		/// </summary>
		/// <param name="value">Item whose index has to searched in the list.</param>
		/// <param name="comparer">An IComparer object for doing comparison during search.</param>
		/// <returns>Index of the item in the list.</returns>
		public int BinarySearch(object value, IComparer comparer)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList.BinarySearch(value, comparer);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}
		/// <summary>
		/// BinarySearch value from specified position.
		/// </summary>
		/// <param name="index">Index from which search has to be done.</param>
		/// <param name="count">Number of items till which search has to be done.</param>
		/// <param name="value">Item whose index has to searched in the list.</param>
		/// <param name="comparer">An IComparer object for doing comparison during search.</param>
		/// <returns>Index of the item in the list.</returns>
		public int BinarySearch(int index, int count, object value, IComparer comparer)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList.BinarySearch(index, count, value, comparer);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}
		
		/// <summary>
		/// Sequential search of the value
		/// </summary>
		/// <param name="value">Item to be searched.</param>
		/// <param name="comparer">An IComparer object for doing comparison during search.</param>
		/// <returns>Index of the item </returns>
		public int Search(object value, IComparer comparer)
		{
			return Search(value, comparer, 0);
		}
	    /// <summary>
	    /// Sequential search of the value
	    /// </summary>
	    /// <param name="value">Item to be searched.</param>
	    /// <param name="comparer">An IComparer object for doing comparison during search.</param>
		/// <param name="startPos">Index from where sequential search will be done.</param>
		/// <returns>Index of the list where item is found otherwise -1.</returns>
		public int Search(object value, IComparer comparer, int startPos)
		{
			bool found = false;
			
			int cnt = startPos;
			
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			
			try
			{
				while(cnt < Count())
				{
					if(comparer.Compare(value, this[cnt]) == 0)
					{
						found = true;
						break;
					}
					cnt++;
				}
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
			if(found)
			{
				return cnt;
			}
			return -1;
		}
		
		/// <summary>
		/// Sorts the list.
		/// </summary>
		/// <param name="comparer">An IComparer object for doing sorting.</param>
		public void Sort(IComparer comparer)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				StoreItemList.Sort(comparer);
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}
		
		/// <summary>
		/// Returns index of the specified value.
		/// </summary>
		/// <param name="value">Value for which to get position.</param>
		/// <returns>Index of the item.</returns>
		public int IndexOf(object value)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList.IndexOf(value);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}
		/// <summary>
		/// Returns index of the specified value starting from specified index.
		/// </summary>
		/// <param name="value">Value for which to get position.</param>
		/// <param name="startIndex">Index from which search to be done.</param>
		/// <returns>Index of the item.</returns>
		public int IndexOf(object value, int startIndex)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList.IndexOf(value, startIndex);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}
		/// <summary>
		/// Returns index of the specified value starting from specified index and
		/// number of items specified.
		/// </summary>
		/// <param name="value">Value for which to get position.</param>
		/// <param name="startIndex">Index from which search to be done.</param>
		/// <param name="count">Number of items to be searched.</param>
		/// <returns>Index of the item.</returns>
		public int IndexOf(object value, int startIndex, int count)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList.IndexOf(value, startIndex, count);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}
		
		/// <summary>
		/// Insert the value at specified index.
		/// </summary>
		/// <param name="index">Index at which to write the value.</param>
		/// <param name="value">Value item to same at the index.</param>
		public void Insert(int index, object value)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				m_StoreItemList.Insert(index, value);
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Removes item from the specified index
		/// </summary>
		public void RemoveAt(int index)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				m_StoreItemList.RemoveAt(index);
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}
		
		/// <summary>
		/// Sets the capacity of list to the actual items in the list.
		/// </summary>
		public void TrimToSize()
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				m_StoreItemList.TrimToSize();
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}
		
		/// <summary>
		/// Name of the object
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			return Name;
		}
	}
}
