/*
 * Writes a minidump of the current process to a file through dbghelp's MiniDumpWriteDump.
 * GenerateDumpFile opens the file, asks for a dump with full memory, handles, thread and
 * memory-region information, and returns the API's Boolean result. Failures to open the file
 * propagate to the caller as exceptions. The MINIDUMP_TYPE values follow dbghelp.h so they can be
 * combined as flags.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;

namespace RENBEMEX.OMS.Common
{
    public class ProcessDumpGenerator
    {
        /// <summary>
        /// The type of Minidump to make (#include &lt;dbghelp.h&gt;)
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
            MiniDumpWithCodeSegs = 0x00002000,
        }


        /// <summary>
        /// Bound by P/Invoke. If dbghelp.dll cannot be loaded, the first call throws
        /// DllNotFoundException.
        /// </summary>
        [DllImport("dbghelp.dll")]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess,
                                                    Int32 ProcessId,
                                                    IntPtr hFile,
                                                    MINIDUMP_TYPE DumpType,
                                                    IntPtr ExceptionParam,
                                                    IntPtr UserStreamParam,
                                                    IntPtr CallbackParam);

        public unsafe static bool GenerateDumpFile(string fileName)
        {
            bool bRetValue;
            FileStream dumpFile;
            try
            {
                // OpenOrCreate reuses an existing file of that name instead of failing.
                dumpFile = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                // The three trailing zero pointers pass no exception details, no user streams and
                // no callback. Because of full memory, the file can grow to about the size of the
                // process's memory. The using block closes the file after the call returns.
                using (dumpFile)
                    bRetValue = MiniDumpWriteDump(Process.GetCurrentProcess().Handle,
                Process.GetCurrentProcess().Id,
                dumpFile.Handle,
                ProcessDumpGenerator.MINIDUMP_TYPE.MiniDumpWithDataSegs |
                ProcessDumpGenerator.MINIDUMP_TYPE.MiniDumpWithFullMemory |
                ProcessDumpGenerator.MINIDUMP_TYPE.MiniDumpWithHandle |
                ProcessDumpGenerator.MINIDUMP_TYPE.MiniDumpWithIndirectlyReferenced |
                ProcessDumpGenerator.MINIDUMP_TYPE.MiniDumpWithProcessThreadData |
                ProcessDumpGenerator.MINIDUMP_TYPE.MiniDumpWithPrivateReadWriteMemory|
                ProcessDumpGenerator.MINIDUMP_TYPE.MiniDumpWithFullMemoryInfo |
                ProcessDumpGenerator.MINIDUMP_TYPE.MiniDumpWithThreadInfo,
                 IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception e)
            {
                throw e;
            }
            return bRetValue;
        }

    } // End-Class
}// End-Namespace
