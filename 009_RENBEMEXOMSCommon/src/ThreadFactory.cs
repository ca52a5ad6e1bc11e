/*
 * Creates named background threads, keeps them in a dictionary store keyed by name, and aborts
 * them on request or on Dispose. GetNewThread registers each thread before returning it;
 * FreeThread removes it from the store and aborts it if alive; Dispose aborts every live thread
 * still registered. The static Instance gives callers one shared factory.
 */
using System;
using System.Threading;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for ThreadFactory.
	/// </summary>
	public class ThreadFactory : IDisposable
	{
		IStoreDict m_StoreThread;

		/// <summary>
		/// Constructor
		/// </summary>
		public ThreadFactory()
		{
			m_StoreThread = StoreFactory.CreateDictStore("ThreadFactory", true, typeof(System.Threading.Thread));			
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
			FreeAll();
		}
		private void FreeAll()
		{
			foreach(Thread thread in (Thread[])m_StoreThread.GetItemList())
			{
				if(thread.IsAlive)
				{
					thread.Abort();
				}
			}
		}

		public void FreeThread(Thread thread)
		{
			try
			{
				if(thread == null)
				{
					return;
				}
				lock(m_StoreThread)
				{
					if(thread.Name != null && m_StoreThread.Contains(thread.Name))
					{
						m_StoreThread.Remove(thread.Name);
					}
				}
				if(thread.IsAlive)
				{
					thread.Abort();
				}
			}
			catch(ThreadAbortException e)
			{
				// A ThreadAbortException caught here is written to the console and passed to
				// ExceptionMgr.Publish.
				System.Console.WriteLine(e.Message);
				ExceptionMgr.Publish(e);
			}
		}

		public Thread GetNewThread(ThreadStart threadstart, string threadname)
		{
			if(threadname ==  null || threadstart == null)
			{
				return null;
			}
			
			Thread thread = new Thread(threadstart);
			thread.IsBackground = true;
			// The name plus "_" and the thread's hash code, such as Feed_42, is both the thread's
			// Name and its store key, which FreeThread uses to find it again.
			string strthreadname = threadname + "_" + thread.GetHashCode().ToString();
			thread.Name = strthreadname;
			if(!m_StoreThread.Contains(strthreadname))
			{
				m_StoreThread.Add(strthreadname, thread);
			}
			// The thread is returned unstarted; the caller must call Start.
			return thread;
		}

		public string[] GetThreadDetails()
		{
			Thread[] threads = (Thread[])m_StoreThread.GetItemList();
			string[] tdetail = new string[threads.Length];
			for(int cnt =0; cnt < threads.Length; cnt++)
			{
				tdetail[cnt] = "Thread"+cnt.ToString()+": "+ threads[cnt].Name + "_" + System.Enum.GetName(typeof(System.Threading.ThreadState), threads[cnt].ThreadState);
			}
			return tdetail;
		}

		public static ThreadFactory Instance = new ThreadFactory();
	}
}
