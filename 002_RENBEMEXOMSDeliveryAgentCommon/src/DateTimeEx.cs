/*
 * Gives a clock that reads the wall time once, when the type loads, and then advances it with a
 * running stopwatch, so later system clock changes do not move its readings.
 */
using System;
using System.Diagnostics;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	public static class DateTimeEx
	{
		public static DateTime BaseDate;
		public static Stopwatch BaseStopwatch = new Stopwatch();
	 
		static DateTimeEx()
		{
			BaseDate = DateTime.Now;
			BaseStopwatch.Start();
		}

		public static DateTime Now
		{
			get { return BaseDate.AddTicks(BaseStopwatch.Elapsed.Ticks); }
		}
	 
		public static Int64 Ticks
		{
			get { return BaseDate.Ticks + BaseStopwatch.Elapsed.Ticks; }
		}
	}
}
