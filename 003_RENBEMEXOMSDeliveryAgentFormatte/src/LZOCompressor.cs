/*
 * Wraps the native lzo32.dll routines as an AbstractCompressor. The constructor asks the library
 * for a work buffer and keeps its pointer. Compress and Uncompress check their arguments, then
 * call the matching native routine with that pointer under a per-direction lock. Any nonzero
 * native result becomes an IndexOutOfRangeException whose message comes from GetErrorDescription
 * and whose Data carries the call's arguments. The constructor does not use its two size
 * arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace RENBEMEX.OMS.DeliveryAgent.Formatter
{
    /// <summary>
    /// LZO Compression Algorithm Implementation
    /// </summary>
    internal class LZOCompressor : AbstractCompressor
    {
        /// <summary>
        /// Initializes LZO Compression
        /// </summary>
        /// <param name="workBuffer"></param>
        /// <returns></returns> 
        [DllImport("lzo32.dll")]
        public static extern Int32 InitializeLZO(out IntPtr workBuffer);

        /// <summary>
        /// compress
        /// </summary>
        /// <param name="pWorkBuffer"></param>
        /// <param name="pSourceBuffer"></param>
        /// <param name="srcOffset"></param>
        /// <param name="srcLen"></param>
        /// <param name="pDestBuffer"></param>
        /// <param name="destOffset"></param>
        /// <param name="pDestLen"></param>
        /// <returns></returns>
        [DllImport("lzo32.dll")]
        static extern Int32 Compress(IntPtr pWorkBuffer, Byte[] pSourceBuffer, Int32 srcOffset, Int32 srcLen, Byte[] pDestBuffer, Int32 destOffset, out Int32 pDestLen);

        /// <summary>
        /// UnCompress
        /// </summary>
        /// <param name="pWorkBuffer"></param>
        /// <param name="pSourceBuffer"></param>
        /// <param name="srcOffset"></param>
        /// <param name="srcLen"></param>
        /// <param name="pDestBuffer"></param>
        /// <param name="destOffset"></param>
        /// <param name="pDestLen"></param>
        /// <returns></returns>
        [DllImport("lzo32.dll")]
        static extern Int32 UnCompress(IntPtr pWorkBuffer, Byte[] pSourceBuffer, Int32 srcOffset, Int32 srcLen, Byte[] pDestBuffer, Int32 destOffset, out Int32 pDestLen);


        /// <summary>
        /// Compress calls serialize on Comp_Lock and Uncompress calls on Decomp_Lock. These are two
        /// separate objects, so one compression and one decompression can be inside the native code
        /// at the same time, both given the same WorkBuffer.
        /// </summary>
        private object Comp_Lock = new object();
        private object Decomp_Lock = new object();
        /// <summary>
        /// Work Buffer Area
        /// </summary>
        private IntPtr WorkBuffer;

        /// <summary>
        /// Initialize the LZO Algorithm
        /// </summary>
        /// <param name="cmpSrcLen"></param>
        /// <param name="dcmpSrcLen"></param>
        /// <returns></returns>
        public LZOCompressor(Int32 cmpSrcLen, Int32 dcmpSrcLen)
        {
            // The native routine fills WorkBuffer through the out pointer, and every later native
            // call in this class is passed that pointer. A result of zero means success.
            Int32 result = InitializeLZO(out WorkBuffer);
            if (result != 0)
            {
                // Any nonzero result aborts construction, so no instance exists without a
                // WorkBuffer from InitializeLZO.
                throw new Exception("Initialization of LZO-Compressor failed !");
            }
        }

        /// <summary>
        /// Compress
        /// </summary>
        /// <param name="src">Source Buffer</param> 
        /// <param name="srcOffset">Source Buffer Offset</param> 
        /// <param name="srcLen">Source Buffer Length</param>
        /// <param name="dest">Destination Buffer</param>
        /// <param name="destOffset">Destination Buffer Offset</param>
        /// <param name="destLen">Destination Buffer Length</param>
        public override void Compress(Byte[] src, Int32 srcOffset, Int32 srcLen, Byte[] dest, Int32 destOffset, out Int32 destLen)
        {
            // The out parameter must be assigned before any throw, so it starts at zero and stays
            // zero when validation fails.
            destLen = 0;
            try
            {
                // Rejects a null or empty source, a source shorter than srcLen minus srcOffset, or
                // a destination offset past the end of dest. For example, src.Length 10, srcOffset
                // 2 and srcLen 20 fail because 10 is less than 18. If src passes, a null dest
                // throws NullReferenceException here instead.
                if (src == null || src.Length == 0 || src.Length < (srcLen - srcOffset) || destOffset > dest.Length)
                {
                    IndexOutOfRangeException ex = new IndexOutOfRangeException("Invalid Source/Dest on compress.");
                    // The arguments are stored in Data so whoever catches the exception can log
                    // the exact call.
                    ex.Data["src"] = src;
                    ex.Data["srcOffset"] = srcOffset;
                    ex.Data["srcLen"] = srcLen;
                    ex.Data["dest"] = dest;
                    ex.Data["destOffset"] = destOffset;
                    throw ex;
                }

                Int32 result=0;
                lock (this.Comp_Lock)
                {
                    // The native signature carries no capacity for dest, so the caller must size
                    // dest for the largest possible output from destOffset on. destLen receives
                    // the number of compressed bytes written.
                    result = Compress(WorkBuffer, src, srcOffset, srcLen, dest, destOffset, out destLen);
                } 
                // A nonzero code is turned into text by GetErrorDescription, and Data also records
                // destLen as the native call left it.
                if (result != 0)
                {
                    IndexOutOfRangeException ex = new IndexOutOfRangeException(GetErrorDescription(result));
                    ex.Data["src"] = src;
                    ex.Data["srcOffset"] = srcOffset;
                    ex.Data["srcLen"] = srcLen;
                    ex.Data["dest"] = dest;
                    ex.Data["destOffset"] = destOffset;
                    ex.Data["destLen"] = destLen;
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the two built above, is rethrown to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// UNCompress 
        /// </summary>
        /// <param name="src">Source Buffer</param> 
        /// <param name="srcOffset">Source Buffer Offset</param> 
        /// <param name="srcLen">Source Buffer Length</param>
        /// <param name="dest">Destination Buffer</param>
        /// <param name="destOffset">Destination Buffer Offset</param>
        /// <param name="destLen">Destination Buffer Length</param>
        public override void Uncompress(Byte[] src, Int32 srcOffset, Int32 srcLen, Byte[] dest, Int32 destOffset, out Int32 destLen)   
        {
            destLen = 0;
            try
            {
                // Same argument checks as Compress, with the same limits as in its example.
                if (src == null || src.Length == 0 || src.Length < (srcLen - srcOffset) || destOffset > dest.Length)
                {
                    IndexOutOfRangeException ex = new IndexOutOfRangeException("Invalid Source/Dest information on compress.");
                    ex.Data["src"] = src;
                    ex.Data["srcOffset"] = srcOffset;
                    ex.Data["srcLen"] = srcLen;
                    ex.Data["dest"] = dest;
                    ex.Data["destOffset"] = destOffset;
                    throw ex;
                }

                Int32 result = 0;
                lock (this.Decomp_Lock)
                {
                    // destLen holds dest's full length going into the native call, which then sets
                    // it to the decompressed byte count.
                    destLen = dest.Length;
                    result = UnCompress(WorkBuffer, src, srcOffset, srcLen, dest, destOffset, out destLen);
                } 
                // Codes such as those for a too-small dest or a cut-short compressed block arrive
                // here and are reported with their text from GetErrorDescription.
                if (result != 0)
                {
                    IndexOutOfRangeException ex = new IndexOutOfRangeException(GetErrorDescription(result));
                    ex.Data["src"] = src;
                    ex.Data["srcOffset"] = srcOffset;
                    ex.Data["srcLen"] = srcLen;
                    ex.Data["dest"] = dest;
                    ex.Data["destOffset"] = destOffset;
                    ex.Data["destLen"] = destLen;
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Get Error Description
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        private string GetErrorDescription(Int32 errorCode)
        {

            // Maps native result codes to text. 0 is success, -1 through -8 each have a fixed
            // message, and any other value gets "Unknown Error.". Compress and Uncompress only
            // call this for nonzero codes.
            switch (errorCode)
            {
                case 0:
                    return "Success";
                case -1:

                    return "Any other error (data corrupted).";
                case -2:
                    return "Out of Memory";

                case -3:
                    return "Not compressible";
                case -4:
                    return "The decompressor requested more bytes from the compressed block than available. Data is corrupted (or `src_len' is too small).";
                case -5:

                    return "The decompressor requested to write more bytes to the uncompressed block than available. Either data is corrupted or you should increase the number of available bytes passed in `dst_len'.";
                case -6:
                    return "Data is corrupted.";
                case -7:

                    return "No EOF code was found in the compressed block. Data is corrupted (or `src_len' is too small).";
                case -8:

                    // The callers still raise -8 as an exception even though its text says it may
                    // not be an error.
                    return "The end of the compressed block has been detected before all bytes in the compressed block have been used. This may actually not be an error (if `src_len' is too large).";
                default:
                    return "Unknown Error.";
            }

        }

        /// <summary>
        /// Release Instance
        /// </summary>
        public override void Dispose()
        {

        }
    }
}
