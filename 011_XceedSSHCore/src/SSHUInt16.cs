/*
 * Encodes and decodes 16-bit values as two big-endian bytes, either into a byte array at an offset
 * or through a Stream, exposing them as short. The storage is unsigned, so 0xFFFF reads back as
 * -1. Stream reads throw EndOfStreamException when either byte is missing.
 */
using System.IO;

namespace Xceed.SSH.Core
{
  public struct SSHUInt16
  {
    public const int Size = 2;
    internal const uint SizeU = 2;

    public SSHUInt16( short value )
    {
      m_value = ( ushort )value;
    }

    /// <summary>
    /// Example: bytes 01 02 give 258. The buffer needs two bytes starting at offset.
    /// </summary>
    public static short Read( byte[] buffer, int offset )
    {
      ushort value = ( ushort )( buffer[ offset++ ] << 8 );
      value |= buffer[ offset ];
      return ( ( short )value );
    }

    public static short Read( System.IO.Stream stream )
    {
      ushort value;
      int readByte;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value = ( ushort )( readByte << 8 );
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( ushort )readByte;
      return ( ( short )value );
    }

    /// <summary>
    /// count is advanced by two only after both bytes were read.
    /// </summary>
    public static short Read( System.IO.Stream stream, ref int count )
    {
      short value = SSHUInt16.Read( stream );
      count += SSHUInt16.Size;
      return ( value );
    }

    public static int Write( short value, byte[] buffer, int offset )
    {
      byte toWrite;
      ushort tempValue = ( ushort )value;
      toWrite = ( byte )(( tempValue & 0xff00 ) >> 8 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )( tempValue & 0xff );
      buffer[ offset ] = toWrite;
      return ( SSHUInt16.Size );
    }

    /// <summary>
    /// Casting to ushort keeps the bit pattern, so -1 writes FF FF.
    /// </summary>
    public static int Write( short value, System.IO.Stream stream )
    {
      ushort tempValue = ( ushort )value;
      return ( SSHUInt16.Write( tempValue, stream ) );
    }

    internal static int Write( ushort value, System.IO.Stream stream )
    {
      byte toWrite;
      toWrite = ( byte )(( value & 0xff00 ) >> 8 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )( value & 0xff );
      stream.WriteByte( toWrite );
      return ( SSHUInt16.Size );
    }

    public void Increment()
    {
      m_value++;
    }

    public void Decrement()
    {
      m_value--;
    }

    public short Value
    {
      get { return ( ( short )m_value ); }
      set { m_value = ( ushort )value; }
    }
    private ushort m_value;
  }
}
