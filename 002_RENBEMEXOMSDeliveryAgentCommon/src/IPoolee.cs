using System;


namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	/// <summary>
	/// Summary description for IPoolee.
	/// </summary>
	public interface IPoolee:IDisposable		
	{
		void Clean();
		Type GetLocalType();
	}
}
