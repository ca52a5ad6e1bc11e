namespace RENBEMEX.OMS.Common
{

	/// <summary>
	/// Summary description for ISortedKeyList.
	/// </summary>
	public interface ISortedKeyList
	{
		/// <summary>
		/// Name
		/// </summary>
		string Name { get; }

		/// <summary>
		/// ItemList
		/// </summary>
		object[] ItemList { get; }
		
		object this[object key]{get; set;}

		object ItemAt(int pos);
		
		int BinarySearch(object value);
		
		void Add(object key, object obj);

		object Get(object key);

		object[] GetAll(object key);

		object[] GetItemList();
		
		int Count();

		bool Contains(object key);
		
		void Remove(object key);
		
		void Clear();
	}
}
