using System;
using System.Collections;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// This derived from the IStoreDict interface and this can be accessed easily through key.
	/// This is limited by array's limit in size. To have a bigger store you need to use SortedDictionaryStore.
    /// This can be used where we have memory limitation, for performance limitation use sorted dictionary.
	/// </summary>
	internal class ArrayDictStore : IStoreDict
	{
		#region Members

		/// <summary>
		/// The Store Type. Default is object. 
		/// </summary>
		private Type StoreType;

		public string Name { get { return Count().ToString()+" items"; } }

		private void SetName(string name) { }

		public Object[] ItemList { get{return GetItemList();}}

		/// <summary>
		/// The Object collection.
		/// </summary>
		private ArrayList m_StoreItemList = null;

		/// <summary>
		/// This returns the object store.
		/// </summary>
		protected ArrayList StoreItemList { get{return m_StoreItemList;}}

		#endregion

		#region Indexers

        public object this[object key]
        {
            get
            {
                if (key != null)
                    return Get(key);

                return null;
            }
            set
            {
                if (value == null)
                    throw new NullReferenceException("Null object while adding to the store.");

                if (!(value is IArrayItem))
                    throw new InvalidCastException("Type should be IArrayItem");

                Add(key, value);
            }
        }
		#endregion

		#region Constructor

		public ArrayDictStore(string name, int capacity)
		{
			this.m_StoreItemList = new ArrayList(capacity);
			SetName(name);
            StoreType = typeof(object);
		}

        public ArrayDictStore(string name, int capacity, Type type)
        {
            this.m_StoreItemList = new ArrayList(capacity);
            StoreType = type;
        }


		#endregion

		#region IStore Methods

		public void Add(object key, object obj)
		{
			if(obj == null)
			{
				throw new NullReferenceException("Cannot add null object to the store.");
			}
			else if(!(obj is IArrayItem))
			{
				throw new InvalidCastException("obj parameter should be of IArrayItem type.");
			}

			bool replaced = false;

			//Replaces the item if the key matches.

			for(int i = 0; i < this.m_StoreItemList.Count; i++)
			{
				//Call KeyEquals of the Item.
				if(((IArrayItem)this.m_StoreItemList[i]).KeyEquals(key) == 0)
				{
					replaced = true;
					this.m_StoreItemList[i] = obj;
					break;
				}
			}

			//Item not found? Then add the new item to the store...
			if(!replaced)
            {
				this.m_StoreItemList.Add(obj);
            }
		}

		public object Get(object key)
		{
            IArrayItem so;
			for(int i = 0; i < this.m_StoreItemList.Count; i++)
			{
				//Call KeyEquals of the Item.
                so = (IArrayItem)this.m_StoreItemList[i];
                if (so.KeyEquals(key) == 0)
					return so;
			}
			return null;
		}

		public Object[] GetItemList()
		{
			return (Object[])m_StoreItemList.ToArray(StoreType);
		}

		public int Count()
		{
			return this.m_StoreItemList.Count;
		}

		//Wherever necessary people can override this method.
		public virtual bool Contains(object key)
		{
			return (Get(key) != null)?true:false;
		}

		public void Remove(object key)
		{
			for(int i = 0; i < this.m_StoreItemList.Count; i++)
			{
				//Call KeyEquals of the Item.
				if(((IArrayItem)this.m_StoreItemList[i]).KeyEquals(key) == 0)
				{
					this.m_StoreItemList.RemoveAt(i);
					return;
				}
			}
		}

		public void Clear()
		{
			m_StoreItemList.Clear();
		}

		#endregion

	}
}
