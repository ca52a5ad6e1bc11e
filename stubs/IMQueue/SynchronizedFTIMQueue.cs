// Stand-in for SynchronizedFTIMQueue<T> of the outside in-memory queue assembly
// (RENBEMEX.ODINLite.MobileGateway.IMQueue), which can't be had: a typed, thread-safe queue.
using System.Collections.Generic;

namespace RENBEMEX.ODINLite.MobileGateway.IMQueue
{
    public class SynchronizedFTIMQueue<T>
    {
        private readonly Queue<T> m_items = new Queue<T>();

        /// <summary>
        /// Raised on the enqueuing thread after an item is in the queue.
        /// </summary>
        public event EnqueueEvent enqueueEvent;

        public int Count
        {
            get { lock (m_items) return m_items.Count; }
        }

        public void Enqueue(T item)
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
        /// The oldest item, or default(T) when the queue is empty.
        /// </summary>
        public T Dequeue()
        {
            lock (m_items)
            {
                return m_items.Count == 0 ? default(T) : m_items.Dequeue();
            }
        }
    }
}
