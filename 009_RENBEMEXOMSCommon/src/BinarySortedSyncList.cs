/*
 * Keeps objects in an ArrayList sorted by a comparer and places each insertion by binary search.
 * Every member that touches the list wraps its work in rwlStore: changes run between
 * AcquireWriterLock and ReleaseWriterLock, and reads run between AcquireReaderLock and
 * ReleaseReaderLock. The release is always in a finally block, so an exception or an early return
 * inside the block still releases the lock. Sort replaces the comparer and re-sorts inside one
 * writer-locked section, so searches never see the new comparer paired with the old order.
 */
using System;
using System.Collections;


namespace RENBEMEX.OMS.Common
{
	public class BinarySortedSyncList : ISortedList
	{
		/// <summary>
		/// stores the list of Objects in an ArrayList
		/// </summary>
		private ArrayList m_StoreItemList = null;
		/// <summary>
		/// Keeps track of Type of the Objects in the Store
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

		/// <summary>
		/// Hands out the raw list with no lock taken, so any access through it falls outside
		/// rwlStore's protection.
		/// </summary>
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
				rwlStore.AcquireReaderLock( );
				try
				{
					// Count() takes the reader lock again while this getter already holds it, so
					// the lock is entered twice on the same thread.
					if ( index >= 0 && index < Count( ) )
						return m_StoreItemList[ index ];

					return null;
				}
				finally
				{
					rwlStore.ReleaseReaderLock( );
				}
			}
		}

		// the arraylist compare functions, since they all take IComparer
		// we just create an instance here, and will use it wherever required
		private IComparer comparer = new SortedListComparer( );
		/// <summary>
		/// This single lock instance guards both m_StoreItemList and comparer for the whole life of
		/// the list.
		/// </summary>
		private CustomRWLock rwlStore = new CustomRWLock( );

		#region ISortedStore Members

		public BinarySortedSyncList( string name )
		{
			SetName( name );
			m_StoreItemList = new ArrayList( );
			StoreType = typeof( object );
		}
		internal BinarySortedSyncList( )
		{
		}

		internal BinarySortedSyncList( string name, int capacity )
		{
			SetName( name );
			m_StoreItemList = new ArrayList( capacity );
			StoreType = typeof( object );
		}

		internal BinarySortedSyncList( string name, System.Type type )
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

		internal BinarySortedSyncList( string name, int capacity, System.Type type )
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

		public virtual object Get( int pos )
		{
			rwlStore.AcquireReaderLock( );
			try
			{
				return m_StoreItemList[ pos ];
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}
		public virtual int Add( object storeItem )
		{
			rwlStore.AcquireWriterLock( );

			try
			{
				int foundIndex;
				int insertionPoint;
				int index = 0;

				// For an empty list the item goes to index 0 with no search; the return inside try
				// still runs the finally block, which releases the writer lock.
				if ( m_StoreItemList.Count == 0 )
				{
					index = m_StoreItemList.Add( storeItem );
					return index;
				}
				// BinarySearch takes the reader lock while the writer lock is still held here, so
				// any change to how the lock handles nesting affects Add.
				foundIndex = BinarySearch( storeItem );

				if ( foundIndex >= 0 )
				{
					index = foundIndex;
					this.m_StoreItemList.Insert( index, storeItem );
				}
				else
				{
					// ~foundIndex recovers the insertion point. With 10, 20 and 30 stored, a new
					// 25 makes the search return -3, so insertionPoint is 2; 30 compares above 25,
					// so the item goes in at index 2.
					insertionPoint = ~foundIndex;
					if ( insertionPoint < StoreItemList.Count )
					{
						if ( comparer.Compare( StoreItemList[ insertionPoint ], storeItem ) < 0 )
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
			finally
			{
				rwlStore.ReleaseWriterLock( );
			}
		}

		public virtual object[] GetItemList( )
		{
			rwlStore.AcquireReaderLock( );
			try
			{
				// The new array is filled under the reader lock, so it is a snapshot that later
				// changes do not reach. StoreType must be a reference type for the cast to
				// object[] to succeed.
				object[] arr = ( object[] ) Array.CreateInstance( StoreType, m_StoreItemList.Count );
				m_StoreItemList.CopyTo( arr, 0 );
				return arr;
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}
		public virtual void OverwriteIndexedRange( ArrayList srcList, int srcStart, int srcCount )
		{
			rwlStore.AcquireWriterLock( );
			try
			{
				// Appends the range as it is, without placing the items by search, so they must
				// already sort after the current last item.
				this.StoreItemList.AddRange( srcList.GetRange( srcStart, srcCount ) );
			}
			finally
			{
				rwlStore.ReleaseWriterLock( );
			}
		}

		public virtual int Count( )
		{
			rwlStore.AcquireReaderLock( );
			try
			{
				return m_StoreItemList.Count;
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public virtual bool Contains( object storeItem )
		{
			rwlStore.AcquireReaderLock( );
			try
			{
				return m_StoreItemList.Contains( storeItem );
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public virtual int Remove( object storeItem )
		{
			rwlStore.AcquireWriterLock( );

			try
			{
				// With duplicates, the item removed is whichever equal one the search lands on;
				// returns its former index, or -1.
				int index = m_StoreItemList.BinarySearch( storeItem, comparer );

				if ( index >= 0 && index < m_StoreItemList.Count )
				{
					m_StoreItemList.RemoveAt( index );
					return index;
				}
				return -1;
			}
			finally
			{
				rwlStore.ReleaseWriterLock( );
			}
		}
		public virtual void RemoveRange( int start, int count )
		{
			rwlStore.AcquireWriterLock( );

			try
			{
				this.StoreItemList.RemoveRange( start, count );
			}
			finally
			{
				rwlStore.ReleaseWriterLock( );
			}
		}
		public void Clear( )
		{
			rwlStore.AcquireWriterLock( );

			try
			{
				m_StoreItemList.Clear( );
			}
			finally
			{
				rwlStore.ReleaseWriterLock( );
			}
		}

		public void Sort( IComparer comparer )
		{
			// The null check runs before the writer lock is taken, so the exception is thrown with
			// the lock untouched.
			if ( comparer == null )
				throw new ArgumentNullException( "comparer" );

			rwlStore.AcquireWriterLock( );

			try
			{
				this.comparer = comparer;
				m_StoreItemList.Sort( comparer );
			}
			finally
			{
				rwlStore.ReleaseWriterLock( );
			}
		}

		public int BinarySearch( object value )
		{
			rwlStore.AcquireReaderLock( );

			try
			{
				return m_StoreItemList.BinarySearch( value, comparer );
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		/// <summary>
		/// The parameter hides the comparer field, so this scan uses the caller's comparer and
		/// finds a match whatever the list order.
		/// </summary>
		public int SequentialSearch( object value, IComparer comparer )
		{
			rwlStore.AcquireReaderLock( );
			try
			{
				for ( int i = 0; i < ( m_StoreItemList.Count ); i++ )
				{
					if ( comparer.Compare( value, m_StoreItemList[ i ] ) == 0 )
						return i;
				}
				return -1;
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}
		public int IndexOf( Object value )
		{
			rwlStore.AcquireReaderLock( );

			try
			{
				return this.m_StoreItemList.IndexOf( value );
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public int IndexOf( Object value, int startIndex )
		{
			rwlStore.AcquireReaderLock( );
			try
			{
				return m_StoreItemList.IndexOf( value, startIndex );
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public int IndexOf( Object value, int startIndex, int count )
		{
			rwlStore.AcquireReaderLock( );
			try
			{
				return m_StoreItemList.IndexOf( value, startIndex, count );
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public void CopyTo( Array array, int index )
		{
			rwlStore.AcquireReaderLock( );

			try
			{
				// Copies while holding the reader lock, the same as every other read in this
				// class.
				StoreItemList.CopyTo( array, index );
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public void CopyTo( Array array )
		{
			rwlStore.AcquireReaderLock( );
			try
			{
				StoreItemList.CopyTo( array );
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public void CopyTo( int index, Array array, int arrayIndex, int count )
		{
			rwlStore.AcquireReaderLock( );
			try
			{
				StoreItemList.CopyTo( index, array, arrayIndex, count );
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public void RemoveAt( int index )
		{
			rwlStore.AcquireWriterLock( );

			try
			{
				m_StoreItemList.RemoveAt( index );
			}
			finally
			{
				rwlStore.ReleaseWriterLock( );
			}
		}
		public void TrimToSize( )
		{
			rwlStore.AcquireWriterLock( );
			try
			{
				m_StoreItemList.TrimToSize( );
			}
			finally
			{
				rwlStore.ReleaseWriterLock( );
			}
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
