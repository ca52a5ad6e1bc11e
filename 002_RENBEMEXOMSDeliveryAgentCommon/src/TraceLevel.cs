namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	/// <summary>
	/// Summary description for TraceLevel.
	/// </summary>
	public enum TraceLevel:int
	{
		NONE		= 0,
        LOW         = 1,
		HIGH		=	2,
        VERYHIGH=3
	}
}
