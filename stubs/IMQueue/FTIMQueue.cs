// Stand-in for FTIMQueue and EnqueueEvent of the outside in-memory queue assembly
// (RENBEMEX.ODINLite.MobileGateway.IMQueue), which can't be had: a registry of named, thread-safe queues.
using System.Collections.Generic;

namespace RENBEMEX.ODINLite.MobileGateway.IMQueue
{
    /// <summary>
    /// Raised on the enqueuing thread after an item is in the queue.
    /// </summary>
    public delegate void EnqueueEvent();

    public class FTIMQueue
    {
        private static readonly Dictionary<string, FTIMQueue> s_queues = new Dictionary<string, FTIMQueue>();
        private readonly Queue<object> m_items = new Queue<object>();

        public event EnqueueEvent enqueueEvent;

        /// <summary>
        /// Returns the queue registered under name, creating it first if there is none.
        /// Every queue here is synchronized, whatever isSynchronized says.
        /// </summary>
        public static FTIMQueue CreateQueue(string name, bool isSynchronized)
        {
            lock (s_queues)
            {
                FTIMQueue queue;
                if (!s_queues.TryGetValue(name, out queue))
                {
                    queue = new FTIMQueue();
                    s_queues.Add(name, queue);
                }
                return queue;
            }
        }

        /// <summary>
        /// Drops the name from the registry; a name already removed is ignored.
        /// </summary>
        public static void RemoveQueue(string name)
        {
            lock (s_queues)
            {
                s_queues.Remove(name);
            }
        }

        public int Count
        {
            get { lock (m_items) return m_items.Count; }
        }

        public void Enqueue(object item)
        {
            lock (m_items)
            {
                m_items.Enqueue(item);
            }
            EnqueueEvent handler = enqueueEvent;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// The oldest item, or null when the queue is empty.
        /// </summary>
        public object Dequeue()
        {
            lock (m_items)
            {
                return m_items.Count == 0 ? null : m_items.Dequeue();
            }
        }

        /// <summary>
        /// The oldest item without taking it, or null when the queue is empty.
        /// </summary>
        public object Peek()
        {
            lock (m_items)
            {
                return m_items.Count == 0 ? null : m_items.Peek();
            }
        }

        public void Clear()
        {
            lock (m_items)
            {
                m_items.Clear();
            }
        }
    }
}
