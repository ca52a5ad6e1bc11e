namespace RENBEMEX.Utilities.Compression
{
    /// <summary>
    /// Base class of the compressors behind RENBEMEX.Utilities.Compressor.
    /// </summary>
    public abstract class AbstractCompressor
    {
        /// <summary>
        /// Compress the whole message.
        /// </summary>
        public abstract byte[] Compress(byte[] message);

        /// <summary>
        /// Uncompress the whole message; null when it can't be uncompressed.
        /// </summary>
        public abstract byte[] DeCompress(byte[] message);
    }
}
