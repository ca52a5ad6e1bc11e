/*
 * Compresses and uncompresses byte ranges by passing them through the native XceedZip library. The
 * constructor creates one native compression handle and two fixed unmanaged input buffers, one per
 * direction, sized by its arguments. Each call checks its ranges, copies the source into the
 * matching buffer under that direction's lock, and runs the native call. It then copies the
 * library-allocated output into the caller's array and frees it. Dispose releases both buffers,
 * destroys the handle and shuts the library down, and the finalizer routes to Dispose.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System;

namespace RENBEMEX.OMS.DeliveryAgent.Formatter
{
    class XceedCompressor : AbstractCompressor
    {
        [DllImport("XceedZip.dll")]
        public static extern bool XceedZipInitDLL();

        [DllImport("XceedZip.dll")]
        public static extern bool XceedZipShutdownDLL();

        [DllImport("XceedZip.dll")]
        protected static extern IntPtr XcCreateXceedCompressionA(string key);

        [DllImport("XceedZip.dll")]
        public static extern void XcDestroyXceedCompression(IntPtr handle);

        [DllImport("XceedZip.dll")]
        public static extern IntPtr XzAlloc(int dataSize);

        [DllImport("XceedZip.dll")]
        public static extern void XzFree(IntPtr ptr);

        [DllImport("XceedZip.dll")]
        public static extern int XcCompress(IntPtr handle, IntPtr bytesTocompress, int bytesToCompressLength, ref IntPtr bytesCompressed, out int bytesCompressedLength, bool isEndOfData);

        [DllImport("XceedZip.dll")]
        public static extern int XcUncompress(IntPtr handle, IntPtr bytesCompress, int bytesCompressLength, out IntPtr bytesUnCompress, out int bytesUnCompressLength, bool isEndOfData);

        /// <summary>
        /// Key string handed to XcCreateXceedCompressionA when the handle is created in the
        /// constructor.
        /// </summary>
        private readonly String XCEEDZIP_Compress = "XCEED_LICENSE_KEY_PLACEHOLDER";

        /// <summary>
        /// Each lock guards its own fixed input buffer, so two calls in the same direction never
        /// copy into that buffer at the same time.
        /// </summary>
        private Object Comp_Lock = new Object();
        private Object Decomp_Lock = new Object();
      

        /// <summary>
        /// cmpSrcLen and dcmpSrcLen are the largest source lengths Compress and Uncompress accept;
        /// for example with cmpSrcLen 4096, a Compress call with srcLen 5000 throws before anything
        /// is copied.
        /// </summary>
        public XceedCompressor(int cmpSrcLen, int dcmpSrcLen)
        {
            handle = XcCreateXceedCompressionA(XCEEDZIP_Compress);
            ptrcmpSrcFixedBufferLen = cmpSrcLen;
            ptrDCmpSrcFixedBufferLen = dcmpSrcLen;
            ptrcmpSrcFixedBuffer = XzAlloc(ptrcmpSrcFixedBufferLen);
            ptrDCmpSrcFixedBuffer = XzAlloc(ptrDCmpSrcFixedBufferLen);
        }

        /// <summary>
        /// Allocated once and reused by every call; freed only in Dispose.
        /// </summary>
        readonly IntPtr ptrcmpSrcFixedBuffer;
        readonly int ptrcmpSrcFixedBufferLen;

        readonly IntPtr ptrDCmpSrcFixedBuffer;
        readonly int ptrDCmpSrcFixedBufferLen;

        private IntPtr handle;
        private bool disposed;

        /// <summary>
        /// Writes the compressed form of srcLen bytes of src, starting at srcOffset, into dest at
        /// destOffset, and reports the written length in destLen, which stays 0 if a check fails
        /// before compression.
        /// </summary>
        public override void Compress(byte[] src, int srcOffset, int srcLen, byte[] dest, int destOffset, out int destLen)
        {
            destLen = 0;
            try
            {
                // Rejects a null or empty source, a srcLen larger than the fixed buffer, or a
                // destOffset past the end of dest; the offending arguments travel in the
                // exception's Data.
                if (src == null || src.Length == 0 || src.Length < srcLen-srcOffset || 
                    srcLen > ptrcmpSrcFixedBufferLen || destOffset > dest.Length)
                {
                    IndexOutOfRangeException ex = new IndexOutOfRangeException("Invalid Source/Dest on compress.");
                    ex.Data["src"] = src;
                    ex.Data["srcOffset"] = srcOffset;
                    ex.Data["srcLen"] = srcLen;
                    ex.Data["dest"] = dest;
                    ex.Data["destOffset"] = destOffset;

                    throw ex;
                }


                int ret = 0;
                IntPtr compressed = IntPtr.Zero;
                bool lockTaken = false;
                try
                {
                    // Taking the lock through the ref flag lets the finally release it only if it
                    // was actually acquired.
                    Monitor.Enter(Comp_Lock, ref lockTaken);
                    Marshal.Copy(src, srcOffset, ptrcmpSrcFixedBuffer, srcLen);
                    // The final true marks end of data, so each call is compressed as one complete
                    // unit; the library allocates the output and returns its pointer and length.
                    ret = XcCompress(handle, ptrcmpSrcFixedBuffer, srcLen,
                        ref compressed, out destLen, true);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(Comp_Lock);
                }
                // A non-zero native status is raised as a general exception that carries the code.
                if (ret != 0)
                {
                    throw new Exception("Error While Performing Compression with Statuscode(" + ret + ")");
                }
                // The output length is only known after the native call, so dest capacity is
                // checked here; e.g. destOffset 100 with destLen 60 needs dest.Length of at least
                // 160. The native output is freed before throwing.
                if (dest.Length < destOffset + destLen)
                {
                    IndexOutOfRangeException ex = new IndexOutOfRangeException("Insufficient destination length");
                    ex.Data["dest"] = dest;
                    ex.Data["destOffset"] = destOffset;
                    ex.Data["destLen"] = destLen;
                    XzFree(compressed);
                    throw ex;
                }
                Marshal.Copy(compressed, dest, destOffset, destLen);
                XzFree(compressed);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Mirrors Compress in the other direction, using the uncompression buffer and lock; srcLen
        /// is bounded by the dcmpSrcLen given to the constructor.
        /// </summary>
        public override void Uncompress(byte[] src, int srcOffset, int srcLen, byte[] dest, int destOffset, out int destLen)
        {
            destLen = 0;
            try
            {
                if (src == null || src.Length == 0 || src.Length < srcLen-srcOffset ||
                    srcLen > ptrDCmpSrcFixedBufferLen || destOffset > dest.Length)
                {
                    IndexOutOfRangeException ex = new IndexOutOfRangeException("Invalid Source/Dest information on compress.");
                    ex.Data["src"] = src;
                    ex.Data["srcOffset"] = srcOffset;
                    ex.Data["srcLen"] = srcLen;
                    ex.Data["dest"] = dest;
                    ex.Data["destOffset"] = destOffset;

                    throw ex;
                }


                int ret=0;
                IntPtr decmp;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(Decomp_Lock, ref lockTaken);
                    Marshal.Copy(src, srcOffset, ptrDCmpSrcFixedBuffer, srcLen);
                    ret = XcUncompress(handle, ptrDCmpSrcFixedBuffer, srcLen, out decmp, out destLen, true);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(Decomp_Lock);
                }
                if (ret != 0)
                {
                    throw new Exception("Error While Performing Uncompression with Statuscode(" + ret + ")");
                }
                if (dest.Length < destOffset + destLen)
                {
                    IndexOutOfRangeException ex = new IndexOutOfRangeException("Insufficient destination length");
                    ex.Data["dest"] = dest;
                    ex.Data["destOffset"] = destOffset;
                    ex.Data["destLen"] = destLen;
                    XzFree(decmp);
                    throw ex;
                }
                Marshal.Copy(decmp, dest, destOffset, destLen);
                XzFree(decmp);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Runs Dispose when the object is collected without having been disposed explicitly.
        /// </summary>
        ~XceedCompressor()
        {
            Dispose();
        }

        public override void Dispose()
        {
            // The disposed flag makes repeat calls do nothing, so the native buffers and handle
            // are released once.
            if (disposed)
                return;
            disposed = true;
            XzFree(ptrcmpSrcFixedBuffer);
            XzFree(ptrDCmpSrcFixedBuffer);
            // Once resources are released here, the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
            XcDestroyXceedCompression(handle);
            XceedZipShutdownDLL();
        }
    }
}
