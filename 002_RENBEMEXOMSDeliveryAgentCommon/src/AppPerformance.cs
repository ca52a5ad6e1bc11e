/*
 * Registers Windows performance counter categories, writes to their counters and reads them back
 * as text. Each constructor creates its category with 64-bit item-count counters when the category
 * is missing. It then adds the instance to one of two static registries, technical or business,
 * which GetCounters walks to build a single report. Counter objects are opened on first use and
 * cached per counter and instance name. Every write to a cached counter, whether through Update,
 * Increment or a wrapper from GetAppPerformanceCounter, holds that instance's lockObject, and a
 * static Enabled switch turns Update and Increment into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
    public class AppPerformance
    {
        /// <summary>
        /// Registry of technical-category instances. Both constructors add to it under a lock on
        /// the list itself, and the GetCounters methods copy it under the same lock. Nothing in
        /// this class removes entries.
        /// </summary>
        private static IList<AppPerformance> PerformanceStore = new List<AppPerformance>();
        private static IList<AppPerformance> BusinessPerformanceStore = new List<AppPerformance>();
        /// <summary>
        /// Shared with every AppPerformanceCounter this instance hands out, so wrapper access and
        /// the Update and Increment methods all serialize on one monitor per instance.
        /// </summary>
        private object lockObject = new object();
        /// <summary>
        /// CounterKey equality compares both names, so the same counter and instance pair maps to
        /// one cached PerformanceCounter.
        /// </summary>
        private Dictionary<CounterKey, PerformanceCounter> CounterInformation = new Dictionary<CounterKey, PerformanceCounter>();
        private string m_Category;
        private PerformanceCategoryType m_CategoryType;
        private static CustomLock rwlEnabled = new CustomLock();
        private static Boolean m_Enabled = true;
        /// <summary>
        /// Always registers as TECHNICAL. The counters array is used only when the category has to
        /// be created, so names added here never reach a category that already exists.
        /// </summary>
        public AppPerformance(string category, string[] counters)
        {
            m_Category = category;
            // Technical Counters initialy
            m_CategoryType = PerformanceCategoryType.TECHNICAL;

            Boolean CategoryAvailable = false;
            try
            {
                // An exception while checking is treated as "category absent", so creation is
                // attempted next and any failure there is handled by the outer catch.
                CategoryAvailable = PerformanceCounterCategory.Exists(Category);
            }
            catch (Exception)
            {
                CategoryAvailable = false;
            }

            try
            {
                if (!CategoryAvailable)
                {
                    CounterCreationData[] ccds = new CounterCreationData[counters.Length];

                    for (int i = 0; i < counters.Length; i++)
                    {

                        // Each counter name doubles as its help text, and every counter holds a
                        // raw 64-bit value that Update can set and Increment can raise.
                        ccds[i] = new CounterCreationData(counters[i],
                            counters[i],
                            PerformanceCounterType.NumberOfItems64);
                    }

                    CounterCreationDataCollection counterCollection =
                            new CounterCreationDataCollection(ccds);


                    PerformanceCounterCategory.Create(Category,
                                    Category, counterCollection);
                }

                lock (PerformanceStore)
                {
                    PerformanceStore.Add(this);

                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                // After a failure the instance is left out of both registries, so GetCounters
                // never reports it, though its Update calls still try to open counters.
                return;
            }



        }
        /// <summary>
        /// Same as the first constructor except for registration: TECHNICAL goes to
        /// PerformanceStore, while BUSINESS and any other value go to BusinessPerformanceStore.
        /// </summary>
        public AppPerformance(string category, PerformanceCategoryType categoryType, string[] counters)
        {
            m_Category = category;
            m_CategoryType = categoryType;

            Boolean CategoryAvailable = false;
            try
            {
                CategoryAvailable = PerformanceCounterCategory.Exists(Category);
            }
            catch (Exception)
            {
                CategoryAvailable = false;
            }

            try
            {
                if (!CategoryAvailable)
                {
                    CounterCreationData[] ccds = new CounterCreationData[counters.Length];

                    for (int i = 0; i < counters.Length; i++)
                    {

                        ccds[i] = new CounterCreationData(counters[i],
                            counters[i],
                            PerformanceCounterType.NumberOfItems64);
                    }

                    CounterCreationDataCollection counterCollection =
                            new CounterCreationDataCollection(ccds);


                    PerformanceCounterCategory.Create(Category,
                                    Category, counterCollection);
                }


                switch (this.CategoryType)
                {
                    case PerformanceCategoryType.TECHNICAL:
                        lock (PerformanceStore)
                        {
                            PerformanceStore.Add(this);

                        }
                        break;
                    case PerformanceCategoryType.BUSINESS:
                    default:
                        lock (BusinessPerformanceStore)
                        {
                            BusinessPerformanceStore.Add(this);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Process-wide switch checked on each Update and Increment call. It has no effect on
        /// GetAppPerformanceCounter or on the wrappers it returns.
        /// </summary>
        public static Boolean Enabled
        {
            get
            {
                using (rwlEnabled.Lock())
                {
                    return m_Enabled;
                }
            }
            set
            {
                using (rwlEnabled.Lock())
                {
                    m_Enabled = value;
                }
            }
        }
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
        /// If the counter could not be opened, the wrapper holds null, and reading or writing its
        /// DataValue then throws a NullReferenceException.
        /// </summary>
        public IAppPerformanceCounter GetAppPerformanceCounter(string counter, string instance)
        {
            PerformanceCounter counterToGet = GetPerformanceCounter(counter, instance);
            return new AppPerformanceCounter(counterToGet, lockObject);
        }
        private PerformanceCounter GetPerformanceCounter(string counter, string instance)
        {
            CounterKey key = new CounterKey(counter, instance);
            PerformanceCounter thisCounter = null;
            lock (CounterInformation)
            {
                CounterInformation.TryGetValue(key, out thisCounter);
            }
            try
            {
                if (thisCounter == null)
                {
                    // A blank or whitespace-only instance name opens the single-instance form of
                    // the counter, which is what Update(counter, value) uses with "". A null
                    // instance makes Trim throw, and that exception is caught below.
                    if (instance.Trim().Length > 0)
                    {
                        thisCounter = new PerformanceCounter(Category, counter, instance, false);
                    }
                    else
                    {
                        thisCounter = new PerformanceCounter(Category, counter, false);
                    }

                    lock (lockObject)
                    {
                        // Writing 1 and then 0 leaves a newly opened counter at zero, whatever
                        // value it held before.
                        thisCounter.RawValue = 1;
                        thisCounter.RawValue = 0;
                    }

                    lock (CounterInformation)
                    {
                        // Reached only when opening succeeded, so a failed open is retried on the
                        // next call.
                        CounterInformation[key] = thisCounter;
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is published and swallowed, so callers receive null and the write
                // methods return without doing anything.
                ExceptionMgr.Publish(e);
            }
            return thisCounter;
        }

        /// <summary>
        /// Raises the counter by one, the same effect as Increment.
        /// </summary>
        public void Update(String counter, String instance)
        {
            if (AppPerformance.Enabled)
            {
                PerformanceCounter perCounter = GetPerformanceCounter(counter, instance);
                if (perCounter == null) return;

                lock (lockObject)
                {
                    perCounter.Increment();
                }
            }
        }
        public void Update(String counter, long value)
        {
            if (AppPerformance.Enabled)
            {
                PerformanceCounter perCounter = GetPerformanceCounter(counter, "");
                if (perCounter == null) return;

                lock (lockObject)
                {
                    perCounter.RawValue = value;
                }

            }


        }
        public void Update(String counter, String instance, long value)
        {
            if (AppPerformance.Enabled)
            {
                PerformanceCounter perCounter = GetPerformanceCounter(counter, instance);
                if (perCounter == null) return;

                lock (lockObject)
                {
                    perCounter.RawValue = value;
                }
            }
        }

        public void Increment(string counterName, string instanceName)
        {
            if (!AppPerformance.Enabled)
            {
                return;
            }
            PerformanceCounter perCounter = GetPerformanceCounter(counterName, instanceName);
            if (perCounter == null) return;

            lock (lockObject)
            {
                perCounter.Increment();
            }
        }

        /// <summary>
        /// Reads the whole category in one call and formats each counter instance as
        /// counter_instance=raw| (for example, counter Value, instance orders, raw 5 gives
        /// Value_orders=5|). Exceptions from reading the category are not caught here.
        /// </summary>
        public string GetAppCounters()
        {
            string stats = "";
            PerformanceCounterCategory category = new PerformanceCounterCategory(Category);
            InstanceDataCollectionCollection categoryData = category.ReadCategory();
            InstanceDataCollection[] col = new InstanceDataCollection[categoryData.Values.Count];
            categoryData.Values.CopyTo(col, 0);
            for (int k = 0; k < col.Length; k++)
            {
                InstanceData[] colData = new InstanceData[col[k].Values.Count];
                col[k].Values.CopyTo(colData, 0);
                for (int j = 0; j < colData.Length; j++)
                {
                    stats += col[k].CounterName + "_" + colData[j].InstanceName + "=" + colData[j].RawValue.ToString() + "|";
                }
            }
            return stats;
        }
        /// <summary>
        /// Lists technical instances first, then business. Two instances registered under the same
        /// category name both contribute, so that category's text appears twice.
        /// </summary>
        public static string GetCounters()
        {
            AppPerformance perf;
            string stats = "";
            AppPerformance[] perfData = null;
            // The registry is copied under its lock and read afterwards, so constructors on other
            // threads are not blocked while each category is read.
            lock (PerformanceStore)
            {
                perfData = new AppPerformance[PerformanceStore.Count];
                PerformanceStore.CopyTo(perfData, 0);
            }
            for (int i = 0; i < perfData.Length; i++)
            {
                perf = perfData[i];
                stats += perf.GetAppCounters();
            }
            AppPerformance[] businessperfData = null;
            lock (BusinessPerformanceStore)
            {
                businessperfData = new AppPerformance[BusinessPerformanceStore.Count];
                BusinessPerformanceStore.CopyTo(businessperfData, 0);
            }
            for (int i = 0; i < businessperfData.Length; i++)
            {
                perf = businessperfData[i];
                stats += perf.GetAppCounters();
            }
            return stats;
        }
        /// <summary>
        /// Reads only the registry matching the given type. Any value other than TECHNICAL or
        /// BUSINESS returns an empty string, although the second constructor files such values as
        /// business.
        /// </summary>
        public static string GetCounters(PerformanceCategoryType categoryType)
        {
            AppPerformance perf;
            string stats = "";
            switch (categoryType)
            {
                case PerformanceCategoryType.TECHNICAL:
                    AppPerformance[] technicalperfData = null;
                    lock (PerformanceStore)
                    {
                        technicalperfData = new AppPerformance[PerformanceStore.Count];
                        PerformanceStore.CopyTo(technicalperfData, 0);
                    }
                    for (int i = 0; i < technicalperfData.Length; i++)
                    {
                        perf = technicalperfData[i];
                        stats += perf.GetAppCounters();
                    }
                    break;
                case PerformanceCategoryType.BUSINESS:
                    AppPerformance[] businessperfData = null;
                    lock (BusinessPerformanceStore)
                    {
                        businessperfData = new AppPerformance[BusinessPerformanceStore.Count];
                        BusinessPerformanceStore.CopyTo(businessperfData, 0);
                    }
                    for (int i = 0; i < businessperfData.Length; i++)
                    {
                        perf = businessperfData[i];
                        stats += perf.GetAppCounters();
                    }
                    break;
                default:
                    break;
            }

            return stats;
        }
    }
}
