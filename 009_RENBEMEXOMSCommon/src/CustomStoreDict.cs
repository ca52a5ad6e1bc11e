using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// HashSyncStore - A Synchronized store which uses a custom ReaderWriterLock (CustomRWLock)
	/// HybridDictSyncStore - A Synchronized store which uses a custom ReaderWriterLock (CustomRWLock)
	/// HybridDictStore - A store without synchronisation.
	/// 
	/// Class contains all the above store classes that are faster than SortedList(slowest) and specialised for large 
	/// size collection. SortedList maintains more things than HashTable (other store classes) and hence is 
	/// slower than any other store of similar kind as it guarantees the list is what is expected. The Hash tables
	/// do not maintain the order.
	/// </summary>

	[Serializable]
	internal class HashSyncStore : IStoreDict
	{
		private Hashtable m_StoreItemList;
		private Type StoreType;
		private CustomRWLock rwlStore;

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

		protected Hashtable StoreItemList
		{
			get { return m_StoreItemList; }
		}

		/// <summary>
		/// Gets the itemlist in the hashtable
		/// </summary>
		public object[] ItemList
		{
			get { return GetItemList(); }
		}

		/// <summary>
		/// This indexer can be used to access the items stored in the
		/// read mode of hash lock.
		/// </summary>
		public object this[object key]
		{
			get
			{
				if (key != null)
				{
					rwlStore.AcquireReaderLock(Timeout.Infinite);
					try
					{
						return m_StoreItemList[key];
					}
					finally
					{
						rwlStore.ReleaseReaderLock();
					}
				}
				return null;
			}
			set
			{
				rwlStore.AcquireWriterLock(Timeout.Infinite);
				try
				{
					m_StoreItemList[key] = value;
				}
				finally
				{
					rwlStore.ReleaseWriterLock();
				}
			}
		}

		#region Constructors
		public HashSyncStore(string name)
		{
			SetName(name);
			m_StoreItemList = new Hashtable();
			StoreType = typeof(object);
			rwlStore = new CustomRWLock();
		}

		public HashSyncStore(string name, int capacity)
		{
			SetName(name);
			m_StoreItemList = new Hashtable(capacity);
			StoreType = typeof(object);
			rwlStore = new CustomRWLock();
		}

		public HashSyncStore(string name, Type type)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new Hashtable();
			rwlStore = new CustomRWLock();
		}

		public HashSyncStore(string name, int capacity, Type type)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new Hashtable(capacity);
			rwlStore = new CustomRWLock();
		}
		#endregion

		#region IStore Members

		public virtual object Get(object key)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList[key];
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}

		public virtual void Add(object key, object storeItem)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				m_StoreItemList.Add(key, storeItem);
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}

		public virtual object[] GetItemList()
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			object[] itemList;
			try
			{
				itemList = (object[])Array.CreateInstance(StoreType, m_StoreItemList.Count);
				m_StoreItemList.Values.CopyTo(itemList, 0);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
			return itemList;
		}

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

		public virtual bool Contains(object key)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList.Contains(key);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}

		public virtual void Remove(object key)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				m_StoreItemList.Remove(key);
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}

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

		public override string ToString()
		{
			return Name;
		}

		#endregion
	}

	[Serializable]
	internal class HybridDictStore : IStoreDict
	{
		private HybridDictionary m_StoreItemList;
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

		/// <summary>
		/// Gets the itemlist in the hashtable
		/// </summary>
		public object[] ItemList
		{
			get { return GetItemList(); }
		}

		/// <summary>
		/// This indexer can be used to access the items stored.
		/// </summary>
		public object this[object key]
		{
			get
			{
				if (key != null)
					return m_StoreItemList[key];
				else
					return null;
			}
			set
			{
				m_StoreItemList[key] = value;
			}
		}

		#region Constructors
		public HybridDictStore(string name)
		{
			SetName(name);
			StoreType = typeof(object);
			m_StoreItemList = new HybridDictionary();
		}

		public HybridDictStore(string name, int capacity)
		{
			SetName(name);
			StoreType = typeof(object);
			m_StoreItemList = new HybridDictionary(capacity);
		}

		public HybridDictStore(string name, Type type)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new HybridDictionary();
		}

		public HybridDictStore(string name, int capacity, Type type)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new HybridDictionary(capacity);
		}
		#endregion

		#region IStore Members

		public virtual object Get(object key)
		{
			return m_StoreItemList[key];
		}

		public virtual void Add(object key, object storeItem)
		{
			m_StoreItemList.Add(key, storeItem);
		}

		public virtual object[] GetItemList()
		{
			object[] itemList = (object[])Array.CreateInstance(StoreType, m_StoreItemList.Count);
			m_StoreItemList.Values.CopyTo(itemList, 0);
			return itemList;
		}

		protected HybridDictionary StoreItemList
		{
			get { return m_StoreItemList; }
		}

		public virtual int Count()
		{
			return m_StoreItemList.Count;
		}

		public virtual bool Contains(object key)
		{
			return m_StoreItemList.Contains(key);
		}

		public virtual void Remove(object key)
		{
			m_StoreItemList.Remove(key);
		}

		public void Clear()
		{
			m_StoreItemList.Clear();
		}

		public override string ToString()
		{
			return Name;
		}
		#endregion
	}

	[Serializable]
	internal class HybridDictSyncStore : IStoreDict
	{
		private HybridDictionary m_StoreItemList;
		private Type StoreType;
		private CustomRWLock rwlStore;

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

		/// <summary>
		/// Gets the itemlist in the hashtable
		/// </summary>
		public object[] ItemList
		{
			get { return GetItemList(); }
		}

		/// <summary>
		/// This indexer can be used to access the items stored in the
		/// read mode of hash lock.
		/// </summary>
		public object this[object key]
		{
			get
			{
				if (key != null)
				{
					rwlStore.AcquireReaderLock(Timeout.Infinite);
					try
					{
						return m_StoreItemList[key];
					}
					finally
					{
						rwlStore.ReleaseReaderLock();
					}
				}
				return null;
			}
			set
			{
				rwlStore.AcquireWriterLock(Timeout.Infinite);
				try
				{
					m_StoreItemList[key] = value;
				}
				finally
				{
					rwlStore.ReleaseWriterLock();
				}
			}
		}

		#region Constructors

		public HybridDictSyncStore(string name)
		{
			SetName(name);
			m_StoreItemList = new HybridDictionary();
			StoreType = typeof(object);
			rwlStore = new CustomRWLock();
		}

		public HybridDictSyncStore(string name, int capacity)
		{
			SetName(name);
			m_StoreItemList = new HybridDictionary(capacity);
			StoreType = typeof(object);
			rwlStore = new CustomRWLock();
		}

		public HybridDictSyncStore(string name, Type type)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new HybridDictionary();
			rwlStore = new CustomRWLock();
		}

		public HybridDictSyncStore(string name, int capacity, Type type)
		{
			if (type == null)
				StoreType = typeof(object);
			else
				StoreType = type;

			SetName(name);
			m_StoreItemList = new HybridDictionary(capacity);
			rwlStore = new CustomRWLock();
		}
		#endregion

		#region IStore Members

		public virtual object Get(object key)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList[key];
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}

		public virtual void Add(object key, object storeItem)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				m_StoreItemList.Add(key, storeItem);
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}

		public virtual object[] GetItemList()
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			object[] itemList;
			try
			{
				itemList = (object[])Array.CreateInstance(StoreType, m_StoreItemList.Count);
				m_StoreItemList.Values.CopyTo(itemList, 0);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
			return itemList;
		}

		protected HybridDictionary StoreItemList
		{
			get { return m_StoreItemList; }
		}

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

		public virtual bool Contains(object key)
		{
			rwlStore.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return m_StoreItemList.Contains(key);
			}
			finally
			{
				rwlStore.ReleaseReaderLock();
			}
		}

		public virtual void Remove(object key)
		{
			rwlStore.AcquireWriterLock(Timeout.Infinite);
			try
			{
				m_StoreItemList.Remove(key);
			}
			finally
			{
				rwlStore.ReleaseWriterLock();
			}
		}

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

		public override string ToString()
		{
			return Name;
		}
		#endregion
	}
}
