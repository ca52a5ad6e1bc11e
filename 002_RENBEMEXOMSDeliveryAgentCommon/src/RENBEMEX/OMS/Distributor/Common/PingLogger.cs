/*
 * Pings a changing set of hosts in a loop on a background thread and appends each result to a log
 * file. Start opens the file in append mode, writes a header and launches StartPing; Add needs
 * Start to have run first, since the signal it sets is created there. Each round copies the shared
 * host list under its lock, pings every host with a timestamped payload, logs the reply and
 * sleeps. An empty list parks the thread on the event until Add supplies a first host. Stop aborts
 * the thread, and its finally block closes the writer.
 */
using System;
using System.Collections;
using RENBEMEX.OMS.DeliveryAgent.Common;
using System.IO;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net;
using System.Text;
namespace RENBEMEX.OMS.Distributor.Common
{
	/// <summary>
	/// Summary description for PingLogger.
	/// </summary>
	public class PingLogger
	{
		#region Private Variables

		private string logFileName = string.Empty;
		private AutoResetEvent PingThreadSignal;
		private ArrayList hostList = null;
		private StreamWriter sw = null;
		private Thread PingThread = null;
		/// <summary>
		/// Milliseconds each ping waits for a reply.
		/// </summary>
		private int TimeOut = 2000;
		/// <summary>
		/// Milliseconds slept after each full round of pings.
		/// </summary>
		private int Ping_Interval = 1000;
		#endregion Private Variables

		#region Constructor

		public PingLogger(string filename, int timeOut, int PingInterval) 
		{
			logFileName = filename;
			TimeOut = timeOut;
			Ping_Interval = PingInterval;
			hostList = ArrayList.Synchronized(new ArrayList());
		}
		#endregion Constructor

		#region Public Methods

		public void Start()
		{
            try
            {
                PingThreadSignal = new AutoResetEvent(false);
                PingThread = new Thread(new ThreadStart(StartPing));
                FileStream fs = new FileStream(logFileName, FileMode.Append, FileAccess.Write);
                sw = new StreamWriter(fs);
                // Flushes every write so log lines reach the file immediately.
                sw.AutoFlush = true;
                sw.WriteLine(new string('-', 50) + Environment.NewLine);
                sw.WriteLine("Date : " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff:") + " Ping Log " + Environment.NewLine);
                sw.WriteLine(new string('-', 50) + Environment.NewLine);
                PingThread.Start();
            }
            catch (Exception ex)
            {
                 ExceptionMgr.Publish(ex);
            }
		}

		public void Stop()
		{
			// Abort raises ThreadAbortException inside StartPing; its general catch publishes it
			// and the finally block closes the log.
			if(	PingThread != null && PingThread.IsAlive)
			{
				PingThread.Abort();
			}
			
		}

		#endregion Public Methods

		#region Private Methods
		
		private void StartPing()
		{
			Ping ping = new Ping();
			PingReply replyData = null;
			byte[] data;
			string writeData;
			try
			{
				Notifier.Notify("Thread Ping Started ThreadId : " + AppDomain.GetCurrentThreadId());
				
				while(true)
				{
					if(hostList.Count == 0)
					{
						PingThreadSignal.WaitOne();
					}
					HostInfo[] hostArr = null;
					lock(hostList)
					{
						// The snapshot lets Add and Remove run during a round without disturbing
						// this iteration.
						hostArr = (HostInfo[])hostList.ToArray(typeof(HostInfo));
					}
					
					foreach(HostInfo hostInfo in hostArr)
					{
						writeData = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff:") + hostInfo.ToString();
						data = Encoding.ASCII.GetBytes(writeData);
						// A host whose ping fails is reported and the other hosts are still pinged.
						try
						{
							replyData = ping.Send(hostInfo.IPAddress, this.TimeOut , data);
							writeLog(hostInfo, writeData, replyData);
						}
						catch(PingException exp)
						{
							ExceptionMgr.Publish(exp);
						}
						catch(System.Net.Sockets.SocketException exp)
						{
							ExceptionMgr.Publish(exp);
						}
					}
					Thread.Sleep(Ping_Interval);
				}
			}
			catch(Exception exp)
			{
                ExceptionMgr.Publish(exp);
			}
			finally
			{
				sw.Close();
			}

		}

		public void Add(int id, string ip)
		{
			lock(hostList)
			{
				for(int count=0; count < hostList.Count; count ++)
				{
					if(((HostInfo)hostList[count]).Id == id)
					{
						((HostInfo)hostList[count]).IPAddress = IPAddress.Parse(ip);
						// An existing id gets its address replaced instead of a second entry, so
						// ids stay unique.
						return ;
					}
				}
				hostList.Add(new HostInfo(id, ip));
				
			}
			// Signals only when the list goes from empty to one host, the only state in which the
			// thread waits; adding a second host gives count 2 and sends no signal.
			if(hostList.Count == 1)
			{
				PingThreadSignal.Set();
			}	
		}

		public void Remove(int id)
		{
			lock(hostList)
			{
				for(int count=0; count < hostList.Count; count ++)
				{
					if(((HostInfo)hostList[count]).Id == id)
					{
						hostList.RemoveAt(count);
						return;
					}
				}				
			}
		}

		private void writeLog(HostInfo hostInfo, string  sData, PingReply reply)
		{
			// The payload was encoded as ASCII, so its character count equals the bytes sent.
			string writeData = Environment.NewLine + sData  + " Pinging with " + sData.Length  + " bytes of data:" + " ---> " ;
			// Statuses other than Success and TimedOut log only the request line.
			if(reply.Status == IPStatus.Success)
			{
                writeData += ("Reply From " + hostInfo.ToString() + ", bytes=" + reply.Buffer.Length + " TTL=" + reply.Options.Ttl.ToString() + Environment.NewLine);
			}
			else if(reply.Status == IPStatus.TimedOut)	
			{
				writeData  += "Request timed out." + Environment.NewLine;
			}
			sw.Write(writeData);
		}

		
		#endregion Private Methods
	}
}
