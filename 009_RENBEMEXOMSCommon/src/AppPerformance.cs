/*
 * Registers Windows performance counter categories, lets callers increment or overwrite their
 * counters, and reports all values as one text string. Each AppPerformance instance owns one
 * category, creates it if missing with 64-bit item-count counters, and adds itself to a static
 * technical or business list that GetCounters walks. Counters are opened lazily per counter and
 * instance name and cached per instance, and every write goes through the instance's lockObject,
 * which AppPerformanceCounter handles share. The static Enabled flag switches off every Update and
 * Increment across all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RENBEMEX.OMS.Common
{
    /// <summary>
    /// Dictionary key pairing a counter name with an instance name, so one AppPerformance caches a
    /// separate PerformanceCounter for each pair.
    /// </summary>
    internal class CounterKey
    {
        string m_Counter;
        string m_Instance;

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
        /// Hashes the joined names, so ("ab","c") and ("a","bc") share a hash code; Equals still
        /// compares each part on its own, so they stay distinct keys.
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

            CounterKey reference = (CounterKey)obj;

            return (Counter.Equals(reference.Counter) && Instance.Equals(reference.Instance));
        }
    }

    /// <summary>
    /// Object used for outside components to update the Application Performance Counters
    /// </summary>
    public class AppPerformanceCounter : IAppPerformanceCounter
    {
        private PerformanceCounter counter;
        /// <summary>
        /// Shared with the AppPerformance that created this handle, so DataValue access and that
        /// owner's Update and Increment calls take the same lock.
        /// </summary>
        private object lockObject;

        /// <summary>
        /// Reads or overwrites the raw value directly; nothing here checks AppPerformance.Enabled,
        /// so writes through a handle happen even while counters are disabled.
        /// </summary>
        public long DataValue
        {
            get
            {
                lock (lockObject)
                    return counter.RawValue;
            }
            set
            {
                lock (lockObject)
                    counter.RawValue = value;
            }
        }

        internal AppPerformanceCounter(PerformanceCounter performanceCounter, object counterLockObject)
        {
            counter = performanceCounter;
            lockObject = counterLockObject;
        }
    }

    /// <summary>
    /// class for PerformanceCounters in OMS product
    /// </summary>
    public class AppPerformance
    {
        /// <summary>
        /// Static lists of every successfully constructed instance, split by category type;
        /// GetCounters reads the technical list first.
        /// </summary>
        private static IStoreList PerformanceStore = StoreFactory.CreateListStore("PerformanceStore", true, typeof(AppPerformance));
        private static IStoreList BusinessPerformanceStore = StoreFactory.CreateListStore("BusinessPerformanceStore", true, typeof(AppPerformance));
        /// <summary>
        /// Guards m_Enabled so many threads can read the flag together while a setter waits for
        /// exclusive access.
        /// </summary>
        static CustomRWLock rwlEnabled = new CustomRWLock();
        static bool m_Enabled = true;

        /// <summary>
        /// Per-instance lock taken around every raw-value change and increment on this instance's
        /// counters.
        /// </summary>
        object lockObject = new object();

        public static bool Enabled
        {
            get
            {
                rwlEnabled.AcquireReaderLock();

                try
                {
                    return m_Enabled;
                }
                finally
                {
                    rwlEnabled.ReleaseReaderLock();
                }
            }
            set
            {
                rwlEnabled.AcquireWriterLock();

                try
                {
                    m_Enabled = value;
                }
                finally
                {
                    rwlEnabled.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Cache of opened PerformanceCounter objects keyed by CounterKey, filled by
        /// GetPerformanceCounter on the first request for each pair.
        /// </summary>
        IStoreDict CounterInformation = StoreFactory.CreateHybridDictStore("", true);
        string m_Category;
        PerformanceCategoryType m_CategoryType;

        public string Category
        {
            get
            {
                return m_Category;
            }
        }

        public PerformanceCategoryType CategoryType
        {
            get
            {
                return m_CategoryType;
            }
        }

        /// <summary>
        /// Always registers as TECHNICAL. If the category already exists the counters array is
        /// ignored, so a changed list does not alter an existing category.
        /// </summary>
        public AppPerformance(string category, string[] counters)
        {
            m_Category = category;
            m_CategoryType = PerformanceCategoryType.TECHNICAL;

            bool categoryExists = false;
                
            // A failure to check existence is treated as missing, so creation is attempted next.
            try
            {
                categoryExists = PerformanceCounterCategory.Exists(this.Category);
            }
            catch (Exception)
            {
                categoryExists = false;
            }

            try
            {
                // Each name becomes both counter name and help text, typed NumberOfItems64; e.g.
                // {"Count","ThreadID"} yields two counters.
                if (!categoryExists)
                {
                    CounterCreationData[] counterData = new CounterCreationData[counters.Length];
                    for (int index = 0; index < counters.Length; index++)
                    {
                        counterData[index] = new CounterCreationData(counters[index], counters[index], PerformanceCounterType.NumberOfItems64);
                    }

                    CounterCreationDataCollection counterCollection = new CounterCreationDataCollection(counterData);

                    PerformanceCounterCategory.Create(this.Category, this.Category, counterCollection);
                }

                // Reached only if creation did not throw; otherwise the error is printed and
                // published and the instance stays out of the static list, so GetCounters never
                // reports it.
                PerformanceStore.Add(this);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                ExceptionMgr.Publish(e);
            }
        }

        /// <summary>
        /// Same steps as the other constructor, but any CategoryType other than TECHNICAL puts the
        /// instance in the business list.
        /// </summary>
        public AppPerformance(string category, PerformanceCategoryType categoryType, string[] counters)
        {
            m_Category = category;
            m_CategoryType = categoryType;

            bool categoryExists = false;

            try
            {
                categoryExists = PerformanceCounterCategory.Exists(this.Category);
            }
            catch (Exception)
            {
                categoryExists = false;
            }

            try
            {
                if (!categoryExists)
                {
                    CounterCreationData[] counterData = new CounterCreationData[counters.Length];
                    for (int index = 0; index < counters.Length; index++)
                    {
                        counterData[index] = new CounterCreationData(counters[index], counters[index], PerformanceCounterType.NumberOfItems64);
                    }

                    CounterCreationDataCollection counterCollection = new CounterCreationDataCollection(counterData);

                    PerformanceCounterCategory.Create(this.Category, this.Category, counterCollection);
                }

                if (this.CategoryType == PerformanceCategoryType.TECHNICAL)
                    PerformanceStore.Add(this);
                else
                    BusinessPerformanceStore.Add(this);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                ExceptionMgr.Publish(e);
            }
        }

        /// <summary>
        /// Used to retrieve AppPerformanceCounter object which is used by outside components to update counter values
        /// </summary>
        /// <param name="counter"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        public IAppPerformanceCounter GetAppPerformanceCounter(string counter, string instance)
        {
            // Each call builds a new handle around the cached counter, passing this instance's
            // lockObject so handle writes and Update calls serialize.
            return new AppPerformanceCounter(GetPerformanceCounter(counter, instance), lockObject);
        }

        /// <summary>
        /// Looks up the pair in the cache and on a miss opens a writable counter in this category,
        /// resets it and caches it. On an exception the error is printed and published and null is
        /// returned uncached, so the next call retries; the Update and Increment methods return
        /// early on null.
        /// </summary>
        private PerformanceCounter GetPerformanceCounter(string counter, string instance)
        {
            CounterKey counterKey = new CounterKey(counter, instance);
            PerformanceCounter performanceCounter = (PerformanceCounter)CounterInformation[counterKey];
            try
            {
                if (performanceCounter == null)
                {
                    // A blank or whitespace-only instance name opens the counter without an
                    // instance, which is how Update(counter, value) works by passing an empty
                    // string.
                    if (instance.Trim().Length > 0)
                        performanceCounter = new PerformanceCounter(this.Category, counter, instance, false);
                    else
                        performanceCounter = new PerformanceCounter(this.Category, counter, false);

                    // Writing 1 and then 0 under the lock leaves a new or reused counter at 0
                    // before it is cached.
                    lock (lockObject)
                    {
                        // Hack for resetting the counter if is already present...
                        performanceCounter.RawValue = 1;
                        performanceCounter.RawValue = 0;
                    }
                    CounterInformation[counterKey] = performanceCounter;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                ExceptionMgr.Publish(e);
            }

            return performanceCounter;
        }

        /// <summary>
        /// Adds one to the named instance's counter, the same effect as Increment; does nothing
        /// when Enabled is false or the counter cannot be opened.
        /// </summary>
        public void Update(string counter, string instance)
        {
            if (!Enabled)
            {
                return;
            }

            PerformanceCounter performanceCounter = GetPerformanceCounter(counter, instance);
            if (performanceCounter == null)
            {
                return;
            }
            lock (lockObject)
            {
                performanceCounter.Increment();
            }
        }

        /// <summary>
        /// Overwrites the instance-less counter; e.g. Update("Count", 5) leaves Count at 5 whatever
        /// it held before.
        /// </summary>
        public void Update(string counter, long value)
        {
            if (!Enabled)
            {
                return;
            }

            PerformanceCounter performanceCounter = GetPerformanceCounter(counter, "");
            if (performanceCounter == null)
            {
                return;
            }
            lock (lockObject)
            {
                performanceCounter.RawValue = value;
            }
        }

        /// <summary>
        /// Overwrites the named instance's counter; AutoQueuewithPerformanceC calls it with 0 to
        /// start a queue's Count at zero.
        /// </summary>
        public void Update(string counter, string instance, long value)
        {
            if (!Enabled)
            {
                return;
            }

            PerformanceCounter performanceCounter = GetPerformanceCounter(counter, instance);
            if (performanceCounter == null)
            {
                return;
            }
            lock (lockObject)
            {
                performanceCounter.RawValue = value;
            }
        }

        public void Increment(string counterName, string instanceName)
        {
            if (!Enabled)
            {
                return;
            }

            PerformanceCounter performanceCounter = GetPerformanceCounter(counterName, instanceName);
            if (performanceCounter == null)
            {
                return;
            }
            lock (lockObject)
            {
                performanceCounter.Increment();
            }
        }

        /// <summary>
        /// Reads a snapshot of every counter and instance in the category and joins them as
        /// CounterName_InstanceName=RawValue entries, each ending in a bar; e.g. counter Count,
        /// instance Q1, value 5 gives "Count_Q1=5|". An empty category yields an empty string.
        /// </summary>
        public string GetAppCounters()
        {
            string counters = "";
           
            PerformanceCounterCategory category = new PerformanceCounterCategory(Category);
            InstanceDataCollectionCollection categoryData = category.ReadCategory();

            InstanceDataCollection[] counterDataList = new InstanceDataCollection[categoryData.Values.Count];
            categoryData.Values.CopyTo(counterDataList, 0);

            for (int i = 0; i < counterDataList.Length; i++)
            {
                InstanceData[] instanceDataList = new InstanceData[counterDataList[i].Values.Count];
                counterDataList[i].Values.CopyTo(instanceDataList, 0);

                for (int j = 0; j < instanceDataList.Length; j++)
                {
                    counters += counterDataList[i].CounterName + "_" + instanceDataList[j].InstanceName + "=" + instanceDataList[j].RawValue.ToString() + "|";
                }
            }
            return counters;
        }

        /// <summary>
        /// Concatenates GetAppCounters for every registered instance, technical first; two
        /// instances with the same category name report that category twice.
        /// </summary>
        public static string GetCounters()
        {
            string counters = "";
            for (int index = 0; index < PerformanceStore.Count(); index++)
            {
                AppPerformance app_Perf = (AppPerformance)PerformanceStore[index];
                counters += app_Perf.GetAppCounters();
            }
            for (int index = 0; index < BusinessPerformanceStore.Count(); index++)
            {
                AppPerformance app_Perf = (AppPerformance)BusinessPerformanceStore[index];
                counters += app_Perf.GetAppCounters();
            }
            return counters;
        }

        /// <summary>
        /// Reports only the list for the given type; any other enum value returns an empty string.
        /// </summary>
        public static string GetCounters(PerformanceCategoryType categoryType)
        {
            string counters = "";

            if (categoryType == PerformanceCategoryType.TECHNICAL)
            {
                for (int index = 0; index < PerformanceStore.Count(); index++)
                {
                    AppPerformance app_Perf = (AppPerformance)PerformanceStore[index];
                    counters += app_Perf.GetAppCounters();
                }
            }
            else if (categoryType == PerformanceCategoryType.BUSINESS)
            {
                for (int index = 0; index < BusinessPerformanceStore.Count(); index++)
                {
                    AppPerformance app_Perf = (AppPerformance)BusinessPerformanceStore[index];
                    counters += app_Perf.GetAppCounters();
                }
            }

            return counters;
        }
    }
}
