/*
 * Declares a store item class whose only member is an empty parameterless constructor.
 */
namespace RENBEMEX.OMS.Common
{
    public class StoreItem : IStoreItem
    {
        
        #region Constructors

        public StoreItem()
			: base()
		{
		}

		#endregion

	}
}
