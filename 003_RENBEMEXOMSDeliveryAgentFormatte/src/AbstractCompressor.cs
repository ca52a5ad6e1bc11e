using System;

namespace RENBEMEX.OMS.DeliveryAgent.Formatter
{
    /// <summary>
    /// Base Compression Class
    /// </summary>
    public abstract class AbstractCompressor : IDisposable
    {
        private static AbstractCompressor Compressor = null;
        private static AbstractCompressor XceedCompressor = null;

        /// <summary>
        /// Compress the byte array Based on the Current Compressor
        /// </summary>
        /// <param name="src">Source Buffer</param> 
        /// <param name="srcOffset">Source Buffer Offset</param> 
        /// <param name="srcLen">Source Buffer Length</param>
        /// <param name="dest">Destination Buffer</param>
        /// <param name="destOffset">Destination Buffer Offset</param>
        /// <param name="destLen">Destination Buffer Length</param>
        public abstract void Compress(byte[] src, int srcOffset, int srcLen, byte[] dest, int destOffset, out int destLen);
        /// <summary>
        /// UNCompress the byte array Based on the Current Compressor
        /// </summary>
        /// <param name="src">Source Buffer</param> 
        /// <param name="srcOffset">Source Buffer Offset</param> 
        /// <param name="srcLen">Source Buffer Length</param>
        /// <param name="dest">Destination Buffer</param>
        /// <param name="destOffset">Destination Buffer Offset</param>
        /// <param name="destLen">Destination Buffer Length</param>

        public abstract void Uncompress(byte[] src, int srcOffset, int srcLen, byte[] dest, int destOffset, out int destLen);

        /// <summary>
        /// Release Step
        /// </summary>
        public abstract void Dispose();
        /// <summary>
        /// Static Compressor Instance
        /// </summary>
        public static AbstractCompressor StaticCompressor
        {
            get { return Compressor; }
        }

        public static AbstractCompressor StaticXceedCompressor
        {
            get { return XceedCompressor; }
        }

        /// <summary>
        /// Static Constructor
        /// </summary>
       static AbstractCompressor()
        {
             XceedCompressor = GetXccedCompressorInstance(4 * 1024, 4 * 1024);
             Compressor = GetCompressorInstance(CompressionType.None, 8192, 8192);
        }

        /// <summary>
       /// Create Instance Based on Compression Type
        /// </summary>
       /// <param name="compressionType">Type of Compression</param>
        /// <param name="cmpSrcLen"></param>
        /// <param name="dcmpSrcLen"></param>
       public static AbstractCompressor GetCompressorInstance(CompressionType compressionType,int cmpSrcLen,int dcmpSrcLen)
        {
            if (compressionType==CompressionType.XCEED)
            {
                return GetXccedCompressorInstance(cmpSrcLen, dcmpSrcLen);
            }
            else if (compressionType == CompressionType.LZO)
            {
                return GetLZOCompressorInstance(cmpSrcLen, dcmpSrcLen);
            }
            else
            {
                return new NullCompressor(cmpSrcLen,dcmpSrcLen);
            }
        }

        /// <summary>
        /// Create Xceed Instance
        /// </summary>
        /// <param name="cmpSrcLen"></param>
        /// <param name="dcmpSrcLen"></param>
        /// <returns></returns>
       public static AbstractCompressor GetXccedCompressorInstance(int cmpSrcLen, int dcmpSrcLen)
       {
           return new XceedCompressor(cmpSrcLen, dcmpSrcLen);
       }

        /// <summary>
        /// Create LZO Instance
        /// </summary>
        /// <param name="cmpSrcLen"></param>
        /// <param name="dcmpSrcLen"></param>
        /// <returns></returns>
       public static AbstractCompressor GetLZOCompressorInstance(int cmpSrcLen, int dcmpSrcLen)
       {
           return new LZOCompressor(cmpSrcLen,dcmpSrcLen);
       }

    }
}
