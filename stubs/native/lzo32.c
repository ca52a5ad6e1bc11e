/* Stand-in for lzo32.dll, the Windows LZO wrapper that 003's LZOCompressor imports. It hands the
 * work on to the LZO library (liblzo2): LZO1X-1 compression and safe LZO1X decompression, returning
 * the LZO status codes. On entry to UnCompress *dstLen holds the length of the whole destination
 * buffer (the caller sets it); the room left after dstOff bounds the output. */
#include <stdlib.h>
#include <lzo/lzo1x.h>

int InitializeLZO(void **work)
{
    *work = NULL;
    if (lzo_init() != LZO_E_OK)
        return LZO_E_ERROR;
    *work = malloc(LZO1X_1_MEM_COMPRESS);
    return *work != NULL ? LZO_E_OK : LZO_E_OUT_OF_MEMORY;
}

int Compress(void *work, const unsigned char *src, int srcOff, int srcLen,
             unsigned char *dst, int dstOff, int *dstLen)
{
    lzo_uint outLen = 0;
    int result = lzo1x_1_compress(src + srcOff, (lzo_uint)srcLen, dst + dstOff, &outLen, work);
    *dstLen = (int)outLen;
    return result;
}

int UnCompress(void *work, const unsigned char *src, int srcOff, int srcLen,
               unsigned char *dst, int dstOff, int *dstLen)
{
    lzo_uint outLen = *dstLen > dstOff ? (lzo_uint)(*dstLen - dstOff) : 0;
    int result = lzo1x_decompress_safe(src + srcOff, (lzo_uint)srcLen, dst + dstOff, &outLen, NULL);
    (void)work;
    *dstLen = (int)outLen;
    return result;
}
