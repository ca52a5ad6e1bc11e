/*
 * Classifies performance categories as technical or business, stored as a short.
 */
namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	public enum PerformanceCategoryType : short
	{
		TECHNICAL = 0,
		BUSINESS	= 1
	}
}
