namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for IArrayItem.
	/// </summary>
	public interface IArrayItem
	{
		int KeyEquals(object key);
	}
}
