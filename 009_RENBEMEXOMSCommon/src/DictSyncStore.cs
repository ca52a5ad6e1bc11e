/*
 * Keeps key/value pairs in a ListDictionary, like the unlocked dictionary store, with each read
 * under rwlStore's reader lock and each change under its writer lock. Both locks are requested
 * with Timeout.Infinite, so callers wait with no time limit, and every release sits in a finally
 * block. Name and ItemList go through Count and GetItemList, so they lock as well.
 */
using System;
using System.Collections.Specialized;
using System.Threading;


namespace RENBEMEX.OMS.Common
{
	[System.Serializable]
	internal class DictSyncStore : IStoreDict
	{
		/// <summary>
		/// the list dictionary, that stores the dictionary data
		/// </summary>
		private ListDictionary m_StoreItemList = null;
		/// <summary>
		/// the type of the objects to be stored in the list
		/// </summary>
		private System.Type StoreType;

		/// <summary>
		/// reader/writer lock to ensure thread safety
		/// </summary>
		private CustomRWLock rwlStore;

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
				// The null test runs before the lock, so a null key returns null without locking;
				// the setter has no such test and passes a null key on to ListDictionary, which
				// throws.
				if ( key != null )
				{
					rwlStore.AcquireReaderLock( Timeout.Infinite );
					try
					{
						return m_StoreItemList[ key ];
					}
					finally
					{
						rwlStore.ReleaseReaderLock( );
					}
				}

				return null;
			}
			set
			{
				rwlStore.AcquireWriterLock( Timeout.Infinite );
				try
				{
					m_StoreItemList[ key ] = value;
				}
				finally
				{
					rwlStore.ReleaseWriterLock( );
				}
			}
		}
		protected ListDictionary StoreItemList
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
		public DictSyncStore( string name )
		{
			SetName( name );
			m_StoreItemList = new ListDictionary( );
			StoreType = typeof( object );
			// Both constructors create the lock, and every member that locks assumes it is
			// non-null.
			rwlStore = new CustomRWLock( );
		}

		/// <summary>
		/// create a store with specifed name and type
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		public DictSyncStore( string name, System.Type type )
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
			rwlStore = new CustomRWLock( );
		}

		public virtual object Get( object key )
		{
			rwlStore.AcquireReaderLock( Timeout.Infinite );
			try
			{
				return m_StoreItemList[ key ];
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public virtual void Add( object key, object storeItem )
		{
			rwlStore.AcquireWriterLock( Timeout.Infinite );
			try
			{
				// A duplicate key makes ListDictionary.Add throw ArgumentException; the finally
				// block still releases the writer lock.
				m_StoreItemList.Add( key, storeItem );
			}
			finally
			{
				rwlStore.ReleaseWriterLock( );
			}
		}

		public virtual object[] GetItemList( )
		{
			object[] arr = null;
			rwlStore.AcquireReaderLock( Timeout.Infinite );

			try
			{
				// The array is filled under the reader lock and returned after the release, giving
				// a snapshot of the values; StoreType must be a reference type for the cast to
				// object[].
				arr = ( object[] ) Array.CreateInstance( StoreType, m_StoreItemList.Count );
				m_StoreItemList.Values.CopyTo( arr, 0 );
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
			return arr;
		}

		public virtual int Count( )
		{
			rwlStore.AcquireReaderLock( Timeout.Infinite );

			try
			{
				return m_StoreItemList.Count;
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public bool Contains( object key )
		{
			rwlStore.AcquireReaderLock( Timeout.Infinite );
			try
			{
				return m_StoreItemList.Contains( key );
			}
			finally
			{
				rwlStore.ReleaseReaderLock( );
			}
		}

		public void Remove( object key )
		{
			rwlStore.AcquireWriterLock( Timeout.Infinite );

			try
			{
				m_StoreItemList.Remove( key );
			}
			finally
			{
				rwlStore.ReleaseWriterLock( );
			}
		}

		public void Clear( )
		{
			rwlStore.AcquireWriterLock( Timeout.Infinite );
			try
			{
				m_StoreItemList.Clear( );
			}
			finally
			{
				rwlStore.ReleaseWriterLock( );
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
