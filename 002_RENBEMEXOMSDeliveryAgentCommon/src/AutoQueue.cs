/*
 * Runs a producer/consumer queue: callers push objects with Enqueue, and one background thread
 * started by Start takes them off in order and passes each to the Enqueued handlers. A single
 * CustomLock guards the underlying Queue, but handlers run outside it, so producers are not held
 * up by handler work. m_QueueEmpty is the wake-up signal the drainer waits on. When Threashold is
 * positive, m_ThreasholdCrossedEvent blocks producers once the backlog passes it, until the
 * drainer brings it below the lower mark. Subscribe before enqueuing, since items arriving with no
 * handler are not stored.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;


namespace RENBEMEX.OMS.DeliveryAgent.Common
{
    public class AutoQueue
    {
        public delegate void AutoQueueEnqueued(object sender, object data);

        private AutoQueueEnqueued m_Enqueued;
        /// <summary>
        /// Lock-free subscribe and unsubscribe: each accessor builds a new combined delegate and
        /// swaps it in only if the field still holds the value it started from, retrying when
        /// another thread changed it in between.
        /// </summary>
        public event AutoQueueEnqueued Enqueued
        {
            add
            {
                AutoQueueEnqueued current = this.m_Enqueued;
                AutoQueueEnqueued original;
                do
                {
                    original = current;
                    AutoQueueEnqueued combined = (AutoQueueEnqueued)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange<AutoQueueEnqueued>(ref this.m_Enqueued, combined, original);
                }
                while (current != original);
            }
            remove
            {
                AutoQueueEnqueued current = this.m_Enqueued;
                AutoQueueEnqueued original;
                do
                {
                    original = current;
                    AutoQueueEnqueued combined = (AutoQueueEnqueued)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange<AutoQueueEnqueued>(ref this.m_Enqueued, combined, original);
                }
                while (current != original); 
            }
        }

        private Queue m_InQueue = new Queue();
        /// <summary>
        /// Despite its name, set means work may be waiting: Enqueue and WakeUpthread set it to wake
        /// the drainer, and the drainer resets it after emptying the queue.
        /// </summary>
        private ManualResetEventSlim m_QueueEmpty = new ManualResetEventSlim(false);
        private System.Threading.Thread m_InQDrainer;
        
        /// <summary>
        /// Reset by producers when the backlog passes Threashold and set by the drainer once it
        /// falls under m_LowerThreashold; producers wait on it while it is reset.
        /// </summary>
        private ManualResetEventSlim m_ThreasholdCrossedEvent = new ManualResetEventSlim(false);
        protected string m_Name;
        private long m_Threashold = 0;
        private long m_LowerThreashold = 0;
        private bool DoSpin = false;

        private CustomLock Lck = new CustomLock();

        /// <summary>
        /// Setting the threshold also fixes the release mark at about 90 percent of it, so 1000
        /// gives 900 and a blocked producer resumes only after the backlog drops that far. Zero or
        /// less turns throttling off.
        /// </summary>
        public long Threashold
        {
            get { return m_Threashold; }
            set { m_Threashold = value; 
                m_LowerThreashold = value - Convert.ToInt32(value*0.1);
            }
        }

        private bool m_Enabled = false;
        public bool Enabled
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
 
        private AppPerformance  AutoQueuePerformance = null;
        private IAppPerformanceCounter countAppPerformanceCounter = null;

        /// <summary>
        /// Caches the Count counter so UpdateCount need not look it up for every item.
        /// </summary>
        private void InitPerformanceCounter()
        {
            AutoQueuePerformance = new AppPerformance("AutoQueue", new string []{"Count","ThreadID"});
            AutoQueuePerformance.Update("Count", Name, 0);


            countAppPerformanceCounter = AutoQueuePerformance.GetAppPerformanceCounter("Count", Name);
        }

        /// <summary>
        /// Runs on the drainer thread, so the id recorded is the drainer's.
        /// </summary>
        private void SetNormalThreadID()
        {
            if (Enabled)
                AutoQueuePerformance.Update("NormalThreadID", Name, Thread.CurrentThread.ManagedThreadId);
        }

        /// <summary>
        /// Called after each handled item; counter failures are swallowed so they never interrupt
        /// draining.
        /// </summary>
        private void UpdateCount()
        {
            try
            {
                if (Enabled && countAppPerformanceCounter != null)
                {
                   using (Lck.Lock())
                    {
                        countAppPerformanceCounter.DataValue = m_InQueue.Count;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the counters but leaves Enabled false, so UpdateCount and SetNormalThreadID do
        /// nothing until Enabled is set.
        /// </summary>
        public AutoQueue(string name)
        {
            Name = name;
            InitPerformanceCounter();

            m_InQDrainer = new System.Threading.Thread(new ThreadStart(startInQDraining));
        }

        public AutoQueue(string name, bool disablePerfCounters)
        {
            Name = name;
            if (!disablePerfCounters)
            {
                InitPerformanceCounter();
                Enabled = true;
            }

            m_InQDrainer = new System.Threading.Thread(new ThreadStart(startInQDraining));
        }

        public AutoQueue(string name, bool disablePerfCounters  , bool doSpin)
        {
            Name = name;
            if (!disablePerfCounters)
            {
                InitPerformanceCounter();
                Enabled = true;
            }
     
            DoSpin = doSpin;

            m_InQDrainer = new System.Threading.Thread(new ThreadStart(startInQDraining));
        }
        
        public void Start()
        {
            m_InQDrainer.Name = Name + "(" + AppDomain.GetCurrentThreadId().ToString() + "->" + m_InQDrainer.ManagedThreadId + ")";
            
            // Thread.Start throws if it is called a second time, so Start may be called only once.
            // The drainer never ends, so it runs in the background and does not keep the process
            // alive (an AppTrace's queue stays after Dispose).
            m_InQDrainer.IsBackground = true;
            m_InQDrainer.Start();
        }

        public void Enqueue(object o)
        {
            // With no subscriber the object is dropped, not queued.
            if (m_Enqueued != null)
            {
                
                int currentCount = 0;

                using (Lck.Lock())
                {
                    // Count is read before the add, so with Threashold 100 the producer blocks
                    // only when the queue already held 101 or more items.
                    currentCount = Count;

                    m_InQueue.Enqueue(o);

                    // Cleared again each time the backlog is past the threshold, so producers wait
                    // for the drainer on every crossing, not only on the first.
                    if (m_Threashold > 0 && currentCount > m_Threashold)
                        m_ThreasholdCrossedEvent.Reset();
                }
                
                if (m_Threashold > 0 && currentCount > m_Threashold)
                {
                    // Waited on outside the lock so the drainer can keep taking items; it returns
                    // when the drainer sets the event below the lower mark.
                    m_ThreasholdCrossedEvent.Wait();
                }
                
                // Wakes the drainer if it is waiting for work.
                m_QueueEmpty.Set();
            }
        }
        
        /// <summary>
        /// Takes an item directly, bypassing the handler; returns null both for an empty queue and
        /// for a queued null.
        /// </summary>
        public object Dequeue()
        {
            object o = null;

            using (Lck.Lock())
            {
                if (m_InQueue.Count > 0)
                {
                   o = m_InQueue.Dequeue();
                }
            }

            return o;
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }
        
        public int Count
        {
            // Read without the lock, so the value can be stale while other threads add or remove.
            get { return m_InQueue.Count; }
        }

        /// <summary>
        /// Wakes the drainer without adding work; it finds nothing to drain, resets the signal and
        /// waits again.
        /// </summary>
        public void WakeUpthread()
        {
            if (!m_QueueEmpty.IsSet)
            {
                m_QueueEmpty.Set(); 
            }
           
        }

        public int SpinMultiplier = 1;
        private long spinTime = 0;

       

        /// <summary>
        /// Drainer thread body: wait for work, handle items one at a time until the queue is empty,
        /// then repeat.
        /// </summary>
        private void startInQDraining()
        {
            Notifier.NotifyLogOnly(Thread.CurrentThread.Name + " ThreadId : " + AppDomain.GetCurrentThreadId().ToString());

            SetNormalThreadID();
           
            try
            {
                int count = 0;
                
                while (true)
                {
                    using (Lck.Lock())
                       count = m_InQueue.Count;
               
                    if (count == 0)
                    {
                        // Spin mode polls the count for 50000 iterations before blocking, trading
                        // CPU for lower latency when items arrive soon after the queue empties.
                        if (DoSpin)
                        {
                            while (count == 0)
                            {
                                spinTime = 50000;

                                for (int j = 0; j < spinTime; j++)
                                {

                                    count = m_InQueue.Count;

                                    if (count > 0)
                                    {
                                        break;
                                    }

                                }

                                // Rechecked under the lock before blocking; the break after Wait
                                // leaves the spin loop whether or not an item arrived.
                                using (Lck.Lock())
                                    count = m_InQueue.Count;

                                if (count == 0)
                                {
                                    m_QueueEmpty.Wait();
                                    break;
                                } 
                            }
                        }
                        else
                        {
                            m_QueueEmpty.Wait();
                        }
                    }
                
                    using (Lck.Lock())
                        count = m_InQueue.Count;

                    while (count > 0)
                    {
                        object o = null;

                        // Dequeued under the lock but handled outside it, so Enqueue can proceed
                        // while a handler runs.
                        using(Lck.Lock())
                         o = m_InQueue.Dequeue();
                    
                        try
                        {
                            // A throwing handler is published and draining continues with the next
                            // item.
                            m_Enqueued(this, o);
                            UpdateCount();
                           
                        }
                        catch (Exception e)
                        {
                            ExceptionMgr.Publish(e);
                        }

                        using (Lck.Lock())
                            count = m_InQueue.Count;

                        // Releases blocked producers once the backlog is under the lower mark.
                        if (m_Threashold > 0 && count < m_LowerThreashold)
                        {
                              m_ThreasholdCrossedEvent.Set();
                        }
                   
                    }

                    // Cleared once the queue is seen empty, so the next pass blocks until Enqueue
                    // or WakeUpthread signals again.
                    m_QueueEmpty.Reset();
                }

            }
            catch (Exception ex)
            {
                // An exception escaping the loop itself is published and ends the drainer thread.
                ExceptionMgr.Publish(ex);
            }
        }
    }
}
