// Stand-in for SynchronizedFTIMQueue<T> of the outside in-memory queue assembly
// (RENBEMEX.ODINLite.MobileGateway.IMQueue), which can't be had: a typed FTIMQueue.
namespace RENBEMEX.ODINLite.MobileGateway.IMQueue
{
    public class SynchronizedFTIMQueue<T>
    {
        private readonly FTIMQueue m_items = new FTIMQueue();

        /// <summary>
        /// Raised on the enqueuing thread after an item is in the queue.
        /// </summary>
        public event EnqueueEvent enqueueEvent
        {
            add { m_items.enqueueEvent += value; }
            remove { m_items.enqueueEvent -= value; }
        }

        public void Enqueue(T item)
        {
            m_items.Enqueue(item);
        }

        /// <summary>
        /// The oldest item, or default(T) when the queue is empty.
        /// </summary>
        public T Dequeue()
        {
            object item = m_items.Dequeue();
            return item == null ? default(T) : (T)item;
        }
    }
}
