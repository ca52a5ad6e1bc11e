using System;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	/// <summary>
	/// States for Large Memory
	/// </summary>
	public enum LargeMemoryState : byte
	{
		Free,
		Owned
	}
}
