/*
 * Sends log lines through an AutoQueue so callers only enqueue, while the queue's handler, Notify,
 * buffers each LogHolder's text into a TraceLog file. Notify flushes when the queue is empty or
 * after more than ten buffered lines. When the size check is on, it moves to a numbered file once
 * the running size reaches the limit. Dispose queues m_Closed behind the pending lines and blocks
 * until Notify meets it, flushes and disposes the logger.
 */
using System;
using System.IO;
using System.Threading;

namespace RENBEMEX.OMS.Common
{
    public class LogHolder
    {
        string m_Log = null;        
        public string Log
        {
            get { return m_Log; }
            set { m_Log = value; }
        }

        public LogHolder()
        { }
        
        public LogHolder(string log)
        {
            m_Log = log;
        }

        public override string ToString()
        {
            return m_Log;
        }
    }

    public class LazyWriter
    {
        AutoQueue LazyQueue = null;
        TraceLog TraceLogger = new TraceLog();
        /// <summary>
        /// The limit is 5 × 1024³. The running size counts each line as its character count plus 2,
        /// so it measures characters, not encoded bytes.
        /// </summary>
        long m_FileSizeLimit = 5368709120; // 5GB
        long m_FileSizeBufferCount = 0;
        int m_FileNameCounter = 0;
        String m_BaseFileName = String.Empty;
        String m_BaseFileExtension = String.Empty;
        bool m_CheckFileSizeLimit = false;
        // Queued by Dispose behind the pending lines; the queue's thread closes the log when it comes to it.
        ManualResetEvent m_Closed = new ManualResetEvent(false);
        public LazyWriter(String name, String ext,bool checkfilesizelimit)
        {
            string _fileName = name + "." + ext;
            m_BaseFileName = name;
            m_BaseFileExtension = ext;
            m_CheckFileSizeLimit = checkfilesizelimit;
            TraceLogger.LogFileName = _fileName;
            if (TraceLogger.LogFileName.Trim().Length == 0)
                throw new System.Exception("Could not open log file.");
            
            LazyQueue = AutoQueueFactory.GetNewAutoQueue("LazyQueue (" + Path.GetFileName( _fileName ) +")");
            // Called directly, before the handler is attached, so a separator line is buffered
            // first in every new log.
            Notify(this, new LogHolder("----------"));
            LazyQueue.Enqueued += new AutoQueue.AutoQueueEnqueued(Notify);            
            LazyQueue.Start();
        }
        
        int m_BufferCount = 0;

        public void Write(String log)
        {
            LogHolder lh = new LogHolder(log);
            LazyQueue.Enqueue(lh);
        }

        public void Write(LogHolder logHolder)
        {
            LazyQueue.Enqueue(logHolder);
        }

        private void Notify(Object sender, Object toWrite)
        {
            // A reference comparison with the marker event. Every other item must be a LogHolder
            // or the cast throws.
            if (toWrite == m_Closed)
            {
                TraceLogger.FlushLog();
                TraceLogger.Dispose();
                m_Closed.Set();
                return;
            }
            LogHolder log = (LogHolder)toWrite;
            if (m_CheckFileSizeLimit)
            {
                m_FileSizeBufferCount += log.Log.Length + 2;
                // Once the running size reaches the limit, output moves to name_1.ext, then
                // name_2.ext and so on. The count restarts at the size of the line that triggered
                // the switch, since that line goes to the new file.
                if (m_FileSizeBufferCount >= m_FileSizeLimit)
                {
                    TraceLogger.ReleaseTempResources();
                    m_FileNameCounter++;
                    TraceLogger.LogFileName = m_BaseFileName + "_" + m_FileNameCounter.ToString() + "." + m_BaseFileExtension;
                    m_FileSizeBufferCount = log.Log.Length + 2;
                }
            }
            TraceLogger.BufferLog(log.ToString());
            m_BufferCount++;
            if (LazyQueue.Count == 0)
            {
                TraceLogger.FlushLog();
                m_BufferCount = 0;
            }
            else
            {
                if (m_BufferCount > 10)
                {
                    TraceLogger.FlushLog();
                    m_BufferCount = 0;
                }
            }
        }
        /// <summary>
        /// Blocks the caller until every line queued before it is written. Calling it from the
        /// queue's own handler would wait on the thread that must set the event.
        /// </summary>
        public void Dispose()
        {
            LazyQueue.Enqueue(m_Closed);
            m_Closed.WaitOne();
        }
    }
}
