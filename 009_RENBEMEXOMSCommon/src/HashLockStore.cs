using System;
using System.Collections;

namespace RENBEMEX.OMS.Common
{
	[System.Serializable]
	internal class HashLockStore : IStoreDict
	{
		/// <summary>
		/// stores the list of Objects in a hashtable
		/// </summary>
		private Hashtable m_StoreItemList = null;
		/// <summary>
		/// the type of the objects to be stored in the list
		/// </summary>
		private System.Type StoreType;

		public string Name
		{
			get
			{
				return ( Count( ).ToString( ) + " items" );
			}
		}
		private void SetName( string name )
		{
		}
		public object[] ItemList
		{
			get
			{
				return GetItemList( );
			}
		}

		public object this[ object key ]
		{
			get
			{
				if ( key != null )
				{
					object returnItem;
					lock ( m_StoreItemList )
					{
						returnItem = m_StoreItemList[ key ];
					}

					return returnItem;
				}

				return null;
			}
			set
			{
				lock ( m_StoreItemList )
				{
					m_StoreItemList[ key ] = value;
				}
			}

		}
		protected Hashtable StoreItemList
		{
			get
			{
				return m_StoreItemList;
			}
		}
		/// <summary>
		/// Create a store with specified name
		/// </summary>
		/// <param name="name"></param>
		public HashLockStore( string name )
		{
			SetName( name );
			m_StoreItemList = new Hashtable( );
			StoreType = typeof( object );
		}

		/// <summary>
		/// create a store with specifed name and capacity
		/// </summary>
		/// <param name="name"></param>
		/// <param name="capacity"></param>
		public HashLockStore( string name, int capacity )
		{
			SetName( name );
			m_StoreItemList = new Hashtable( capacity );
			StoreType = typeof( object );
		}

		/// <summary>
		/// create a store with specifed name and type
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		public HashLockStore( string name, System.Type type )
		{
			if ( type == null )
			{
				StoreType = typeof( object );
			}
			else
			{
				StoreType = type;
			}
			SetName( name );
			m_StoreItemList = new Hashtable( );
		}

		public HashLockStore( string name, int capacity, System.Type type )
		{
			if ( type == null )
			{
				StoreType = typeof( object );
			}
			else
			{
				StoreType = type;
			}
			SetName( name );
			m_StoreItemList = new Hashtable( capacity );
		}

		public virtual object Get( object key )
		{
			object returnItem;
			lock ( m_StoreItemList )
			{
				returnItem = m_StoreItemList[ key ];
			}
			return returnItem;
		}

		public virtual void Add( object key, object storeItem )
		{
			lock ( m_StoreItemList )
			{
				m_StoreItemList.Add( key, storeItem );
			}
		}

		public virtual object[] GetItemList( )
		{
			object[] arr;
			lock ( m_StoreItemList )
			{
				arr = ( object[] ) Array.CreateInstance( StoreType, m_StoreItemList.Count );
				m_StoreItemList.Values.CopyTo( arr, 0 );
			}

			return arr;
		}

		public virtual int Count( )
		{
			int count;

			lock ( m_StoreItemList )
			{
				count = m_StoreItemList.Count;
			}
			return count;
		}

		public virtual bool Contains( object key )
		{
			bool returnval;
			lock ( m_StoreItemList )
			{
				returnval = m_StoreItemList.Contains( key );
			}
			return returnval;
		}

		public virtual void Remove( object key )
		{
			lock ( m_StoreItemList )
			{
				m_StoreItemList.Remove( key );
			}
		}

		public void Clear( )
		{
			lock ( m_StoreItemList )
			{
				m_StoreItemList.Clear( );
			}
		}
		/// <summary>
		/// Get a string representation of the object.
		/// </summary>
		/// <returns>Name of the Sorted Store</returns>
		public override string ToString( )
		{
			return Name;
		}
	}
}
