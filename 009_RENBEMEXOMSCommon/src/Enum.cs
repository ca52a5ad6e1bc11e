/*
 * Defines two short-backed enums: logging levels with explicit values, and performance categories.
 */
namespace RENBEMEX.OMS.Common
{
	public enum LOGINGLEVEL : short
	{	
		USER		= 1,
		ERROR		= 2
	}

	public enum PerformanceCategoryType : short
	{
		TECHNICAL,
		BUSINESS
	}

}
