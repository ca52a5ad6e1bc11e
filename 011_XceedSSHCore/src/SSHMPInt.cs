/*
 * Reads and writes multi-precision integers as raw big-endian byte arrays by delegating to
 * SSHString. The value is laid out as an SSHUInt32 length prefix followed by its bytes, as GetSize
 * computes, and this code never interprets the number itself. Overloads cover byte arrays, streams
 * and stream-to-stream copies, and the variants without a littleEndian flag pass false.
 */
using System;
using System.IO;

namespace Xceed.SSH.Core
{
  public struct SSHMPInt
  {
    /// <summary>
    /// The encoded size is the SSHUInt32 prefix plus the data bytes; null counts as zero bytes,
    /// which yields the prefix size alone.
    /// </summary>
    public static int GetSize( byte[] data )
    {
      uint size = SSHUInt32.SizeU;

      if( data != null )
        size += ( uint )data.Length;

      return ( ( int )size );
    }

    /// <summary>
    /// Stores the decoded bytes in this instance's Value and returns how many there are.
    /// </summary>
    public int Read( byte[] buffer, int offset )
    {
      return ( SSHMPInt.Read( buffer, offset, out m_value ) );
    }

    public static int Read( byte[] buffer, int offset, out int dataOffset )
    {
      int length = SSHString.Read( buffer, offset, out dataOffset );

      return ( length );
    }

    /// <summary>
    /// Checks the length and data position that SSHString reports against the buffer before
    /// copying. A declared length that runs past the end throws EndOfStreamException instead of
    /// copying out of range. Example: in a 10-byte buffer with data at offset 4, at most 6 bytes
    /// are allowed.
    /// </summary>
    public static int Read( byte[] buffer, int offset, out byte[] data )
    {
      int dataOffset;
      int length = SSHString.Read( buffer, offset, out dataOffset );
      if( ( length < 0 ) || ( dataOffset < 0 ) || ( dataOffset > buffer.Length ) || ( length > buffer.Length - dataOffset ) )
        throw new EndOfStreamException();
      data = new byte[ length ];
      System.Buffer.BlockCopy( buffer, dataOffset, data, 0, length );

      return ( length );
    }
    
    public static int Read( System.IO.Stream stream )
    {
      int length = SSHString.Read( stream );

      return ( length );
    }

    public static int Read( System.IO.Stream stream, int maxLength, byte[] data, int dataOffset, int dataLength, bool littleEndian )
    {
      if( littleEndian )
      {
        throw new NotImplementedException( "Reading a MPInt data into little endian order is not implemented yet." );
      }
      else
      {
        int copied = SSHString.Read( stream, maxLength, data, dataOffset, dataLength );
        return ( copied );
      }
    }

    public static void Read( System.IO.Stream stream, out byte[] data, bool littleEndian, ref int count )
    {
      if( littleEndian )
      {
        throw new NotImplementedException( "Reading a MPInt data into little endian order is not implemented yet." );
      }
      else
      {
        // Casting through uint turns a negative length into a value above int.MaxValue, which is
        // then rejected; for example, -1 becomes 4294967295.
        uint length = ( uint )SSHString.Read( stream );
        if( length > int.MaxValue )
          throw new NotSupportedException( "Reading SSHMPInt values larger than int.MaxValue is not supported yet." );
        data = new byte[ length ];
        // A short read throws instead of returning a partly filled array.
        int readCount = SSHByte.Read( stream, data, 0, data.Length );
        if( readCount < length )
          throw new EndOfStreamException();
        // count advances by the prefix plus the data length only after the whole value was read.
        count += SSHUInt32.Size + ( int )length;
      }
    }

    public static int Read( System.IO.Stream stream, System.IO.Stream outputStream, bool littleEndian )
    {
      if( littleEndian )
      {
        throw new NotImplementedException( "Reading a MPInt data into little endian order is not implemented yet." );
      }
      else
      {
        int copied = SSHString.Read( stream, outputStream );
        return ( copied );
      }
    }

    public static int Write( byte[] data, int dataOffset, int count, byte[] buffer, int offset )
    {
      return ( SSHMPInt.Write( data, dataOffset, count, buffer, offset, false ) );
    }

    public static int Write( byte[] data, int dataOffset, int count, byte[] buffer, int offset, bool littleEndian )
    {
      if( littleEndian )
      {
        throw new NotImplementedException( "Writing a MPInt byte array organized in little endian order is not implemented yet." );
      }
      else
      {
        int stringWrittenSize = SSHString.Write( data, dataOffset, count, buffer, offset );
        return ( stringWrittenSize );
      }
    }

    public static int Write( byte[] data, System.IO.Stream stream )
    {
      return ( SSHMPInt.Write( data, stream, false ) );
    }

    /// <summary>
    /// A null array is replaced by an empty one so that a zero-length value is still written.
    /// </summary>
    public static int Write( byte[] data, System.IO.Stream stream, bool littleEndian )
    {
      if( data == null )
        data = new byte[ 0 ];

      return ( SSHMPInt.Write( data, 0, data.Length, stream, littleEndian ) );
    }

    public static int Write( byte[] data, int dataOffset, int count, System.IO.Stream stream )
    {
      return ( SSHMPInt.Write( data, dataOffset, count, stream, false ) );
    }

    public static int Write( byte[] data, int dataOffset, int count, System.IO.Stream stream, bool littleEndian )
    {
      if( littleEndian )
      {
        throw new NotImplementedException( "Writing a MPInt byte array organized in little endian order is not implemented yet." );
      }
      else
      {
        int stringSize = SSHString.Write( data, dataOffset, count, stream );
        return ( stringSize );
      }
    }

    public static int Write( System.IO.Stream data, int count, System.IO.Stream outputStream, bool littleEndian )
    {
      if( littleEndian )
      {
        throw new NotImplementedException( "Writing a MPInt data organized in little endian order is not implemented yet." );
      }
      else
      {
        int stringSize = SSHString.Write( data, count, outputStream );
        return ( stringSize );
      }
    }


    public SSHMPInt( byte[] value )
    {
      m_value = value;
    }

    public byte[] Value
    {
      get { return ( m_value ); }
      set { m_value = value; }
    }
    private byte[] m_value;
  }
}
