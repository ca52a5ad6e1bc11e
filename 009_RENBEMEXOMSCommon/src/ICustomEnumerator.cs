using System.Collections;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for ICustomEnumerator.
	/// </summary>
	public interface ICustomEnumerator : IEnumerator
	{
		int Position
		{
			get;
			set;
		}
	}
}
