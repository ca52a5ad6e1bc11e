using System;
namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for IObjectInspector.
	/// </summary>
	public interface IObjectInspector
	{
		void Inspect(Object o);
	}
}
