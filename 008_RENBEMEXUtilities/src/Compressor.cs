using RENBEMEX.Utilities.Compression;

namespace RENBEMEX.Utilities
{
    public class Compressor
    {
        AbstractCompressor compressor;
        private short compressionType = Constants.COMPRESSOR_LZO;

        public Compressor(short compressionType)
        {
            this.compressionType = compressionType;

            if (this.compressionType == Constants.COMPRESSOR_LZO)
            {
                compressor = new RENBEMEX.Utilities.Compression.FTCompressor(Constants.COMPRESSOR_LZO);
            }
            else if (this.compressionType == Constants.COMPRESSOR_1F_LZO)
            {
                compressor = new RENBEMEX.Utilities.Compression.FTCompressor(Constants.COMPRESSOR_1F_LZO);
            }
            else if (this.compressionType == Constants.COMPRESSOR_XCEED)
            {
                compressor = new RENBEMEX.Utilities.Compression.XCeedCompressor();
            }
        }

        public short CompressionType
        {
            set { compressionType = value; }
        }

        public byte[] UnCompress(byte[] message)
        {
            if (compressionType == Constants.COMPRESSOR_NONE)
                return message;

            return compressor.DeCompress(message);
        }

        public byte[] Compress(byte[] message)
        {
            if (compressionType == Constants.COMPRESSOR_NONE)
                return message;

            return compressor.Compress(message);
        }
    }
}
