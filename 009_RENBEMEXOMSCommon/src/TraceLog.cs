/*
 * Appends text lines to a log file through a TextWriterTraceListener. Setting LogFileName opens
 * the file for append, creating its directory first; until that succeeds, or after
 * ReleaseTempResources, every write method returns without writing. WriteLog and WriteTimeLog
 * flush after each line, while BufferLog leaves lines in the listener until FlushLog.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace RENBEMEX.OMS.Common
{
	public class TraceLog : IDisposable
	{
		private string m_FileName="";

		TraceListener m_TraceListener;
		/// <summary>
		/// Constructor
		/// </summary>
		public TraceLog()
		{
		}

		bool m_IsDisposed;

		public bool IsDisposed
		{
			get { return m_IsDisposed; }
			set { m_IsDisposed = value; }
		}
		
		public void Dispose()
		{
			IsDisposed = true;
			if(this.m_TraceListener != null)
			{
				this.m_TraceListener.Dispose();
			}
		}
	
		public void ReleaseTempResources()
		{
			FlushLog();
			if(m_TraceListener != null)
			{
				m_TraceListener.Dispose();
			}
			// Nulling the listener makes later writes silent until LogFileName is set again.
			m_TraceListener = null;
		}
		
		public string LogFileName
		{
			get
			{
				return m_FileName;
			}
			set
			{
				if(value != null && value.Trim().Length != 0)
				{
					m_FileName = value;
					// If the directory or file cannot be opened the name goes back to empty; a
					// null or blank value is ignored and the old name is kept.
					if(!InitializeComponent())
					{
						m_FileName = "";
					}
				}
			}
		}

		private bool InitializeComponent()
		{
			try
			{
				if(!(Directory.Exists(Path.GetDirectoryName(LogFileName))))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(LogFileName));
				}
				FileStream fsOut = new FileStream(LogFileName, FileMode.Append, System.IO.FileAccess.Write, FileShare.Read);
				this.m_TraceListener = new TextWriterTraceListener(fsOut);
				
				return true;
			}
			catch
			{
				return false;
			}
		}

		public void WriteLog(string stringlog)
		{
			if(this.m_TraceListener == null)
			{
				return;
			}

			if (this.IsDisposed)
			{
				return;
			}
			
				this.m_TraceListener.WriteLine(stringlog);
				this.m_TraceListener.Flush();
		}

		public void BufferLog(string stringlog)
		{
			if(this.m_TraceListener == null)
			{
				return;
			}
			
				this.m_TraceListener.WriteLine(stringlog);
		}

		public void FlushLog()
		{
			if(m_TraceListener !=  null)
			{
				m_TraceListener.Flush();
			}
		}
		
		public void WriteLog(DateTime datetime, string stringlog)
		{
			try
			{
				if(this.m_TraceListener == null)
				{
					return;
				}

				if(LogFileName.Length == 0)  
				{
					return;
				}

				if (this.IsDisposed)
				{
					return;
				}
			
					// The stamp uses the 12-hour hh format and an unpadded millisecond count, so
					// 14:05:09 with 7 ms gives "02:05:09.7 : text".
					this.m_TraceListener.WriteLine(datetime.ToString("hh:mm:ss.") + datetime.Millisecond.ToString() + " : " + stringlog);
					this.m_TraceListener.Flush();
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				ExceptionMgr.Publish(e);
			}
		}

		public void WriteTimeLog(string stringlog)
		{
			try
			{
				if(this.m_TraceListener == null)
				{
					return;
				}

				if (this.IsDisposed)
				{
					return;
				}

				DateTime datetime = DateTime.Now;
					this.m_TraceListener.WriteLine(datetime.ToString("hh:mm:ss.") + datetime.Millisecond.ToString() + " : " + stringlog);
					this.m_TraceListener.Flush();
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
               ExceptionMgr.Publish(e);
			}
		}
	}
}
