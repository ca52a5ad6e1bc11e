/*
 * Holds a 64-bit value that callers set and mirrors it into an instance, named after the
 * statistic, of the shared "AutoStatistics" performance counter. When clearing is requested, a
 * timer resets the value to zero on a fixed period. Mirroring happens only while Enabled is true,
 * and Enabled starts false, so values set before enabling stay only in the Value field.
 */
using System;
using System.Threading;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
    public class AutoStatistics
    {
        //
        // This class encapsulates any counter that is needed... 
        // The value will have to be set externally..
        // Can set a timer to reset the value after a certain interval
        // 

        private String Name;
        private int Interval;
        private System.Threading.Timer timer;
        public Int64 Value;
        private Boolean ClearOnInterval;
        private Boolean m_Enabled = false;
        private CustomLock Lck = new CustomLock();
        private AppPerformance AutoStatisticsPerformance = null;
        private IAppPerformanceCounter valueAppPerformanceCounter = null;
        /// <summary>
        /// Interval is in milliseconds and is used only when clearonInterval is true. The timer's
        /// due time of zero makes the first reset run immediately.
        /// </summary>
        public AutoStatistics(String name, int interval, Boolean clearonInterval)
        {
            Name = name;
            Interval = interval;
            ClearOnInterval = clearonInterval;

            InitPerformanceCounter();

            if (clearonInterval) timer = new System.Threading.Timer(new TimerCallback(OnInterval), null, 0, Interval);
        }
        public void SetValue(Int64 value)
        {
            Interlocked.Exchange(ref Value, value);
            UpdateCount();
        }
        private void OnInterval(object state)
        {
            if (ClearOnInterval)
            {
                SetValue(0);
            }
        }

        public Boolean Enabled
        {
            get
            {
                using (Lck.Lock())
                {
                    return m_Enabled;
                }
            }
            set
            {
                using (Lck.Lock())
                {
                    m_Enabled = value;
                }
            }
        }

        private void InitPerformanceCounter()
        {
            // Each statistic constructs its own AppPerformance for the same category. Every one is
            // therefore registered as technical, and AppPerformance.GetCounters lists the category
            // once per statistic.
            AutoStatisticsPerformance = new AppPerformance("AutoStatistics", new string[] { "Value" });
            AutoStatisticsPerformance.Update("Value", Name, 0);
            valueAppPerformanceCounter = AutoStatisticsPerformance.GetAppPerformanceCounter("Value", Name);
        }

        private void UpdateCount()
        {
            // Any exception from the counter write is swallowed, so SetValue, including the
            // timer's reset, never throws from here.
            try
            {
                if (this.Enabled && valueAppPerformanceCounter != null)
                {
                    using (Lck.Lock())
                    {
                        valueAppPerformanceCounter.DataValue = Interlocked.Read(ref Value);
                    }
                }

            }
            catch { }
        }
    }
}
