/*
 * Declares a named queue contract whose items expose settable Prev and Next links to neighbouring
 * items.
 */
namespace RENBEMEX.OMS.Common.Store
{
	public interface IStoreQueue 
	{
		string Name
		{
			get;
		}
		object[] GetItemList();
		void Enqueue(IStoreQueueItem obj);
		IStoreQueueItem Dequeue();
	}

	public interface IStoreQueueItem
	{
		IStoreQueueItem Prev
		{
			get;set;
		}
		IStoreQueueItem Next
		{
			get;set;
		}
	}
}
