using System.Collections;
namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for IComparableItem.
	/// </summary>
	public interface IComparableItem : IComparer
	{
		int KeyEquals(object key);
	}
}
