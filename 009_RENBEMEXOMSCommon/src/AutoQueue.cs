/*
 * Runs a named background thread that hands each enqueued object, one at a time and in arrival
 * order, to the Enqueued event handlers. Enqueue adds under a lock and signals an event; the
 * drainer sleeps on it while empty and otherwise processes the items counted at the start of each
 * pass. The factory can pick a subclass that also writes the queue length and thread id to
 * performance counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace RENBEMEX.OMS.Common
{
    public class AutoQueue
    {
        public delegate void AutoQueueEnqueued(object sender, object data);

        public event AutoQueueEnqueued Enqueued;

        Queue m_InQueue = new Queue();
        Thread m_InQDrainer;
        AutoResetEvent m_QueueEmpty = new AutoResetEvent(false);
        CustomLock Lck = new CustomLock();
        string m_Name;

        public AutoQueue(string name)
        {
            Name = name;
            // The thread is only created here; nothing is processed until Start is called, and
            // Start can run once because a Thread cannot be restarted.
            m_InQDrainer = ThreadFactory.Instance.GetNewThread(new ThreadStart(startInQDraining), Name);
        }

        /// <summary>
        /// To start the InQueue Processing
        /// </summary>
        public void Start()
        {
            m_InQDrainer.Start();
        }

        /// <summary>
        /// To enqueue a message in the InQueue
        /// </summary>
        /// <param name="o"></param>
        public void Enqueue(object o)
        {
            using (Lck.Lock())
                m_InQueue.Enqueue(o);

            // Signalled after the lock is released, so the woken drainer finds the item already
            // queued.
            m_QueueEmpty.Set();
        }

        public string Name
        {
            set
            {
                m_Name = value;
            }
            get
            {
                return m_Name;
            }
        }

        public int Count
        {
            get
            {
                if (m_InQueue != null)
                    return m_InQueue.Count;

                return 0;
            }
        }

        /// <summary>
        /// Takes a count under the lock, waits only if it is zero, then dequeues exactly that many
        /// items, so items added during a pass wait for the next one. Reset after a pass may clear
        /// such an item's signal, but the next pass re-reads the count and still finds it.
        /// </summary>
        void startInQDraining()
        {
            Notifier.Notify(Thread.CurrentThread.Name + " ThreadId : " + Thread.CurrentThread.ManagedThreadId.ToString());

            SetNormalThreadID();
            try
            {
                int pending = 0;
                while (true)
                {
                    using (Lck.Lock())
                        pending = m_InQueue.Count;

                    if (pending == 0)
                        m_QueueEmpty.WaitOne();

                    for (int i = 0; i < pending; i++)
                    {
                        object o;
                        using (Lck.Lock())
                            o = m_InQueue.Dequeue();
                        try
                        {
                            // Handlers run on the drainer thread; an exception from one is
                            // published, UpdateCount is skipped for that item and the loop moves
                            // on.
                            if (Enqueued != null)
                                Enqueued(this, o);
                            UpdateCount();
                        }
                        catch (Exception ex)
                        {
                            ExceptionMgr.Publish(ex);
                        }
                    }
                    m_QueueEmpty.Reset();
                }
            }
            catch (Exception e)
            {
                // Only exceptions outside the per-item handling reach here, and they end the
                // draining thread.
                ExceptionMgr.Publish(e);
            }
        }

        protected virtual void UpdateCount()
        {
            ;
        }

        protected virtual void SetNormalThreadID()
        {
            ;
        }
    }

    /// <summary>
    /// The thread starts only through Start after construction, so the counters set up in
    /// InitPerformanceCounter exist before either override runs.
    /// </summary>
    public class AutoQueuewithPerformanceC : AutoQueue
    {
        AppPerformance AutoQueuePerformance;
        IAppPerformanceCounter countAppPerformanceCounter;

        public AutoQueuewithPerformanceC(string name)
            : base(name)
        {
            InitPerformanceCounter();
        }

        private void InitPerformanceCounter()
        {
            AutoQueuePerformance = new AppPerformance("AutoQueue", new string[] { "Count", "ThreadID" });
            // The queue name becomes the counter instance, so each queue gets its own Count in the
            // shared AutoQueue category, starting at 0.
            AutoQueuePerformance.Update("Count", this.Name, 0);
            countAppPerformanceCounter = AutoQueuePerformance.GetAppPerformanceCounter("Count", this.Name);
        }

        protected override void SetNormalThreadID()
        {
            AutoQueuePerformance.Update("NormalThreadID", this.Name, Thread.CurrentThread.ManagedThreadId);
        }

        protected override void UpdateCount()
        {
            countAppPerformanceCounter.DataValue = this.Count;
        }
    }

    /// <summary>
    /// EnablePerformance defaults to false, so queues are plain AutoQueue unless it is set true
    /// before creation; later changes do not affect existing queues.
    /// </summary>
    public static class AutoQueueFactory
    {
        /// <summary>
        /// gets or sets the property for enabling Performance
        /// </summary>
        public static bool EnablePerformance { get; set; }

        /// <summary>
        /// gets a new instance of AutoQueue
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static AutoQueue GetNewAutoQueue(string name)
        {
            if (EnablePerformance == false)
            {
                return new AutoQueue(name);
            }
            else
            {
                return new AutoQueuewithPerformanceC(name);
            }
        }
    }
}
