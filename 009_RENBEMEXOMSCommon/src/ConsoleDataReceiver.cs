/*
 * Captures text written through Console.Write(string) and Console.WriteLine(string) and
 * republishes each piece as a DataOut event carrying ConsoleDataArgs. The writes only enqueue. The
 * AutoQueue's Enqueued callback, QueueDequeued, casts each item back and raises the event, so
 * subscribers receive output through the queue and not on the writer's call.
 */
using System;
using System.IO;

namespace RENBEMEX.OMS.Common
{
    public class ConsoleDataReceiver : StringWriter
    {
        private ConsoleDataReceiver()
        {
            m_queue.Enqueued += new AutoQueue.AutoQueueEnqueued(QueueDequeued);
            m_queue.Start();
            Console.SetOut(this);
        }

        /// <summary>
        /// Building this instance hooks the queue, starts it and calls Console.SetOut, so
        /// redirection begins the first time the class is touched.
        /// </summary>
        public static readonly ConsoleDataReceiver Instance = new ConsoleDataReceiver();

        AutoQueue m_queue = new AutoQueue("ConsoleOutput");

        public override void WriteLine(string s)
        {
            OnDataOut(s, true);
        }
        public override void Write(string s)
        {
            OnDataOut(s, false);
        }
        public void OnDataOut(string s, bool newline)
        {
            m_queue.Enqueue(new ConsoleDataArgs(s, newline));
        }

        public event EventHandler DataOut;

        public void RaiseEvent(ConsoleDataArgs args)
        {
            if (DataOut != null)
                DataOut(this, args);
        }

    public void QueueDequeued(object autoqueue, object obj)
    {
        RaiseEvent((ConsoleDataArgs)obj);
    }
    }
}
