/* Stand-in for the outside compression library behind a licence key that 003's XceedCompressor
 * and 008's XCeedCompressor import (under this file's name). It holds no key and accepts none: creating a
 * compression object refuses every key and gives no handle, and compress/uncompress answer with a
 * failure status, so callers meet their own error path. Loading, init/shutdown and the buffer
 * calls work, so code that only creates the object goes on. */
#include <stdlib.h>

/* Status answered for every compress/uncompress: no licensed compression object. */
#define XC_STATUS_NOT_LICENSED 1

int XceedZipInitDLL(void) { return 1; }

int XceedZipShutdownDLL(void) { return 1; }

void *XcCreateXceedCompressionA(const char *key)
{
    (void)key; /* every licence key is refused */
    return NULL;
}

void XcDestroyXceedCompression(void *handle) { (void)handle; }

void *XzAlloc(int size) { return malloc(size > 0 ? (size_t)size : 1); }

void XzFree(void *ptr) { free(ptr); }

int XcCompress(void *handle, const void *src, int srcLen, void **dst, int *dstLen, int endOfData)
{
    (void)handle; (void)src; (void)srcLen; (void)endOfData;
    *dst = NULL;
    *dstLen = 0;
    return XC_STATUS_NOT_LICENSED;
}

int XcUncompress(void *handle, const void *src, int srcLen, void **dst, int *dstLen, int endOfData)
{
    (void)handle; (void)src; (void)srcLen; (void)endOfData;
    *dst = NULL;
    *dstLen = 0;
    return XC_STATUS_NOT_LICENSED;
}
