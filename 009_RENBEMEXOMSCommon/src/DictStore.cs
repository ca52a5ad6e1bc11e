/*
 * Keeps key/value pairs in a ListDictionary and can return the values as an array typed by
 * StoreType. No member takes a lock, and Name reports the item count.
 */
using System;
using System.Collections.Specialized;

namespace RENBEMEX.OMS.Common
{
	internal class DictStore : IStoreDict
	{
		private ListDictionary m_StoreItemList = null;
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
				// A null key returns null here instead of reaching ListDictionary, which rejects
				// null keys; a missing key also gives null.
				if ( key != null )
					return m_StoreItemList[ key ];

				return null;
			}
			set
			{
				// The setter adds the key or replaces its value, unlike Add, which throws
				// ArgumentException if the key already exists.
				m_StoreItemList[ key ] = value;
			}
		}
		protected ListDictionary StoreItemList
		{
			get
			{
				return m_StoreItemList;
			}
		}
		public DictStore( string name )
		{
			SetName( name );
			m_StoreItemList = new ListDictionary( );
			StoreType = typeof( object );
		}

		public DictStore( string name, System.Type type )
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
			m_StoreItemList = new ListDictionary( );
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
			// StoreType must be a reference type for the cast to object[]; a value that cannot be
			// assigned to StoreType makes CopyTo throw.
			object[] arr = ( object[] ) Array.CreateInstance( StoreType, m_StoreItemList.Count );
			m_StoreItemList.Values.CopyTo( arr, 0 );
			return arr;
		}

		public virtual int Count( )
		{
			return m_StoreItemList.Count;
		}

		public bool Contains( object key )
		{
			return m_StoreItemList.Contains( key );
		}

		public void Remove( object key )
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
