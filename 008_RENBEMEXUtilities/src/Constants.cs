namespace RENBEMEX.Utilities
{
    internal class Constants
    {
        public const short COMPRESSOR_NONE = 0;
        public const short COMPRESSOR_LZO = 1;
        public const short COMPRESSOR_XCEED = 2;
        public const short COMPRESSOR_1F_LZO = 3;
    }
}
