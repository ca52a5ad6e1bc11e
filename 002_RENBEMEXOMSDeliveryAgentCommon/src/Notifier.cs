/*
 * Routes log messages to files and listeners. A main log and a separate error log are opened once
 * under the logs folder of the current directory, and Register adds per-element logs keyed by
 * OMSElementID. Each notify call writes under one shared lock and then, after the lock is
 * released, raises the Notification event with a timestamped copy of the message. Register must
 * run for an element before Notify is called with that element's ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	#region Notification Event Args
	public class NotificationEventArgs : EventArgs
	{
		private string m_Message;

		public string Message
		{
			get{return m_Message;}
		}

		public NotificationEventArgs(string message)
		{
			m_Message = message;
		}
	}
	#endregion

	public class Notifier
	{
		#region Events
		public static event NotificationEventHandler Notification;
		#endregion

		#region Member Fields
		private static Logger Logger;
		private static Logger ErrorLogger;
		private static object logLock = new object();
		private static Dictionary<OMSElementID, NotifierContainer> m_ElementList = new Dictionary<OMSElementID, NotifierContainer>();
		#endregion

		#region Contructor
		/// <summary>
		/// Runs once, before first use; the error log name joins the start date (yyyyMMdd) with the
		/// hour and minute (HHmm), so a start at 15:30 gives a name ending in 1530.log.
		/// </summary>
		static Notifier()
		{
			if(!Directory.Exists(Environment.CurrentDirectory + "\\logs"))
			{
				Directory.CreateDirectory(Environment.CurrentDirectory + "\\logs");
			}
			Logger = new Logger(Environment.CurrentDirectory + "\\logs\\Logs.txt"); 
			ErrorLogger = new Logger(Environment.CurrentDirectory + "\\logs\\Error" + DateTime.Now.ToString("yyyyMMdd") + DateTime.Now.ToString("HHmm") + ".log"); 
		}
		#endregion

		#region Methods
		public static void Notify( string _message ) 
		{
			// Only the file write is locked; handlers run after the lock is released, so they do
			// not hold up other threads' writes.
			lock(logLock)
			{
				Logger.WriteLine(_message);
			}
			if (Notification != null)
			{
				Notification(null, new NotificationEventArgs(DateTime.Now.ToString(Methods.DateFormat) + " " + _message + Environment.NewLine));
			}
		}

		/// <summary>
		/// Opens a log named from appendString and today's date. Dictionary.Add throws
		/// ArgumentException if this same OMSElementID object is already registered. OMSElementID
		/// defines no equality of its own, so two IDs holding the same number count as different
		/// keys.
		/// </summary>
		public static void Register(string appendString, OMSElementID elementID)
		{
			NotifierContainer container = new NotifierContainer();
			container.Logger = new Logger(String.Format("{0}\\logs\\{1}_Logs_" + DateTime.Now.ToString("yyyyMMdd") + ".txt", Environment.CurrentDirectory, appendString));	
			container.AppendString = appendString;
			container.ElementID = elementID;
			m_ElementList.Add(elementID, container);
		}


		public static void NotifyLogOnly( string _message ) 
		{
			lock(logLock)
			{
				Logger.WriteLine(_message);
			}
		}

		public static void Notify( string _message, OMSElementID id ) 
		{
			lock(logLock)
			{
				// Throws KeyNotFoundException if Register was never called with this ID object.
				m_ElementList[id].Logger.WriteLine(_message);
			}

			if (Notification != null)
			{
				Notification(null, new NotificationEventArgs(DateTime.Now.ToString(Methods.DateFormat) + " " + _message + Environment.NewLine));
			}
		}

		/// <summary>
		/// Both writes happen inside one lock, so no other locked message can land between the
		/// main-log line and the error-log line.
		/// </summary>
		public static void NotifyError( string _message )
		{
			lock(logLock)
			{
				Logger.WriteLine(_message);
				ErrorLogger.WriteLine(_message);
			}
			if (Notification != null)
			{
				Notification(null, new NotificationEventArgs(DateTime.Now.ToString(Methods.DateFormat) + " " + _message + Environment.NewLine));
			}
		}

		/// <summary>
		/// ExceptionMgr turns the exception into text, which is then logged and broadcast like a
		/// string error.
		/// </summary>
		public static void NotifyError( Exception _message )
		{
			NotifyError(ExceptionMgr.GetPublishString(_message));
		}


		/// <summary>
		/// Skips the main log: only the error log and event subscribers receive the message.
		/// </summary>
		public static void NotifyExclusiveError( string _message )
		{
			lock(logLock)
			{
				ErrorLogger.WriteLine(_message);
			}
			if (Notification != null)
			{
				Notification(null, new NotificationEventArgs(DateTime.Now.ToString(Methods.DateFormat) + " " + _message + Environment.NewLine));
			}
		}

		/// <summary>
		/// Writes to the console and the main log without taking logLock and without raising the
		/// event.
		/// </summary>
		public static void Notify_NoNewLine( string _message ) 
		{
			Console.Write(_message);
			Logger.Write(_message);
		}

		public static void BroadcastEngineStarted()
		{
		}

		public static void BroadcastEngineStopped()
		{
		}
		#endregion
	}

	public class OMSElementID
	{
		/// <summary>
		/// Interlocked.Increment keeps IDs unique across threads; the counter starts at 0, so the
		/// first ID is 1.
		/// </summary>
		public static OMSElementID GetID()
		{
			return new OMSElementID(Interlocked.Increment(ref ElementCounter));
		}

		#region Members
		private int m_ElementID = 0;
		#endregion

		#region Properties
		public int ElementID
		{
			get
			{
				return m_ElementID;
			}
			set
			{
				m_ElementID = value;
			}
		}
		#endregion

		#region Constructor
		public OMSElementID(int elementID)
		{
			m_ElementID = elementID;
		}
		#endregion

		private static int ElementCounter = 0;
	}

	/// <summary>
	/// Holds one registered element's logger, name and ID, as stored by Register.
	/// </summary>
	public class NotifierContainer
	{
		#region Members
		private Logger m_Logger = null;
		private string m_AppendString = string.Empty;
		private OMSElementID m_ElementID;
		#endregion

		#region Properties
		public Logger Logger
		{
			get
			{
				return m_Logger;
			}
			set
			{
				m_Logger = value;
			}
		}

		public string AppendString
		{
			get
			{
				return m_AppendString;
			}
			set
			{
				m_AppendString = value;
			}
		}

		public OMSElementID ElementID
		{
			get
			{
				return m_ElementID;
			}
			set
			{
				m_ElementID = value;
			}
		}

		#endregion
	}
}
