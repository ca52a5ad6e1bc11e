namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	/// <summary>
	/// Strucutre to describe a Performance Counter
	/// </summary>
	public interface IAppPerformanceCounter
	{
		#region Properties
					
		long DataValue
		{
			get;
			set;
		}
		
		#endregion Properties

	}

}
