/*
 * Copies one stream into another through one reusable buffer, either until the source ends (size
 * -1) or for exactly size bytes. An optional callback runs after each chunk is written. The
 * shorter overloads default to an 8192-byte buffer and no callback, and the result is the number
 * of bytes copied.
 */
using System;
using System.IO;

namespace Xceed.SSH.Utils
{
  public class StreamCopy
  {
    public delegate void OnBytesWritten( long bytesWritten );

    public static long Copy( Stream source, Stream dest )
    {
      return StreamCopy.Copy( source, dest, -1, 8192, null );
    }

    public static long Copy( Stream source, Stream dest, long size )
    {
      return StreamCopy.Copy( source, dest, size, 8192, null );
    }

    public static long Copy( Stream source, Stream dest, long size, int bufferSize )
    {
      return StreamCopy.Copy( source, dest, size, bufferSize, null );
    }

    public static long Copy( Stream source, Stream dest, long size, OnBytesWritten onBytesWritten )
    {
      return StreamCopy.Copy( source, dest, size, 8192, onBytesWritten );
    }

    public static long Copy( Stream source, Stream dest, long size, int bufferSize, OnBytesWritten onBytesWritten )
    {
      if( source == null )
        throw new ArgumentNullException( "source" );

      if( dest == null )
        throw new ArgumentNullException( "dest" );

      if( ( size < -1 ) || ( size == 0 ) )
        throw new ArgumentOutOfRangeException( "size", "The size can be -1 for up to end-of-stream copy, or a value greater than 0." );

      byte[] buffer = new byte[ bufferSize ];
      long totalSize = 0;

      while( ( size == -1 ) || ( totalSize < size ) )
      {
        int requestedSize = buffer.Length;

        // The last chunk shrinks to what is left: size 10000 with an 8192-byte buffer reads 8192,
        // then 1808.
        if( ( size != -1 ) && ( requestedSize > size - totalSize ) )
          requestedSize = ( int )( size - totalSize );

        int readSize = source.Read( buffer, 0, requestedSize );
        // A zero read ends an open-ended copy by fixing size to the total, which stops the loop
        // and becomes the return value; in a sized copy it means the source ran short.
        if( readSize == 0 )
        {
          if( size == -1 )
          {
            size = totalSize;
          }
          else
          {
            throw new EndOfStreamException( "Premature end of stream reached." );
          }
        }
        else
        {
          dest.Write( buffer, 0, readSize );

          // The callback gets each chunk's byte count, not the running total.
          if( onBytesWritten != null )
            onBytesWritten( readSize );

          totalSize += readSize;
        }
      }

      return size;
    }
  }
}
