using System;
using System.Runtime.InteropServices;

namespace RENBEMEX.Utilities.Compression
{
    /// <summary>
    /// LZO compression (LZO1X or LZO1F), handed on to the LZO library (liblzo2).
    /// </summary>
    public class FTCompressor : AbstractCompressor
    {
        private const int LZO_E_OK = 0;
        private const int LZO_E_OUTPUT_OVERRUN = -5;

        [DllImport("lzo2")]
        static extern int lzo1x_1_compress(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, byte[] wrkmem);

        [DllImport("lzo2")]
        static extern int lzo1x_decompress_safe(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, IntPtr wrkmem);

        [DllImport("lzo2")]
        static extern int lzo1f_1_compress(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, byte[] wrkmem);

        [DllImport("lzo2")]
        static extern int lzo1f_decompress_safe(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, IntPtr wrkmem);

        private short compressionType;
        // LZO1X_1_MEM_COMPRESS = LZO1F_MEM_COMPRESS = 16384 dictionary pointers
        private byte[] workMemory = new byte[16384 * IntPtr.Size];

        public FTCompressor(short compressionType)
        {
            this.compressionType = compressionType;
        }

        public override byte[] Compress(byte[] message)
        {
            byte[] dst = new byte[message.Length + message.Length / 16 + 64 + 3];
            UIntPtr dstLen = new UIntPtr((uint)dst.Length);
            int result;
            lock (workMemory)
            {
                if (compressionType == Constants.COMPRESSOR_1F_LZO)
                    result = lzo1f_1_compress(message, new UIntPtr((uint)message.Length), dst, ref dstLen, workMemory);
                else
                    result = lzo1x_1_compress(message, new UIntPtr((uint)message.Length), dst, ref dstLen, workMemory);
            }
            if (result != LZO_E_OK)
                throw new Exception("Error While Performing Compression with Statuscode(" + result + ")");

            byte[] compressed = new byte[(int)dstLen.ToUInt32()];
            Buffer.BlockCopy(dst, 0, compressed, 0, compressed.Length);
            return compressed;
        }

        public override byte[] DeCompress(byte[] message)
        {
            int capacity = Math.Max(message.Length * 4, 256);
            while (true)
            {
                byte[] dst = new byte[capacity];
                UIntPtr dstLen = new UIntPtr((uint)dst.Length);
                int result;
                if (compressionType == Constants.COMPRESSOR_1F_LZO)
                    result = lzo1f_decompress_safe(message, new UIntPtr((uint)message.Length), dst, ref dstLen, IntPtr.Zero);
                else
                    result = lzo1x_decompress_safe(message, new UIntPtr((uint)message.Length), dst, ref dstLen, IntPtr.Zero);

                if (result == LZO_E_OUTPUT_OVERRUN)
                {
                    capacity *= 2;
                    continue;
                }
                if (result != LZO_E_OK)
                    return null;

                byte[] uncompressed = new byte[(int)dstLen.ToUInt32()];
                Buffer.BlockCopy(dst, 0, uncompressed, 0, uncompressed.Length);
                return uncompressed;
            }
        }
    }
}
