/*
 * Logs text to a file through a background queue: each write call formats its message and enqueues
 * it under syncWrite, and the queue's Enqueued handler writes each item to a text listener over
 * the file and flushes it. Whether the queue exists is decided once in the constructor. Changing
 * the public TraceLevel field later only changes the WriteLine filter and never starts or stops
 * the queue.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;


namespace RENBEMEX.OMS.DeliveryAgent.Common
{
    /// <summary>
    /// With TraceLevel.NONE no file or queue is created and every write is dropped. WriteLine
    /// filters by level; Write and WriteOMSBcastLine write at any other level.
    /// </summary>
    public class AppTrace : IDisposable
    {
        public TraceLevel TraceLevel;
        private object syncWrite = new object();
        private TraceListener traceListener;
        private AutoQueue LogQueue;
        public AppTrace(string FileName, TraceLevel traceLevel)
        {
            this.TraceLevel = traceLevel;
            if (traceLevel == Common.TraceLevel.NONE)
            {
                return;
            }
            else
            {
                if (!Directory.Exists(Path.GetDirectoryName(FileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                }

                // Append mode keeps earlier log lines, and FileShare.ReadWrite lets other
                // processes open the file for reading or writing while it is held here.
                FileStream fs = new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                traceListener = new TextWriterTraceListener(fs);
                LogQueue = new AutoQueue("Log-" + FileName, true);
                LogQueue.Enqueued += LogQueue_Enqueued;
                LogQueue.Start();
            }
        }
        public void Write(string message)
        {
            if (LogQueue == null) return;
           lock (syncWrite)
            {
                LogQueue.Enqueue(Methods.GetFormattedStringForLogging(message));
            }
        }


        public void WriteLine(Common.TraceLevel traceLevel, string message)
        {
            // A message passes only when its level is not greater than the configured TraceLevel.
            if (traceLevel > this.TraceLevel || LogQueue == null) return;
            lock (syncWrite)
            {
                LogQueue.Enqueue(Methods.GetFormattedStringForLogging(message));
            }
        }
        public void WriteLine(Common.TraceLevel traceLevel, string message,DateTime dt)
        {
            if (traceLevel > this.TraceLevel || LogQueue == null) return;
            lock (syncWrite)
            {
                LogQueue.Enqueue(Methods.GetFormattedStringForLogging(message,dt));
            }
        }

        public void WriteOMSBcastLine(string message)
        {
            if (LogQueue == null) return;
            lock (syncWrite)
            {
                // Builds its own 12-hour timestamp with month first, fractional seconds and AM/PM,
                // followed by " : ," and a trailing newline, instead of going through the shared
                // formatter.
                LogQueue.Enqueue(DateTime.Now.ToString("MM:dd:yyyy hh:mm:ss:ffff tt") + " : ," + message + "\n");
            }
        }



        private void LogQueue_Enqueued(object sender, object data)
        {
            // Flushing after every item means each message reaches the file as soon as the queue
            // delivers it.
            traceListener.Write(data);
            traceListener.Flush();
        }

        public void Dispose()
        {
            // A second call returns here, because the first call sets the listener to null.
            if (traceListener == null) return;
            traceListener.Flush();
            traceListener.Dispose();
            traceListener = null;
        }
    }
}
