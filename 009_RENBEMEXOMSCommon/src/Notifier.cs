/*
 * Notify writes a message to the console and, when anyone has subscribed, raises the static
 * Notification event with a null sender. The event text has a timestamp in front (year,
 * abbreviated month, day, 24-hour time with milliseconds) and a newline at the end.
 * Console.WriteLine goes through Console.Out, so once ConsoleDataReceiver has been created the
 * message also passes through its queue. NotificationEventArgs defaults to LOGINGLEVEL.ERROR when
 * no level is given.
 */
using System;

namespace RENBEMEX.OMS.Common
{
    public class NotificationEventArgs : EventArgs
    {
        private string m_Message;
        private LOGINGLEVEL m_LOGINGLEVEL;

        public string Message
        {
            get
            {
                return m_Message;
            }
        }

        public LOGINGLEVEL LOGINGLEVEL
        {
            get
            {
                return m_LOGINGLEVEL;
            }
        }

        public NotificationEventArgs(string message)
        {
            m_Message = message;
            m_LOGINGLEVEL = LOGINGLEVEL.ERROR;
        }

        public NotificationEventArgs(LOGINGLEVEL loginglevel, string message)
        {
            m_Message = message;
            m_LOGINGLEVEL = loginglevel;
        }

    }

    public class Notifier
    {
        public Notifier()
        {
        }

        public static event NotificationEventHandler Notification;

        public static void Starting(object o)
        {
            // Starting and ErrorOccured write only to the console and never raise Notification.
            Console.WriteLine("Initialising....." + o.GetType().Name);
        }

        public static void Started(object o)
        {
        }

        public static void ErrorOccured(object o)
        {
            Console.WriteLine("ErrorOccured Loading....." + o.GetType().Name);
        }

        public static void Notify(string _message)
        {
            Console.WriteLine(_message);
            if (Notification != null)
            {
                Notification(null, new NotificationEventArgs(DateTime.Now.ToString("yyyyMMMdd-HH:mm:ss.fff") + " " + _message + Environment.NewLine));
            }
        }

        public static void Notify(LOGINGLEVEL loginglevel, string _message)
        {
            Console.WriteLine(_message);
            if (Notification != null)
            {
                Notification(null, new NotificationEventArgs(loginglevel, DateTime.Now.ToString("yyyyMMMdd-HH:mm:ss.fff") + " " + _message + Environment.NewLine));
            }
        }

        public static void Notify_NoNewLine(string _message)
        {
            // Console only; no event is raised and no timestamp is added.
            Console.Write(_message);
        }

    } // End of Class
} // End of Namespace
