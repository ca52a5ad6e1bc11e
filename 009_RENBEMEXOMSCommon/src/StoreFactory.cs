/*
 * Static factory methods that choose a concrete store for the IStoreDict, IStoreList, ISortedList
 * and ISortedKeyList interfaces, so callers can hold only the interface. Most methods branch on
 * the synchronized flag, returning one class when it is true and a paired class when it is false,
 * and pass name, capacity and type straight through. Several overloads return null when
 * synchronized is true, so callers passing true there must check the result. The class keeps no
 * state; ThreadFactory and SortedItemStore build their stores through it.
 */
using System;
using System.Collections;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for StoreFactory.
	/// </summary>
	public class StoreFactory
	{
		//IStoreDict implementatons

		// DictStore
		public static IStoreDict CreateDictStore(string name, bool synchronized)
		{
			if(synchronized)
			{
				return new DictSyncStore(name);		
			}
			else
			{
				return new DictStore(name);
			}
		}
		
		/// <summary>
		/// ThreadFactory calls this overload with synchronized true and typeof(Thread), and later
		/// casts the store's GetItemList result to Thread[].
		/// </summary>
		public static IStoreDict CreateDictStore(string name, bool synchronized, Type type)
		{
			if(synchronized)
			{
				return new DictSyncStore(name, type);
			}
			else
			{
				return new DictStore(name, type);
			}
		}

		// HashStore
		public static IStoreDict CreateHashStore(string name, bool synchronized) 
		{
			// True yields HashSyncStore and false yields HashStore; the capacity and type
			// overloads below follow the same choice.
			if(synchronized)
			{
				return new HashSyncStore(name);
			}
			else
			{
				return new HashStore(name);
			}
			
		}
		
		public static IStoreDict CreateHashStore(string name, bool synchronized, int capacity)
		{
			if(synchronized)
			{
				return new HashSyncStore(name, capacity);
			}
			else
			{
				return new HashStore(name, capacity);
			}
		}

		public static IStoreDict CreateHashStore(string name, bool synchronized, Type type)
		{
			if(synchronized)
			{
    			return new HashSyncStore(name, type);
			}
			else
			{
				return new HashStore(name, type);
			}
		}
		
		public static IStoreDict CreateHashStore(string name, bool synchronized, int capacity, Type type)
		{
			if(synchronized)
			{
				return new HashSyncStore(name, capacity, type);
			}
			else
			{
				return new HashStore(name, capacity, type);
			}
		}
		
		/// <summary>
		/// The HashLockStore overloads take no choice between variants: each returns a new
		/// HashLockStore with the arguments given.
		/// </summary>
		public static IStoreDict CreateHashLockStore(string name) 
		{
		    return new HashLockStore(name);
		}
		
		public static IStoreDict CreateHashLockStore(string name, int capacity)
		{
			return new HashLockStore(name, capacity);
		}

		public static IStoreDict CreateHashLockStore(string name, Type type)
		{
			return new HashLockStore(name, type);
		}
		
		public static IStoreDict CreateHashLockStore(string name, bool synchronized, int capacity, Type type)
		{
			return new HashLockStore(name, capacity, type);
		}

		// HybridDictStore
		public static IStoreDict CreateHybridDictStore(string name, bool synchronized)
		{
			// True yields HybridDictSyncStore and false yields HybridDictStore, in each of the
			// four overloads.
			if(synchronized)
			{
				return new HybridDictSyncStore(name);
			}
			else
			{
				return new HybridDictStore(name);
			}
		}
	
		public static IStoreDict CreateHybridDictStore(string name, bool synchronized, int capacity)
		{
			if(synchronized)
			{
				return new HybridDictSyncStore(name, capacity);
			}
			else
			{
				return new HybridDictStore(name, capacity);
			}
		}
		public static IStoreDict CreateHybridDictStore(string name, bool synchronized, Type type)
		{
			if(synchronized)
			{
				return new HybridDictSyncStore(name, type);
			}
			else
			{
				return new HybridDictStore(name, type);
			}
		}
		
		public static IStoreDict CreateHybridDictStore(string name, bool synchronized, int capacity, Type type)
		{
			if(synchronized)
			{
				return new HybridDictSyncStore(name, capacity, type);
			}
			else
			{
				return new HybridDictStore(name, capacity, type);
			}
		}
	
		/// <summary>
		/// There is no synchronized array dictionary: true returns null, false returns an
		/// ArrayDictStore built with the given capacity.
		/// </summary>
		public static IStoreDict CreateArrayDictStore(string name, bool synchronized, int capacity)
		{
			if(synchronized)
			{
				return null; 
			}
			else
			{
				return new ArrayDictStore(name, capacity); 
			}
		}
		public static IStoreDict CreateArrayDictStore(string name, bool synchronized, int capacity, Type type)
		{
			if(synchronized)
			{
				return null; 
			}
			else
			{
				return new ArrayDictStore(name, capacity, type); 
			}
		}

		// FixedArrayStore
		public static IStoreDict CreateFixedArrayDictStore(string name, bool synchronized, int capacity)
		{
			// As with the array dictionary, true returns null and only the unsynchronized
			// FixedArrayDictStore is built.
			if(synchronized)
			{
				return null; 
			}
			else
			{
				return new FixedArrayDictStore(name, capacity); 
			}
		}
		public static IStoreDict CreateFixedArrayDictStore(string name, bool synchronized, int capacity, Type type)
		{
			if(synchronized)
			{
				return null; 
			}
			else
			{
				return new FixedArrayDictStore(name, capacity, type); 
			}
		}

		// SortedDictionaryStore
		public static IStoreDict CreateSortedDictionaryStore(Type StoreType)
		{
			// This store takes only a type, with no name, capacity or synchronized flag.
			return new SortedDictionaryStore(StoreType);
		}


		//IStoreList implementatons

		// ListStore
		public static IStoreList CreateListStore(string name, bool synchronized)
		{
			// The synchronized branch returns ListSyncStore, whose members take a CustomRWLock
			// reader or writer lock around each access to its ArrayList.
			if(synchronized)
			{
				return new ListSyncStore(name);
			}
			else
			{
				return new ListStore(name);
			}
		}
		public static IStoreList CreateListStore(string name, bool synchronized, int capacity)
		{
			if(synchronized)
			{
				return new ListSyncStore(name, capacity);
			}
			else
			{
				return new ListStore(name, capacity);
			}
		}
		/// <summary>
		/// ListSyncStore falls back to typeof(object) when type is null, and its GetItemList builds
		/// arrays of this type, so a typed list can be cast to that array type.
		/// </summary>
		public static IStoreList CreateListStore(string name, bool synchronized, Type type)
		{
			if(synchronized)
			{
				return new ListSyncStore(name, type);
			}
			else
			{
				return new ListStore(name, type);
			}
		}
		public static IStoreList CreateListStore(string name, bool synchronized, int capacity, Type type)
		{
			if(synchronized)
			{
				return new ListSyncStore(name, capacity, type);
			}
			else
			{
				return new ListStore(name, capacity, type);
			}
		}
		public static IStoreList CreateListStore(string name, bool synchronized, Type type, ICollection items)
		{
			// A list seeded from an existing collection is only offered unsynchronized; true
			// returns null.
			if(synchronized)
			{
				return null;
			}
			else
			{
				return new ListStore(name, type, items);
			}
		}

		// ListLockStore
		public static IStoreList CreateListLockStore(string name)
		{
			// ListLockStore overloads have no synchronized flag and always build a ListLockStore.
			return new ListLockStore(name);
		}
		public static IStoreList CreateListLockStore(string name, int capacity)
		{
			return new ListLockStore(name, capacity);
		}
		public static IStoreList CreateListLockStore(string name, Type type)
		{
			return new ListLockStore(name, type);
		}
		public static IStoreList CreateListLockStore(string name, int capacity, Type type)
		{
			return new ListLockStore(name, capacity, type);
		}


		// ISortedList  implementatons = BinarySortedList

		public static ISortedList CreateBinarySortedList(string name, bool synchronized)
		{
			// SortedItemStore's name-only constructor calls this with false, so it gets an
			// unsynchronized BinarySortedList.
			if(synchronized)
			{
				return new BinarySortedSyncList(name);	
			}
			else
			{
			    return new BinarySortedList(name); 
			}
		}
		public static ISortedList CreateBinarySortedList(string name, bool synchronized, int capacity)
		{
			if(synchronized)
			{
				return new BinarySortedSyncList(name, capacity);	
			}
			else
			{
				return new BinarySortedList(name, capacity); 
			}
		}
		public static ISortedList CreateBinarySortedList(string name, bool synchronized, Type type)
		{
			if(synchronized)
			{
				return new BinarySortedSyncList(name, type);	
			}
			else
			{
				return new BinarySortedList(name, type);
			}
		}
		public static ISortedList CreateBinarySortedList(string name, bool synchronized, int capacity, Type type)
		{
			if(synchronized)
			{
				return new BinarySortedSyncList(name, capacity, type);	
			}
			else
			{
				return new BinarySortedList(name, capacity, type);
			}
		}
		public static ISortedList CreateBinarySortedList(string name, bool synchronized, int capacity, Type type, IComparer comparer)
		{
			// Overloads that take a comparer, with or without seed items, return null when
			// synchronized is true.
			if(synchronized)
			{
				return null;	
			}
			else
			{
				return new BinarySortedList(name, capacity, type, comparer);
			}
		}
		public static ISortedList CreateBinarySortedList(string name, bool synchronized, int capacity, Type type, IComparer comparer, ICollection items)
		{
			if(synchronized)
			{
				return null;	
			}
			else
			{
				return new BinarySortedList(name, capacity, type, comparer, items);
			}
		}

		//  SortedDictStore
		/// <summary>
		/// Returns SortedDictStore which implements ISortedKeyList
		/// </summary>
		public static ISortedKeyList CreateBinarySortedKeyList(string name, bool synchronized, int capacity)
		{
			// Returns null when synchronized is true; otherwise a SortedDictStore with the given
			// capacity.
			if(synchronized)
			{
				return null;	
			}
			return new SortedDictStore(name, capacity); 
		}
	}
}
