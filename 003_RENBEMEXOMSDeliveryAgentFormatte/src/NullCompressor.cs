using System;

namespace RENBEMEX.OMS.DeliveryAgent.Formatter
{
    /// <summary>
    /// No Compression
    /// </summary>
    public class NullCompressor : AbstractCompressor
    {
        private int m_SrcCompLen;
        private int m_SrcDecompLen;

        /// <summary>
        /// Initialize with the maximum copy lengths
        /// </summary>
        /// <param name="srcCompLen"></param>
        /// <param name="srcDecompLen"></param>
        public NullCompressor(int srcCompLen,int srcDecompLen)
        {
            m_SrcCompLen = srcCompLen;
            m_SrcDecompLen = srcDecompLen;
        }
        /// <summary>
        /// No Compression so just copy the source to destination buffer
        /// </summary>
        /// <param name="src">Source Buffer</param> 
        /// <param name="srcOffset">Source Buffer Offset</param> 
        /// <param name="srcLen">Source Buffer Length</param>
        /// <param name="dest">Destination Buffer</param>
        /// <param name="destOffset">Destination Buffer Offset</param>
        /// <param name="destLen">Destination Buffer Length</param>
            public override void Compress(byte[] src, int srcOffset, int srcLen, byte[] dest, int destOffset, out int destLen)
            {
                destLen = Math.Min(srcLen,m_SrcCompLen);
                Buffer.BlockCopy(src, srcOffset, dest, destOffset, destLen);    
            }
        /// <summary>
        /// Copies Data From Source to Destination
        /// </summary>
        /// <param name="src">Source Buffer</param> 
        /// <param name="srcOffset">Source Buffer Offset</param> 
        /// <param name="srcLen">Source Buffer Length</param>
        /// <param name="dest">Destination Buffer</param>
        /// <param name="destOffset">Destination Buffer Offset</param>
        /// <param name="destLen">Destination Buffer Length</param>
            public override void Uncompress(byte[] src, int srcOffset, int srcLen, byte[] dest, int destOffset, out int destLen)
            {
                destLen = Math.Min(srcLen,m_SrcDecompLen);
                Buffer.BlockCopy(src, srcOffset, dest, destOffset, destLen);
            }

            public override void Dispose()
            {
            }
    }
}
