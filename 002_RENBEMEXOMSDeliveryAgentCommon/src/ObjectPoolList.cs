/*
 * Pools reusable objects of one type. Resurrect hands out a queued object, first building a batch
 * of maxCount new objects whenever the queue is empty. Destroy cleans an object and queues it
 * again. Both run under the list's CustomLock. InUseObjects keeps every object ever created, so
 * its count is the total made, not the number currently on loan.
 */
using System;
using System.Collections.Generic;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
    public abstract class ObjectPoolList
    {
        public abstract object Resurrect();
        public abstract void Destroy(IPoolee poolee);

        public static ObjectPoolList GetPoolList<T>(int maxCount)
        {
            return new ObjectPoolList<T>(maxCount);
        }
    }

    public class ObjectPoolList<T> : ObjectPoolList
    {
        private CustomLock m_SyncRoot;
        public CustomLock SyncRoot
        {
            get { return m_SyncRoot; }
            set { m_SyncRoot = value; }
        }
        List<T> InUseObjects = new List<T>();
        Queue<T> ReadyObjects = new Queue<T>();

        int m_MaxCount = 100;
        long m_Counter = 0;
        long m_DestructionCounter = 0;
        int m_SizeOfObject = 0;
 
        public ObjectPoolList(int maxcount)
		{
            m_SyncRoot = new CustomLock();
            m_MaxCount = maxcount;
            // Marshal.SizeOf needs T to have a marshalable layout; otherwise the constructor
            // throws.
            m_SizeOfObject = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
        }

        public override object Resurrect()
        {
            using (this.SyncRoot.Lock())
            {
                m_Counter++;
                if (!(ReadyObjects.Count > 0))
                {
                    Create();
                }

                // Logs every 1000th request, for example at counters 1000 and 2000; the count it
                // prints is InUseObjects, the number of objects created.
                if (m_Counter % 1000 == 0)
                    Notifier.NotifyLogOnly(String.Format("Type {0}, Counter - {1}, QueueCount {2}", typeof(T), m_Counter, InUseObjects.Count));

                return ReadyObjects.Dequeue();
            }
	    }

        public override void Destroy(IPoolee poolee)
        {
            using (this.SyncRoot.Lock())
            {
                m_DestructionCounter++;
                poolee.Clean();
                // The cast throws InvalidCastException if poolee is not a T.
                ReadyObjects.Enqueue((T)poolee);
            }
        }
        
        public virtual T New()
        {
            return (T)System.Activator.CreateInstance(typeof(T));
        }

        /// <summary>
        /// With maxCount 100, once all 100 objects are out, the next Resurrect grows the pool by
        /// another 100.
        /// </summary>
        private void Create()
        {
            for (int i = 0; i < m_MaxCount; i++)
            {
                T tmp = New();
                ReadyObjects.Enqueue(tmp);
                InUseObjects.Add(tmp);
            }
        }
        
        public override string ToString()
        {
            using (this.SyncRoot.Lock())
            {
                // P size multiplies the created count by the marshaled size; for example, 200
                // objects of 40 bytes gives 8000.
                return string.Format("Type- {0}| C count- {1} | D count- {2} |Q Count- {3} |L count- {4}| O size- {5}| P size- {6} ", typeof(T), m_Counter, m_DestructionCounter, ReadyObjects.Count, InUseObjects.Count, m_SizeOfObject, InUseObjects.Count * m_SizeOfObject);
            }
        }
    }
}
