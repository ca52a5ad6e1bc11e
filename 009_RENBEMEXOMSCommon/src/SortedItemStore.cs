using System;
namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for SortedItemStore.
	/// </summary>
	public class SortedItemStore
	{
		ISortedList m_Store;

		/// <summary>
		/// Returns the name of the ISortedList instance.
		/// </summary>
		public string Name
		{
			get { return this.Store.Name; }
		}
		
		/// <summary>
		/// Returns ISortedList instance.
		/// </summary>
		public ISortedList Store
		{
			get { return m_Store; }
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
					return this.Store[index];
				}
				else
				{
					return null;
				}
			}
		}
	
		/// <summary>
		/// Constructor1
		/// </summary>
		internal SortedItemStore()
		{
		}		
		/// <summary>
		/// Constructor2
		/// </summary>
		internal SortedItemStore(string name)
		{
			this.m_Store = StoreFactory.CreateBinarySortedList(name, false);
		}
		/// <summary>
		/// Constructor3
		/// </summary>
		internal SortedItemStore(string name, bool synchronized, int capacity)
		{
			this.m_Store = StoreFactory.CreateBinarySortedList(name, synchronized, capacity);
		}
		/// <summary>
		/// Constructor4
		/// </summary>
		internal SortedItemStore(string name, bool synchronized, Type type)
		{
			this.m_Store = StoreFactory.CreateBinarySortedList(name, synchronized, type);
		}
		/// <summary>
		/// Constructor5
		/// </summary>
		internal SortedItemStore(string name, bool synchronized, int capacity, Type type)
		{
			this.m_Store = StoreFactory.CreateBinarySortedList(name, synchronized, capacity, type);
		}

		/// <summary>
		/// Add data to store
		/// </summary>
		public int Add(ItemHolder itemHolder)
		{
			return this.Store.Add(itemHolder);
		}

		/// <summary>
		/// Add data to store
		/// </summary>
		public int Add(object item, IComparable comparerObject)
		{
			ItemHolder holder = new ItemHolder(item,comparerObject);
			return this.Store.Add(holder);
		}
			
		/// <summary>
		/// Returns Copy of items
		/// </summary>
		/// <returns>Array</returns>
		public object[] GetItemList()
		{
			return this.Store.GetItemList();
		}
		
		/// <summary>
		/// Returns count
		/// </summary>
		public int Count()
		{
			return this.Store.Count();
		}
	}
}
