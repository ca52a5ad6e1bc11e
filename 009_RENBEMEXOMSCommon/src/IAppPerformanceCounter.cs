namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for IAppPerformanceCounter.
	/// </summary>
	public interface IAppPerformanceCounter
	{
		long DataValue
		{
			get;
			set;
		}
	}
}
