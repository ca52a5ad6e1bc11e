/*
 * Writes a memory dump of the running process to a file by calling the native MiniDumpWriteDump
 * function from dbghelp.dll, and reports the outcome through Notifier and ExceptionMgr.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
    //Read the following link before going through the code -- http://msdn.microsoft.com/en-us/magazine/cc301808.aspx
    public class ProcessDumpGenerator
    {
        /// <summary>
        /// Each member is a separate bit, so members combine with | into one dump-type mask for the
        /// native call. MiniDumpNormal is zero, the empty mask.
        /// </summary>
        [Flags]
        public enum MINIDUMP_TYPE
        {
            MiniDumpNormal = 0x00000000,
            MiniDumpWithDataSegs = 0x00000001,
            MiniDumpWithFullMemory = 0x00000002,
            MiniDumpWithHandle = 0x00000004,
            MiniDumpFilterMemory = 0x00000008,
            MiniDumpScanMemory = 0x00000010,
            MiniDumpWithUnloadedModules = 0x00000020,
            MiniDumpWithIndirectlyReferenced = 0x00000040,
            MiniDumpFilterModulePaths = 0x00000080,
            MiniDumpWithProcessThreadData = 0x00000100,
            MiniDumpWithPrivateReadWriteMemory = 0x00000200,
            MiniDumpWithoutOptionalData = 0x00000400,
            MiniDumpWithFullMemoryInfo = 0x00000800,
            MiniDumpWithThreadInfo = 0x00001000,
            MiniDumpWithCodeSegs = 0x00002000
        }

        /// <summary>
        /// Native signature: process handle, process id and file handle, then the mask, then three
        /// optional pointers that this code always passes as zero.
        /// </summary>
        [DllImport("dbghelp.dll")]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess,
            Int32 ProcessId,
            IntPtr hFile,
            MINIDUMP_TYPE DumpType,
            IntPtr ExceptionParam,
            IntPtr UserStreamParam,
            IntPtr CallbackParam);

        public static unsafe void GenerateDumpFile(string fileName)
        {

            FileStream fs = null;
            try
            {
                // OpenOrCreate does not truncate a file that already exists.
                fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                // The mask asks for full memory plus handle, thread and memory-region information,
                // so the dump can be as large as the process's memory.
                MiniDumpWriteDump(Process.GetCurrentProcess().Handle, Process.GetCurrentProcess().Id,
                    fs.Handle, MINIDUMP_TYPE.MiniDumpWithDataSegs |
                                MINIDUMP_TYPE.MiniDumpWithFullMemory |
                                MINIDUMP_TYPE.MiniDumpWithHandle |
                                MINIDUMP_TYPE.MiniDumpWithIndirectlyReferenced |
                                MINIDUMP_TYPE.MiniDumpWithProcessThreadData |
                                MINIDUMP_TYPE.MiniDumpWithPrivateReadWriteMemory |
                                MINIDUMP_TYPE.MiniDumpWithFullMemoryInfo |
                                MINIDUMP_TYPE.MiniDumpWithThreadInfo, (IntPtr)0, (IntPtr)0, (IntPtr)0);
                Notifier.NotifyError("Dump File Created successfully with the filename : " + fileName);
            }
            catch (System.Exception e)
            {
                // Failures to open the file or to call into dbghelp.dll end up here, and the
                // stream is still closed in the finally block.
                Notifier.NotifyError("Error in creating the Dump file");
                ExceptionMgr.Publish(e);

            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }
    }
}
