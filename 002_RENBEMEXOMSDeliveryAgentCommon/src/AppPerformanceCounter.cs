/*
 * Supplies the cache key that AppPerformance uses for counters and the thin wrapper it returns for
 * direct access to one counter's raw value, each access taken under the owning AppPerformance's
 * lock object.
 */
using System;
using System.Diagnostics;
namespace RENBEMEX.OMS.DeliveryAgent.Common
{
    internal class CounterKey
    {
        private string m_Counter;
        private string m_Instance;       
        public string Counter
        {
            get 
            {
                return m_Counter;
            }
           
        }
        public string Instance
        {
            get
            {
                return m_Instance;
            }
           
        }
        public CounterKey(string counter, string instance)
        {
            m_Counter = counter;
            m_Instance = instance;         
        }
        /// <summary>
        /// Hashes the joined names, so ("ab","c") and ("a","bc") share a hash, but Equals still
        /// tells them apart. String concatenation treats a null name as empty.
        /// </summary>
        public override int GetHashCode()
        {
            return (m_Counter + m_Instance).GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is CounterKey))
            {
                return false;
            }
            else
            {
                CounterKey another = (CounterKey)obj;
                // Both names are compared ordinally and case-sensitively. A null Counter on this
                // key throws here.
                return this.Counter.Equals(another.Counter) && Instance.Equals(another.Instance);
            }
        }
    }
    public class AppPerformanceCounter : IAppPerformanceCounter
    {
        private PerformanceCounter counter;
        private object lockObject;

        /// <summary>
        /// Goes straight to the platform counter's RawValue while holding the lock shared with the
        /// creating AppPerformance.
        /// </summary>
        public long DataValue
        {
            get
            {
                lock (lockObject)
                {
                    return counter.RawValue;
                }
            }
            set
            {
                lock (lockObject)
                {
                    counter.RawValue = value;
                }
            }
        }

        internal AppPerformanceCounter(PerformanceCounter performanceCounter, object counterLockObject)
        {
            counter = performanceCounter;
            lockObject = counterLockObject;
        }
    }
}
