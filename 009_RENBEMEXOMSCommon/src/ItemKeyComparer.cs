/*
 * Declares an interface whose single member tests equality against another ItemKeyComparer.
 */
namespace RENBEMEX.OMS.Common
{
	public interface ItemKeyComparer
	{
        bool Equals(ItemKeyComparer comparer);

	}
}
