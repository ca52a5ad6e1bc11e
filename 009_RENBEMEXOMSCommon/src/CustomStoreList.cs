using System;
using System.Collections;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// ListLockStore                     - A List store with Lock statements for synchronisation
	/// ListStore                         - General List just wrapping up the standard ArrayList class functionality.
	/// 
	/// Class contains all the above store classes that are faster than SortedList(slowest) and specialised for large 
	/// size collection. SortedList maintains more things than HashTable (other store classes) and hence is 
	/// slower than any other store of similar kind as it guarantees the list is what is expected. The Hash tables
	/// do not maintain the order.
	/// </summary>

	[Serializable]
	internal class ListLockStore : IStoreList
	{
		private ArrayList m_StoreItemList;
		private Type StoreType;

		/// <summary>
		/// This property is read only and returns number of items in the store
		/// </summary>
		public string Name
		{
			get { return Count().ToString() + " items"; }
		}

		private void SetName(string name)
		{

		}

		protected ArrayList StoreItemList
		{
			get { return m_StoreItemList; }
		}

		/// <summary>
		/// This indexer can be used to access the items stored like
		/// an array.
		/// </summary>	
		public object this[int index]
		{
			get
			{
				if ((index >= 0) && (index < Count()))
				{
					lock (m_StoreItemList)
					{
						return m_StoreItemList[index];
					}
				}
				return null;
			}
			set
			{
				lock (m_StoreItemList)
				{
					m_StoreItemList[index] = value;
				}
			}
		}

		#region Constructors
		public ListLockStore(string name)
		{
			SetName(name);
			m_StoreItemList = new ArrayList();
			StoreType = typeof(object);
		}

		public ListLockStore(string name, int capacity)
		{
			SetName(name);
			m_StoreItemList = new ArrayList(capacity);
			StoreType = typeof(object);
		}

		public ListLockStore(string name, Type type)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new ArrayList();
		}

		public ListLockStore(string name, int capacity, Type type)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new ArrayList(capacity);
		}

		#endregion Constructors

		#region IStoreList Members

		public virtual object Get(int pos)
		{
			lock (m_StoreItemList)
			{
				return m_StoreItemList[pos];
			}
		}

		public virtual int Add(object storeItem)
		{
			if (storeItem == null)
				throw new ArgumentNullException("storeItem", "storeItem cannot be null while adding to IStoreList");

			int retVal = 0;
			lock (m_StoreItemList)
			{
				retVal = m_StoreItemList.Add(storeItem);
			}
			return retVal;
		}

		public int Add(object storeItem, IComparer comparer)
		{
			if (storeItem == null)
				throw new ArgumentNullException("storeItem", "storeItem cannot be null while adding to IStoreList");
			if (comparer == null)
				throw new ArgumentNullException("comparer", "comparer cannot be null while adding storeItem to IStoreList");

			int position;
			int tempInsertPoint;
			int retVal = 0;
			lock (m_StoreItemList)
			{
				if (m_StoreItemList.Count == 0)
				{
					retVal = m_StoreItemList.Add(storeItem);
					return retVal;
				}

				position = this.BinarySearch(storeItem, comparer);

				//Prepare insert
				if (position >= 0)
				{
					retVal = position;
					m_StoreItemList.Insert(retVal, storeItem);
				}
				else //Insert between 2 items
				{
					tempInsertPoint = ~position;
					if (tempInsertPoint < this.StoreItemList.Count)
					{
						object item = this.StoreItemList[tempInsertPoint];
						if (comparer.Compare(item, storeItem) < 0)
							retVal = tempInsertPoint + 1;
						else
							retVal = tempInsertPoint;

						m_StoreItemList.Insert(retVal, storeItem);
					}
					else
					{
						//Add at end
						retVal = m_StoreItemList.Add(storeItem);
					}

				}//else
			}
			return retVal;
		}

		public virtual object[] GetItemList()
		{
			object[] itemList;
			lock (m_StoreItemList)
			{
				itemList = (object[])Array.CreateInstance(StoreType, m_StoreItemList.Count);
				m_StoreItemList.CopyTo(itemList, 0);
			}
			return itemList;
		}

		public object[] GetItemList(int startPosition)
		{
			object[] itemList;
			int count = 0;
			lock (m_StoreItemList)
			{
				count = m_StoreItemList.Count - startPosition;
				if (count < 0)
				{
					throw new IndexOutOfRangeException("startPosition higher or equal to the item counts.");
				}
				itemList = (object[])Array.CreateInstance(StoreType, count);
				if (count > 0)
				{
					m_StoreItemList.CopyTo(startPosition, itemList, 0, count);
				}
			}
			return itemList;
		}

		public virtual int Count()
		{
			lock (m_StoreItemList)
			{
				return m_StoreItemList.Count;
			}
		}

		public virtual bool Contains(object storeItem)
		{
			bool result = false;
			lock (m_StoreItemList)
			{
				result = m_StoreItemList.Contains(storeItem);
			}
			return result;
		}

		public virtual int Remove(object storeItem)
		{
			lock (m_StoreItemList)
			{
				int foundPosition = this.IndexOf(storeItem);
				if (foundPosition >= 0)
				{
					m_StoreItemList.RemoveAt(foundPosition);
					return foundPosition;
				}
				else
					return -1;
			}
		}

		#endregion

		/// <summary>
		/// Clears the items store
		/// </summary>
		public void Clear()
		{
			lock (m_StoreItemList)
			{
				m_StoreItemList.Clear();
			}
		}

		/// <summary>
		/// Copies all the items into this list from the input list
		/// </summary>
		/// <param name="list"></param>
		public void CopyFrom(IStoreList list)
		{
			lock (m_StoreItemList)
			{
				this.StoreItemList.AddRange(list.GetItemList());
			}
		}

		/// <summary>
		/// Copies all the items starting from the position into this list from the input list
		/// </summary>
		/// <param name="list"></param>
		public void CopyFrom(IStoreList list, int startPosition)
		{
			lock (m_StoreItemList)
			{
				this.StoreItemList.AddRange(list.GetItemList(startPosition));
			}
		}

		/// <summary>
		/// Copies its elements to the specified array. 
		/// </summary>
		/// <param name="array"></param>
		public void CopyTo(Array array)
		{
			lock (m_StoreItemList)
			{
				this.StoreItemList.CopyTo(array);
			}
		}

		/// <summary>
		/// Copies its elements to the specified array. 
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index)
		{
			lock (m_StoreItemList)
			{
				this.StoreItemList.CopyTo(array, index);
			}
		}

		/// <summary>
		/// Copies its elements to the specified array. 
		/// </summary>
		/// <param name="index"></param>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		/// <param name="count"></param>
		public void CopyTo(int index, Array array, int arrayIndex, int count)
		{
			lock (m_StoreItemList)
			{
				this.StoreItemList.CopyTo(index, array, arrayIndex, count);
			}
		}

		/// <summary>
		/// Uses the IComparable.CompareTo method to determine whether two elements are equal.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int BinarySearch(object value)
		{
			lock (m_StoreItemList)
			{
				return this.StoreItemList.BinarySearch(value);
			}
		}

		/// <summary>
		/// Uses the IComparable interface implemented by each element of the sorted array and the specified object to determine whether two elements are equal.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="comparer"></param>
		/// <returns></returns>
		public int BinarySearch(object value, IComparer comparer)
		{
			lock (m_StoreItemList)
			{
				return this.StoreItemList.BinarySearch(value, comparer);
			}
		}

		/// <summary>
		/// Searches with the range of item indexes only
		/// </summary>
		/// <param name="index"></param>
		/// <param name="count"></param>
		/// <param name="comparer"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public int BinarySearch(int index, int count, object value, IComparer comparer)
		{
			lock (m_StoreItemList)
			{
				return this.StoreItemList.BinarySearch(index, count, value, comparer);
			}
		}

		public int Search(object value, IComparer comparer)
		{
			return Search(value, comparer, 0);
		}

		public int Search(object value, IComparer comparer, int startPos)
		{
			bool result = false;
			int retVal = startPos;
			lock (m_StoreItemList)
			{
				for (; retVal < this.Count(); retVal++)
				{
					if (comparer.Compare(value, this[retVal]) == 0)
					{
						result = true;
						break;
					}
				}
			}
			if (result)
				return retVal;
			else
				return -1;
		}

		public void Sort(IComparer comparer)
		{
			lock (m_StoreItemList)
			{
				this.StoreItemList.Sort(comparer);
			}
		}

		/// <summary>
		///  Searches for the specified Object and returns the zero-based index of the first occurrence within the entire ArrayList.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int IndexOf(object value)
		{
			lock (m_StoreItemList)
			{
				return this.StoreItemList.IndexOf(value);
			}
		}

		/// <summary>
		///  Searches for the specified Object and returns the zero-based index of the first occurrence within the range of elements in the ArrayList that starts at the specified index.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="startIndex"></param>
		/// <returns></returns>
		public int IndexOf(object value, int startIndex)
		{
			lock (m_StoreItemList)
			{
				return this.StoreItemList.IndexOf(value, startIndex);
			}
		}

		/// <summary>
		///  Searches for the specified Object and returns the zero-based index of the first occurrence within the range of elements in the ArrayList that starts at the specified index and contains the specified number of elements.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="startIndex"></param>
		/// <param name="count"></param>
		/// <returns></returns>					  
		public int IndexOf(object value, int startIndex, int count)
		{
			lock (m_StoreItemList)
			{
				return this.StoreItemList.IndexOf(value, startIndex, count);
			}
		}

		/// <summary>
		/// Inserts an element into the ArrayList at the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public void Insert(int index, object value)
		{
			lock (m_StoreItemList)
			{
				this.StoreItemList.Insert(index, value);
			}
		}

		/// <summary>
		/// Removes the element at the specified index of the ArrayList.
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			lock (m_StoreItemList)
			{
				this.StoreItemList.RemoveAt(index);
			}
		}

		/// <summary>
		/// Sets the capacity to the actual number of elements in the ArrayList.
		/// </summary>
		public void TrimToSize()
		{
			lock (m_StoreItemList)
			{
				this.StoreItemList.TrimToSize();
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}

	[Serializable]
	internal class ListStore : IStoreList
	{
		private ArrayList m_StoreItemList;
		private Type StoreType;

		/// <summary>
		/// This property is read only and returns number of items in the store
		/// </summary>
		public string Name
		{
			get { return Count().ToString() + " items"; }
		}

		private void SetName(string name)
		{

		}

		protected ArrayList StoreItemList
		{
			get { return m_StoreItemList; }
		}

		/// <summary>
		/// This indexer can be used to access the items stored like
		/// an array.
		/// </summary>	
		public object this[int index]
		{
			get
			{
				if ((index >= 0) && (index < Count()))
				{
					return m_StoreItemList[index];
				}
				return null;
			}
			set
			{
				m_StoreItemList[index] = value;
			}
		}

		#region Constructors
		public ListStore(string name)
		{
			SetName(name);
			m_StoreItemList = new ArrayList();
			StoreType = typeof(object);
		}

		public ListStore(string name, int capacity)
		{
			SetName(name);
			m_StoreItemList = new ArrayList(capacity);
			StoreType = typeof(object);
		}

		public ListStore(string name, Type type)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new ArrayList();
		}

		public ListStore(string name, int capacity, Type type)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new ArrayList(capacity);
		}

		public ListStore(string name, Type type, ICollection items)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new ArrayList(items);
		}

		#endregion Constructors

		#region IStoreList Members

		public virtual object Get(int pos)
		{
			return m_StoreItemList[pos];
		}

		public virtual int Add(object storeItem)
		{
			if (storeItem == null)
				throw new ArgumentNullException("storeItem", "storeItem cannot be null while adding to IStoreList");

			return m_StoreItemList.Add(storeItem);
		}

		public int Add(object storeItem, IComparer comparer)
		{
			if (storeItem == null)
				throw new ArgumentNullException("storeItem", "storeItem cannot be null while adding to IStoreList");
			if (comparer == null)
				throw new ArgumentNullException("comparer", "comparer cannot be null while adding storeItem to IStoreList");

			int position;
			int tempInsertPoint;
			int retVal = 0;

			if (m_StoreItemList.Count == 0)
			{
				retVal = m_StoreItemList.Add(storeItem);
				return retVal;
			}

			position = this.BinarySearch(storeItem, comparer);

			//Prepare insert
			if (position >= 0)
			{
				retVal = position;
				m_StoreItemList.Insert(retVal, storeItem);
			}
			else //Insert between 2 items
			{
				tempInsertPoint = ~position;
				if (tempInsertPoint < this.StoreItemList.Count)
				{
					object item = this.StoreItemList[tempInsertPoint];
					if (comparer.Compare(item, storeItem) < 0)
						retVal = tempInsertPoint + 1;
					else
						retVal = tempInsertPoint;

					m_StoreItemList.Insert(retVal, storeItem);
				}
				else
				{
					//Add at end
					retVal = m_StoreItemList.Add(storeItem);
				}

			}//else

			return retVal;
		}

		public virtual object[] GetItemList()
		{
			object[] itemList = (object[])Array.CreateInstance(StoreType, m_StoreItemList.Count);
			m_StoreItemList.CopyTo(itemList, 0);
			return itemList;
		}

		public object[] GetItemList(int startPosition)
		{
			object[] itemList;
			int count = 0;
			count = m_StoreItemList.Count - startPosition;
			if (count < 0)
			{
				throw new IndexOutOfRangeException("startPosition higher or equal to the item counts.");
			}
			itemList = (object[])Array.CreateInstance(StoreType, count);
			if (count > 0)
			{
				m_StoreItemList.CopyTo(startPosition, itemList, 0, itemList.Length);
			}
			return itemList;
		}

		public virtual int Count()
		{
			return m_StoreItemList.Count;
		}

		public virtual bool Contains(object storeItem)
		{
			return m_StoreItemList.Contains(storeItem);
		}

		private bool Contains(object storeItem, IComparer comparer)
		{
			for (int i = 0; i < this.StoreItemList.Count; i++)
			{
				if (comparer.Compare(storeItem, this.StoreItemList[i]) == 0)
					return true;
			}
			return false;
		}

		public virtual int Remove(object storeItem)
		{
			int foundPosition = this.IndexOf(storeItem);
			if (foundPosition >= 0)
			{
				m_StoreItemList.RemoveAt(foundPosition);
				return foundPosition;
			}
			else
				return -1;
		}

		#endregion

		/// <summary>
		/// Copies all the items into this list from the input list
		/// </summary>
		/// <param name="list"></param>
		public void CopyFrom(IStoreList list)
		{
			this.StoreItemList.AddRange(list.GetItemList());
		}

		/// <summary>
		/// Copies all the items starting from the position into this list from the input list
		/// </summary>
		/// <param name="list"></param>
		public void CopyFrom(IStoreList list, int startPosition)
		{
			this.StoreItemList.AddRange(list.GetItemList(startPosition));
		}

		/// <summary>
		/// Copies its elements to the specified array. 
		/// </summary>
		/// <param name="array"></param>
		public void CopyTo(Array array)
		{
			this.StoreItemList.CopyTo(array);
		}

		/// <summary>
		/// Copies its elements to the specified array. 
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index)
		{
			this.StoreItemList.CopyTo(array, index);
		}

		/// <summary>
		/// Copies its elements to the specified array. 
		/// </summary>
		/// <param name="index"></param>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		/// <param name="count"></param>
		public void CopyTo(int index, Array array, int arrayIndex, int count)
		{
			this.StoreItemList.CopyTo(index, array, arrayIndex, count);
		}

		/// <summary>
		/// Clears the items store
		/// </summary>
		public void Clear()
		{
			m_StoreItemList.Clear();
		}

		/// <summary>
		/// Uses the IComparable.CompareTo method to determine whether two elements are equal.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int BinarySearch(object value)
		{
			return this.StoreItemList.BinarySearch(value);
		}

		/// <summary>
		/// Uses the IComparable interface implemented by each element of the sorted array and the specified object to determine whether two elements are equal.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="comparer"></param>
		/// <returns></returns>
		public int BinarySearch(object value, IComparer comparer)
		{
			return this.StoreItemList.BinarySearch(value, comparer);
		}

		/// <summary>
		/// Searches with the range of item indexes only
		/// </summary>
		/// <param name="index"></param>
		/// <param name="count"></param>
		/// <param name="comparer"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public int BinarySearch(int index, int count, object value, IComparer comparer)
		{
			return this.StoreItemList.BinarySearch(index, count, value, comparer);
		}

		public int Search(object value, IComparer comparer)
		{
			return Search(value, comparer, 0);
		}

		public int Search(object value, IComparer comparer, int startPos)
		{
			bool result = false;
			int retVal = startPos;
			for (; retVal < this.Count(); retVal++)
			{
				if (comparer.Compare(value, this[retVal]) == 0)
				{
					result = true;
					break;
				}
			}
			if (result)
				return retVal;
			else
				return -1;
		}

		public void Sort(IComparer comparer)
		{
			this.StoreItemList.Sort(comparer);
		}

		/// <summary>
		///  Searches for the specified Object and returns the zero-based index of the first occurrence within the entire ArrayList.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int IndexOf(object value)
		{
			return this.StoreItemList.IndexOf(value);
		}

		/// <summary>
		///  Searches for the specified Object and returns the zero-based index of the first occurrence within the range of elements in the ArrayList that starts at the specified index.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="startIndex"></param>
		/// <returns></returns>
		public int IndexOf(object value, int startIndex)
		{
			return this.StoreItemList.IndexOf(value, startIndex);
		}

		/// <summary>
		///  Searches for the specified Object and returns the zero-based index of the first occurrence within the range of elements in the ArrayList that starts at the specified index and contains the specified number of elements.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="startIndex"></param>
		/// <param name="count"></param>
		/// <returns></returns>					  
		public int IndexOf(object value, int startIndex, int count)
		{
			return this.StoreItemList.IndexOf(value, startIndex, count);
		}
		/// <summary>
		/// Inserts an element into the ArrayList at the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public void Insert(int index, object value)
		{
			this.StoreItemList.Insert(index, value);
		}

		/// <summary>
		/// Removes the element at the specified index of the ArrayList.
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			this.StoreItemList.RemoveAt(index);
		}

		/// <summary>
		/// Sets the capacity to the actual number of elements in the ArrayList.
		/// </summary>
		public void TrimToSize()
		{
			this.StoreItemList.TrimToSize();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
