using System;
using System.Collections;


namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Store Items in a Sorted manner, and store items in a sorted dictionary...
	/// The Key is sorted sequentially, and it is always safe to consider that
	/// the key and the value will be at the same index.
	/// unlike ISortedSyncList, that supports multiple threads, it is recommended that
	/// this object is not to be reused across threads.
	/// </summary>
	internal class SortedDictStore : ISortedKeyList
	{
		// store a single SortedList
		private ArrayList m_StoreItemList;
		private SortedListComparer comparer;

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
		protected ArrayList StoreItemList
		{
			get
			{
				return m_StoreItemList;
			}
		}
		#region IStore Members
		public object this[ object key ]
		{
			get
			{
				if ( key != null )
					return Get( key );

				return null;
			}
			set
			{
				if ( value == null )
				{
					throw new NullReferenceException( "Null object while adding to the store." );
				}
				if ( value is IComparableItem == false )
				{
					throw new InvalidCastException( "Type should be IArrayItem" );
				}
				Add( key, value );
			}

		}

		public object ItemAt( int pos )
		{
			if ( pos < 0 || pos >= StoreItemList.Count )
				throw new ArgumentOutOfRangeException( "Pos", "Pos is beyond Item List" );

			return StoreItemList[ pos ];
		}
		#endregion

		/// <summary>
		/// Contructors for the Store
		/// </summary>
		/// <param name="name"></param>
		/// <param name="capacity"></param>
		public SortedDictStore( string name, int capacity )
		{
			m_StoreItemList = new ArrayList( capacity );
			comparer = new SortedListComparer( );

			SetName( name );
		}

	
		public int BinarySearch( object value )
		{
			return m_StoreItemList.BinarySearch( value );
		}
		public void Add( object key, object obj )
		{
			if ( key == null || obj == null )
			{
				throw new ArgumentNullException( "key/obj", "Cannot add null key or object to the store." );
			}

			int foundIndex;
			int insertionPoint;
			int index = 0;
			if ( m_StoreItemList.Count == 0 )
			{
				m_StoreItemList.Add( obj );
				return;
			}

			foundIndex = BinarySearch( obj );
			if ( foundIndex >= 0 )
			{
				index = foundIndex;
				this.m_StoreItemList.Insert( index, obj );
			}
			else
			{
				insertionPoint = ~foundIndex;
				if ( insertionPoint < StoreItemList.Count )
				{
					if ( ( ( IComparableItem ) this.StoreItemList[ insertionPoint ] ).KeyEquals( obj ) < 0 )
						index = insertionPoint + 1;
					else
						index = insertionPoint;

					this.m_StoreItemList.Insert( index, obj );
				}
				else
				{
					this.m_StoreItemList.Add( obj );
				}
			}
		}

		public object Get( object key )
		{
			object item = null;
			int pos;

			pos = m_StoreItemList.BinarySearch( key );
			if ( pos >= 0 && pos < StoreItemList.Count )
				return StoreItemList[ pos ];

			return item;
		}

		public object[] GetAll( object key )
		{
			object[] arr;

			int pos;

			pos = m_StoreItemList.BinarySearch( key );

			if ( pos >= 0 && pos < StoreItemList.Count )
			{
				int endPos;
				int startPos;

				startPos = pos;
				endPos = startPos;

				// find the first item with the same key.
				while ( startPos > 0 && ( ( IComparableItem ) StoreItemList[ startPos - 1 ] ).KeyEquals( key ) == 0 )
					startPos--;

				// find the last item with the same key.
				for ( int i = pos + 1; i < StoreItemList.Count; i++ )
				{
					if ( ( ( IComparableItem ) StoreItemList[ i ] ).KeyEquals( key ) == 0 )
						endPos = i;
				}

				//
				// If there are items...
				// we should copy those items as a new array.
				//
				if ( startPos < endPos )
				{
					arr = new object[ endPos - startPos + 1 ];
					StoreItemList.CopyTo( startPos, arr, 0, arr.Length );
				}
				else
				{
					arr = new object[ 1 ];
					arr[ 0 ] = StoreItemList[ startPos ];
				}
			}
			else
			{
				arr = new object[ 0 ];
			}

			return arr;
		}

		public object[] GetItemList( )
		{
			object[] arr = new object[ m_StoreItemList.Count ];
			m_StoreItemList.CopyTo( arr, 0 );
			return arr;
		}

		public int Count( )
		{
			return m_StoreItemList.Count;
		}

		public virtual bool Contains( object key )
		{
			return ( Get( key ) != null );
		}

		public void Remove( object key )
		{
			for ( int i = 0; i < this.m_StoreItemList.Count; i++ )
			{
				if ( ( ( IComparableItem ) m_StoreItemList[ i ] ).KeyEquals( key ) == 0 )
				{
					m_StoreItemList.RemoveAt( i );
					return;
				}
			}
		}
		public void Clear( )
		{
			m_StoreItemList.Clear( );
		}
	}

}
