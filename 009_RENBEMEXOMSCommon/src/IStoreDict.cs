using System;
namespace RENBEMEX.OMS.Common
{
	public interface IStoreDict
	{
		/// <summary>
		/// Name of IStoreDict object
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Returns an Array of the stored items.
		/// </summary>
		object[] ItemList { get; }

		/// <summary>
		/// Indexer for key
		/// </summary>
		object this[object key]{get; set;}
		
		/// <summary>
		/// Gets the item given the specified key
		/// </summary>
		/// <param name="key">Key value</param>
		/// <returns>Stored item</returns>
		object Get(object key);

		/// <summary>
		/// Adds a new item to the dictionary given the key
		/// </summary>
		/// <param name="key">Key value</param>
		/// <param name="storeItem">Item to be added</param>
		void Add(object key, object storeItem);

		/// <summary>
		/// Returns items of the IStoreDict implementation in an Array.
		/// </summary>
		/// <returns>Items of IStoreDict in an Array format.</returns>
		object[] GetItemList();
		
		/// <summary>
		/// Returns if the key already exists in the IStoreDict implementation.
		/// </summary>
		/// <param name="key">Key value</param>
		/// <returns>True if key extsts otherwise False</returns>
		bool Contains(object key);
		
		/// <summary>
		/// Removes an existing item from IStoreDict implementation.
		/// </summary>
		/// <param name="key">Key value</param>
		void Remove(object key);
		
		/// <summary>
		/// Removes all items from IStoreDict implementation.
		/// </summary>
		void Clear();
		
		/// <summary>
		/// Counts items.
		/// </summary>
		/// <returns>returns total number of items in Dictionary</returns>
		int Count();
	}
}
