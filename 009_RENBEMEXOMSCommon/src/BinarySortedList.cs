/*
 * Keeps objects in an ArrayList ordered by an IComparer and puts each new item at the position a
 * binary search finds for it. BinarySearch and Remove search with that same comparer. The comparer
 * starts as a SortedListComparer, two constructors accept one, and Sort replaces it and re-sorts
 * with it. Contains and the IndexOf overloads match with Equals through ArrayList, not with the
 * comparer.
 */
using System;
using System.Collections;



namespace RENBEMEX.OMS.Common
{
	public class BinarySortedList : ISortedList
	{
		/// <summary>
		/// stores the list of Objects in an ArrayList
		/// </summary>
		private ArrayList m_StoreItemList = null;
		/// <summary>
		/// Keeps track of Type of the Objects in the Store
		/// </summary>
		private System.Type StoreType;

		/// <summary>
		/// Reports the current count, for example "3 items", rather than the name given to the
		/// constructors; ToString returns the same text.
		/// </summary>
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

		protected ArrayList StoreItemList
		{
			get
			{
				return m_StoreItemList;
			}
		}
		/// <summary>
		/// Implement an indexer.
		/// </summary>
		public object this[ int index ]
		{
			get
			{
				// Out-of-range indexes give null here, whereas Get lets the ArrayList throw
				// ArgumentOutOfRangeException.
				if ( index >= 0 && index < Count( ) )
					return m_StoreItemList[ index ];

				return null;
			}
		}
		#region ISortedStore Members
		// present sorter...
		private IComparer Comparer = new SortedListComparer( );
		public BinarySortedList( string name )
		{
			SetName( name );
			m_StoreItemList = new ArrayList( );
			StoreType = typeof( object );
		}
		internal BinarySortedList( )
		{
		}

		internal BinarySortedList( string name, int capacity )
		{
			SetName( name );
			m_StoreItemList = new ArrayList( capacity );
			StoreType = typeof( object );
		}

		internal BinarySortedList( string name, System.Type type )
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
			m_StoreItemList = new ArrayList( );
		}

		internal BinarySortedList( string name, int capacity, System.Type type )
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
			m_StoreItemList = new ArrayList( capacity );
		}

		internal BinarySortedList( string name, int capacity, System.Type type, IComparer comparer )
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
			m_StoreItemList = new ArrayList( );
			this.Comparer = comparer;
		}

		internal BinarySortedList( string name, int capacity, System.Type type, IComparer comparer, ICollection items )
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

			m_StoreItemList = new ArrayList( items );

			this.Comparer = comparer;
		}

		internal BinarySortedList( string name, int capacity, System.Type type, IComparer comparer, object[] items )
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

			m_StoreItemList = new ArrayList( items );

			this.Comparer = comparer;
		}


		public virtual object Get( int pos )
		{
			return m_StoreItemList[ pos ];
		}

		/// <summary>
		/// Returns the index where the item was placed. With 10, 20 and 30 in ascending order,
		/// adding 25 makes BinarySearch return ~2, so the item goes in at 2; adding 40 returns ~3,
		/// which equals Count, so the item is appended at index 3.
		/// </summary>
		public virtual int Add( object storeItem )
		{
			int foundIndex;
			int insertionPoint;
			int index = 0;

			if ( m_StoreItemList.Count == 0 )
			{
				index = m_StoreItemList.Add( storeItem );

				return index;
			}

			foundIndex = BinarySearch( storeItem );

			// An equal item already exists, so the new one is inserted at that index, ahead of the
			// equal item the search found, which keeps duplicates together.
			if ( foundIndex >= 0 )
			{
				index = foundIndex;
				this.m_StoreItemList.Insert( index, storeItem );
			}
			else
			{
				insertionPoint = ~foundIndex;
				if ( insertionPoint < StoreItemList.Count )
				{
					// The element at the insertion point is compared with the new item; only if it
					// compares lower does the item go one slot further on.
					if ( Comparer.Compare( StoreItemList[ insertionPoint ], storeItem ) < 0 )
						index = insertionPoint + 1;
					else
						index = insertionPoint;

					this.m_StoreItemList.Insert( index, storeItem );
				}
				else
				{
					index = this.m_StoreItemList.Add( storeItem );
				}
			}

			return index;
		}

		public virtual object[] GetItemList( )
		{
			// StoreType must be a reference type, because only arrays of reference types convert
			// to object[]; CopyTo throws if an item cannot be assigned to StoreType.
			object[] arr = ( object[] ) Array.CreateInstance( StoreType, m_StoreItemList.Count );
			m_StoreItemList.CopyTo( arr, 0 );
			return arr;
		}

		public virtual void OverwriteIndexedRange( ArrayList srcList, int srcStart, int srcCount )
		{
			// Appends the srcCount items starting at srcStart to the end as they are, with no
			// search for their sorted places, so they must already sort after the current last
			// item to keep the order.
			this.StoreItemList.AddRange( srcList.GetRange( srcStart, srcCount ) );
		}

		public virtual int Count( )
		{
			return m_StoreItemList.Count;
		}

		public virtual bool Contains( object storeItem )
		{
			return m_StoreItemList.Contains( storeItem );
		}

		public virtual int Remove( object storeItem )
		{
			// With duplicates, the item removed is whichever equal one the binary search lands on;
			// the return value is its former index, or -1 when nothing compares equal.
			int index = m_StoreItemList.BinarySearch( storeItem, Comparer );
			if ( index >= 0 && index < m_StoreItemList.Count )
			{
				m_StoreItemList.RemoveAt( index );
				return index;
			}
			return -1;
		}

		public virtual void RemoveRange( int start, int count )
		{
			this.StoreItemList.RemoveRange( start, count );
		}
		public void Clear( )
		{
			m_StoreItemList.Clear( );
		}

		public void Sort( IComparer comparer )
		{
			if ( comparer == null )
				throw new ArgumentNullException( "comparer" );

			// The new comparer is kept for later Add, BinarySearch and Remove calls, so the order
			// they depend on matches this sort.
			this.Comparer = comparer;
			m_StoreItemList.Sort( comparer );
		}

		public int BinarySearch( object value )
		{
			return m_StoreItemList.BinarySearch( value, Comparer );
		}

		public int SequentialSearch( Object value, IComparer comparer )
		{
			// A linear scan with the caller's comparer rather than the stored one, so it works
			// whatever order the list is in; returns the first match, or -1.
			for ( int i = 0; i < ( m_StoreItemList.Count ); i++ )
			{
				if ( comparer.Compare( value, m_StoreItemList[ i ] ) == 0 )
					return i;
			}
			return -1;
		}

		public int IndexOf( object value )
		{
			return this.m_StoreItemList.IndexOf( value );
		}

		public int IndexOf( object value, int startIndex )
		{
			return m_StoreItemList.IndexOf( value, startIndex );
		}

		public int IndexOf( object value, int startIndex, int count )
		{
			return m_StoreItemList.IndexOf( value, startIndex, count );
		}

		public void CopyTo( Array array, int index )
		{
			StoreItemList.CopyTo( array, index );
		}

		public void CopyTo( Array array )
		{
			StoreItemList.CopyTo( array );
		}

		public void CopyTo( int index, Array array, int arrayIndex, int count )
		{
			StoreItemList.CopyTo( index, array, arrayIndex, count );
		}

		public void RemoveAt( int index )
		{
			m_StoreItemList.RemoveAt( index );
		}

		public void TrimToSize( )
		{
			m_StoreItemList.TrimToSize( );
		}

		#endregion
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
