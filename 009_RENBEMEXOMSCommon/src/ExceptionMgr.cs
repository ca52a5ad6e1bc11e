/*
 * Reports exceptions centrally. Each Publish overload writes its own text layout through
 * Notifier.Notify and then invokes every handler added with RegisterErrorHandler.
 * UnHandledExceptionHandler has the signature of AppDomain.UnhandledException and follows the same
 * path. PublishAndDumpError also shows a modal frmDumpError dialog and, on OK, writes a process
 * dump through ProcessDumpGenerator on a thread-pool thread.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

namespace RENBEMEX.OMS.Common
{

    public class ExceptionMgr
    {
        public delegate void ErrorOccuredHandler(Exception error);

        /// <summary>
        /// A multicast delegate: handlers run in the order they were added, and an exception thrown
        /// by one stops the later ones and reaches the caller of Publish.
        /// </summary>
        private static ErrorOccuredHandler _registeredHandler;
        
        public static void Publish(string _message)
        {
            Notifier.Notify(_message);
            raiseDelegate(new Exception(_message));
        }
        public static void Publish(string source, Exception error)
        {
            Notifier.Notify(source + ":" + error.Message);
            Notifier.Notify("Stack Trace : " + error.StackTrace);
            raiseDelegate(error);
        }
        public static string GetExceptionMessage(Exception error)
        {
            // Frame 1 is the method that called GetExceptionMessage. When it is reached through
            // Publish(Exception), that frame is Publish itself, so Class and Method name
            // ExceptionMgr.Publish.
            StackFrame _stack = new StackFrame(1);

            string errormessage = "Error Occured : " + error.Message +
                Environment.NewLine + "-----------------------------------------" + Environment.NewLine +
                "Date/Time : " + DateTime.Now.ToString() + Environment.NewLine +
                "Class : " + _stack.GetMethod().DeclaringType.Name + Environment.NewLine +
                "Method : " + _stack.GetMethod().Name + Environment.NewLine +
                "Message : " + error.Message + Environment.NewLine +
                "Module : " + _stack.GetFileName() + Environment.NewLine +
                "Stack Trace : " + error.StackTrace + Environment.NewLine +
                "=========================================" + Environment.NewLine;
            // Walks the whole InnerException chain and appends each message directly followed by
            // its stack trace, with no separator between them.
            while (error.InnerException != null)
            {
                errormessage += "Inner Exception " + Environment.NewLine;
                errormessage += error.InnerException.Message;
                errormessage += error.InnerException.StackTrace;
                error = error.InnerException;
            }

            return errormessage;
        }

        public static void Publish(Exception error)
        {
            Notifier.Notify(GetExceptionMessage(error));

            raiseDelegate(error);
        }

        public static void Publish(Type source, Exception error)
        {
            Notifier.Notify(source.Name + ":" + error.Message);
            Notifier.Notify("Stack Trace : " + error.StackTrace);
            raiseDelegate(error);
        }

        public static void Publish(MemberInfo _memberinfo, Exception error)
        {
            // The parts are joined with no line breaks, so the whole report becomes one
            // notification line.
            Notifier.Notify("Error Occured : " +
                "=========================================" +
                "Class : " + _memberinfo.DeclaringType.Name +
                "Method : " + _memberinfo.Name +
                "Message : " + error.Message +
                "Stack Trace : " + error.StackTrace +
                "=========================================");

            Notifier.Notify("Stack Trace : " + error.StackTrace);
            raiseDelegate(error);
        }

        public static void UnHandledExceptionHandler(Object obj, UnhandledExceptionEventArgs error)
        {
            Notifier.Notify(((Exception)error.ExceptionObject).Message);
            Notifier.Notify(((Exception)error.ExceptionObject).StackTrace);
            raiseDelegate((Exception)error.ExceptionObject);
        }

        private static void raiseDelegate(Exception _error)
        {
            if (_registeredHandler != null)
            {
                _registeredHandler(_error);
            }
        }

        public static void RegisterErrorHandler(ErrorOccuredHandler _handler)
        {
            // Adding the same handler twice makes it run twice per error. UnRegisterErrorHandler
            // removes one occurrence at a time.
            _registeredHandler += _handler;
        }

        public static void UnRegisterErrorHandler(ErrorOccuredHandler _handler)
        {
            _registeredHandler -= _handler;
        }

        public static bool GenerateDumpFile(string fileName)
        {
            return ProcessDumpGenerator.GenerateDumpFile(fileName);
        }

        public static void PublishAndDumpError(string errormessage,Exception error)
        {
            Notifier.Notify("Error: " + errormessage);
            Notifier.Notify("Stack Trace : " + error.StackTrace);
            raiseDelegate(error);
            frmDumpError errdlg = new frmDumpError();
            var dialogText = "Error: " + errormessage + System.Environment.NewLine + "Stack Trace: " + error.StackTrace;
            if (error.InnerException != null)
                dialogText = dialogText + System.Environment.NewLine + error.InnerException;
            errdlg.SetErrorstring(dialogText);
            // ShowDialog blocks the publishing thread until the user closes the dialog. The dump
            // is written only on OK, and on a pool thread so this call returns without waiting for
            // it.
            if (errdlg.ShowDialog() == DialogResult.OK)
            {
                ThreadPool.QueueUserWorkItem(WriteDumpThreadProc);
            }
        }
        private static void WriteDumpThreadProc(Object state)
        {
            // The relative name places the file in the current directory. It is built from the
            // time of day on a 12-hour clock down to fractions of a second, with no date, and the
            // Boolean result is ignored.
            ProcessDumpGenerator.GenerateDumpFile("Dump" + DateTime.Now.ToString("hhmmsssfff") + ".dmp");
        }

    } //End of class
} //End of namespace
