using System;


namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Represents Fixed Store, Not to be used, will be obsolete...
	/// </summary>
	[Obsolete]
	internal class FixedArrayDictStore : IStoreDict
	{
	/// <summary>
	/// a fixed size store implemented with an array
	/// the size of the array is the maximum capacity of the store
	/// </summary>
	private Object[] m_StoreItemList = null;
	/// <summary>
	/// store the type of the objects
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

		protected object[] StoreItemList
		{
			get
			{
				return m_StoreItemList;
			}
		}
		public object this[ object key ]
		{
			get
			{
				if ( key != null )
				{
					return Get( key );
				}

				return null;
			}
			set
			{
				if ( value == null )
				{
					throw new NullReferenceException( "Null object while adding to the store." );
				}
				if ( value is IArrayItem == false )
				{
					throw new InvalidCastException( "Type should be IArrayItem" );
				}
				Add( key, value );
			}
		}


	/// <summary>
	/// constructor that takes the name and the capacity
	/// considers the type to be object type.
	/// </summary>
	/// <param name="name">name of the store</param>
	/// <param name="capacity">size/capacity of the store</param>
	public FixedArrayDictStore( String name, int capacity )
	{
		StoreType = typeof( object );
		m_StoreItemList = ( object[] ) Array.CreateInstance( StoreType, capacity );
		SetName( name );
	}


	/// <summary>
	/// constructor that takes the name, size and type
	/// </summary>
	/// <param name="name">name of the store</param>
	/// <param name="capacity">size / capacity of the store</param>
	/// <param name="type">type of the object that is stored</param>
	public FixedArrayDictStore( String name, int capacity, System.Type type )
	{
		StoreType = type;
		m_StoreItemList = ( object[] ) Array.CreateInstance( StoreType, capacity );
		SetName( name );
	}


	#region IStore Members

	public void Add( Object key, Object obj )
	{
		if ( obj == null )
		{
			throw new NullReferenceException( "Cannot add null object to the store." );
		}

		if ( obj is IArrayItem == false )
		{
			throw new InvalidCastException( "obj parameter should be of IArrayItem type." );
		}

		bool found = false;
		int freeSpot = -1;

		for ( int i = 0; i < m_StoreItemList.Length; i++ )
		{
			if ( m_StoreItemList[ i ] != null )
			{
				if ( ( ( IArrayItem ) m_StoreItemList[ i ] ).KeyEquals( key ) == 0 )
				{
					found = true;
					m_StoreItemList[ i ] = obj;
					break;
				}
			}
			else
				freeSpot = i;

		}

		if ( found == false )
		{
			if ( freeSpot >= 0 )
			{
				m_StoreItemList[ freeSpot ] = obj;
			}
			else
			{
				throw new IndexOutOfRangeException( "Too many items added to the store" );
			}
		}
	}

	public Object Get( Object key )
	{
		IArrayItem item;
		for ( int i = 0; i < m_StoreItemList.Length; i++ )
		{
			if ( m_StoreItemList[ i ] != null )
			{
				item = ( IArrayItem ) m_StoreItemList[ i ];
				if ( item.KeyEquals( key ) == 0 )
				{
					return ( item );
				}
			}
		}
		return null;
	}


	public object[] GetItemList( )
	{
		object[] arr = ( object[] ) Array.CreateInstance( StoreType, m_StoreItemList.Length );
		m_StoreItemList.CopyTo( arr, 0 );
		return arr;
	}

	public int Count( )
	{
		return m_StoreItemList.Length;
	}

	/// <summary>
	/// check for existence in the store
	/// </summary>
	/// <param name="key">key of the item</param>
	/// <returns>true if found, false otherwise</returns>
	public virtual bool Contains( Object key )
	{
		return ( Get( key ) != null );
	}

	public void Remove( object key )
	{
		for ( int i = 0; i < m_StoreItemList.Length; i++ )
		{
			if ( m_StoreItemList[ i ] != null && ( ( IArrayItem ) m_StoreItemList[ i ] ).KeyEquals( key ) == 0 )
			{
				if ( m_StoreItemList.Length == 1 )
				{
					m_StoreItemList[ 0 ] = null;
					return;
				}
				int sourceIndex = i + 1;
				int movebyCount = m_StoreItemList.Length - i - 1;

				Array.Copy( m_StoreItemList, sourceIndex, m_StoreItemList, i, movebyCount );
				m_StoreItemList[ m_StoreItemList.Length - 1 ] = null;
				return;
			}
		}
	}

	public void Clear( )
	{
		Array.Clear( m_StoreItemList, 0, m_StoreItemList.Length );
	}
	#endregion
	}
}
