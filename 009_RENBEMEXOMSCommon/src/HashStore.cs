using System;
using System.Collections;

namespace RENBEMEX.OMS.Common
{
	[System.Serializable]
	internal class HashStore : IStoreDict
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
					return m_StoreItemList[ key ];
				}

				return null;
			}
			set
			{
				m_StoreItemList[ key ] = value;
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
		public HashStore( string name )
		{
			SetName( name );
			StoreType = typeof( object );
			m_StoreItemList = new Hashtable( );
		}

		/// <summary>
		/// create a store with specifed name and capacity
		/// </summary>
		/// <param name="name"></param>
		/// <param name="capacity"></param>
		public HashStore( string name, int capacity )
		{
			SetName( name );
			StoreType = typeof( object );
			m_StoreItemList = new Hashtable( capacity );
		}

		/// <summary>
		/// create a store with specifed name and type
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		public HashStore( string name, System.Type type )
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

		public HashStore( string name, int capacity, System.Type type )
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
			return m_StoreItemList[ key ];
		}

		public virtual void Add( object key, object storeItem )
		{
			m_StoreItemList.Add( key, storeItem );
		}

		public virtual object[] GetItemList( )
		{
			object[] arr = ( object[] ) Array.CreateInstance( StoreType, m_StoreItemList.Count );
			m_StoreItemList.Values.CopyTo( arr, 0 );
			return arr;
		}

		public virtual int Count( )
		{
			return m_StoreItemList.Count;
		}

		/// <summary>
		/// returns a bool indicating the existence of item
		/// with a given key
		/// </summary>
		/// <param name="key">key for the item</param>
		/// <returns>true if item is found, false otherwise</returns>
		public virtual bool Contains( object key )
		{
			return m_StoreItemList.Contains( key );
		}

		/// <summary>
		/// remove an item that has a given key.
		/// </summary>
		/// <param name="key">key for the item</param>
		public virtual void Remove( object key )
		{
			m_StoreItemList.Remove( key );
		}

		public void Clear( )
		{
			m_StoreItemList.Clear( );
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
