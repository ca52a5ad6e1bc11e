using System;
using System.Runtime.InteropServices;

namespace RENBEMEX.Utilities.Compression
{
    /// <summary>
    /// Compression through the outside licensed compression library, which works only behind its licence key.
    /// No key is held here, so the library refuses it and every call reports its status as an error.
    /// </summary>
    public class XCeedCompressor : AbstractCompressor
    {
        [DllImport("XceedZip.dll")]
        static extern IntPtr XcCreateXceedCompressionA(string key);

        [DllImport("XceedZip.dll")]
        static extern void XzFree(IntPtr ptr);

        [DllImport("XceedZip.dll")]
        static extern int XcCompress(IntPtr handle, byte[] bytesTocompress, int bytesToCompressLength, ref IntPtr bytesCompressed, out int bytesCompressedLength, bool isEndOfData);

        [DllImport("XceedZip.dll")]
        static extern int XcUncompress(IntPtr handle, byte[] bytesCompress, int bytesCompressLength, out IntPtr bytesUnCompress, out int bytesUnCompressLength, bool isEndOfData);

        private IntPtr handle;

        public XCeedCompressor()
        {
            handle = XcCreateXceedCompressionA(null);
        }

        public override byte[] Compress(byte[] message)
        {
            IntPtr compressed = IntPtr.Zero;
            int length;
            int ret;
            lock (this)
            {
                ret = XcCompress(handle, message, message.Length, ref compressed, out length, true);
            }
            if (ret != 0)
                throw new Exception("Error While Performing Compression with Statuscode(" + ret + ")");
            return Take(compressed, length);
        }

        public override byte[] DeCompress(byte[] message)
        {
            IntPtr uncompressed;
            int length;
            int ret;
            lock (this)
            {
                ret = XcUncompress(handle, message, message.Length, out uncompressed, out length, true);
            }
            if (ret != 0)
                throw new Exception("Error While Performing Uncompression with Statuscode(" + ret + ")");
            return Take(uncompressed, length);
        }

        private static byte[] Take(IntPtr data, int length)
        {
            byte[] result = new byte[length];
            Marshal.Copy(data, result, 0, length);
            XzFree(data);
            return result;
        }
    }
}
