/*
 * Encodes and decodes 64-bit integers as eight big-endian bytes, most significant first, either
 * into a byte array at an offset or through a Stream one byte at a time. SSHUInt64 stores the bits
 * as unsigned but exposes them as long, so values above long.MaxValue appear negative; SSHInt64
 * keeps them signed. Stream reads throw EndOfStreamException as soon as a byte is missing. The
 * ref-count overloads add the eight bytes to a running total kept by the caller.
 */
using System.IO;

namespace Xceed.SSH.Core
{
  public struct SSHUInt64
  {
    /// <summary>
    /// Number of bytes every encoded value occupies; the Write overloads return it and the
    /// ref-count overloads add it.
    /// </summary>
    public const int Size = 8;
    internal const uint SizeU = 8;

    /// <summary>
    /// The long is reinterpreted bit for bit, so -1 is stored as 0xFFFFFFFFFFFFFFFF.
    /// </summary>
    public SSHUInt64( long value )
    {
      m_value = ( ulong )value;
    }

    /// <summary>
    /// Needs eight bytes starting at offset, or the array access throws. Example: bytes 00 00 00 00
    /// 00 00 01 02 give 258.
    /// </summary>
    public static long Read( byte[] buffer, int offset )
    {
      ulong value = ( ulong )buffer[ offset++ ] << 56;
      value |= ( ulong )buffer[ offset++ ] << 48;
      value |= ( ulong )buffer[ offset++ ] << 40;
      value |= ( ulong )buffer[ offset++ ] << 32;
      value |= ( ulong )buffer[ offset++ ] << 24;
      value |= ( ulong )buffer[ offset++ ] << 16;
      value |= ( ulong )buffer[ offset++ ] << 8;
      value |= buffer[ offset ];
      return ( ( long )value );
    }

    public static long Read( System.IO.Stream stream )
    {
      int readByte;
      ulong value;
      // Each byte is checked before use because ReadByte returns -1 at end of stream; a partly
      // read value is discarded.
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value = ( ulong )readByte << 56;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( ulong )readByte << 48;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( ulong )readByte << 40;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( ulong )readByte << 32;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( ulong )readByte << 24;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( ulong )readByte << 16;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( ulong )readByte << 8;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( uint )readByte;
      return ( ( long )value );
    }

    /// <summary>
    /// count is advanced only after all eight bytes were read; when EndOfStreamException is thrown
    /// it is left unchanged.
    /// </summary>
    public static long Read( System.IO.Stream stream, ref int count )
    {
      long value = SSHUInt64.Read( stream );
      count += SSHUInt64.Size;
      return ( value );
    }

    /// <summary>
    /// Writes the bytes from most to least significant. Example: 258 writes 00 00 00 00 00 00 01 02
    /// and returns 8. The buffer needs eight bytes starting at offset.
    /// </summary>
    public static int Write( long value, byte[] buffer, int offset )
    {
      byte toWrite;
      ulong tempValue = ( ulong )value;
      toWrite = ( byte )( tempValue >> 56 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( tempValue & 0xFF000000000000 ) >> 48 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( tempValue & 0xFF0000000000 ) >> 40 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( tempValue & 0xFF00000000 ) >> 32 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( tempValue & 0xFF000000 ) >> 24 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( tempValue & 0xFF0000 ) >> 16 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( tempValue & 0xff00 ) >> 8 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )( tempValue & 0xff );
      buffer[ offset ] = toWrite;
      return ( SSHUInt64.Size );
    }

    /// <summary>
    /// Casting to ulong keeps the bit pattern and lets the internal unsigned overload do the
    /// writing.
    /// </summary>
    public static int Write( long value, System.IO.Stream stream )
    {
      ulong tempValue = ( ulong )value;
      return ( SSHUInt64.Write( tempValue, stream ) );
    }

    public static void Write( long value, System.IO.Stream stream, ref int count )
    {
      ulong tempValue = ( ulong )value;
      int localTotal = SSHUInt64.Write( tempValue, stream );
      count += localTotal;
    }


    internal static int Write( ulong value, byte[] buffer, int offset )
    {
      byte toWrite;
      toWrite = ( byte )( value >> 56 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xFF000000000000 ) >> 48 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xFF0000000000 ) >> 40 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xFF00000000 ) >> 32 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xFF000000 ) >> 24 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xFF0000 ) >> 16 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xff00 ) >> 8 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )( value & 0xff );
      buffer[ offset ] = toWrite;
      return ( SSHUInt64.Size );
    }

    /// <summary>
    /// Emits the same byte order as the array overload, with one WriteByte call per byte.
    /// </summary>
    internal static int Write( ulong value, System.IO.Stream stream )
    {
      byte toWrite;
      toWrite = ( byte )( value >> 56 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xFF000000000000 ) >> 48 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xFF0000000000 ) >> 40 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xFF00000000 ) >> 32 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xFF000000 ) >> 24 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xFF0000 ) >> 16 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xff00 ) >> 8 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )( value & 0xff );
      stream.WriteByte( toWrite );
      return ( SSHUInt64.Size );
    }

    /// <summary>
    /// Changes only this struct instance; calling it on a copy, such as a value returned from a
    /// property, leaves the original unchanged.
    /// </summary>
    public void Increment()
    {
      m_value++;
    }

    public void Decrement()
    {
      m_value--;
    }

    /// <summary>
    /// The getter and setter reinterpret between long and ulong with no range check.
    /// </summary>
    public long Value
    {
      get { return ( ( long )m_value ); }
      set { m_value = ( ulong )value; }
    }
    private ulong m_value;
  }

  /// <summary>
  /// Signed counterpart of SSHUInt64 with the same eight-byte big-endian layout; the value is
  /// stored and decoded as long.
  /// </summary>
  public struct SSHInt64
  {
    public const int Size = 8;
    internal const uint SizeU = 8;

    public SSHInt64( long value )
    {
      m_value = value;
    }

    public static long Read( byte[] buffer, int offset )
    {
      // Each byte is widened to long before shifting, so no byte is sign-extended and only the top
      // byte's high bit sets the sign. Example: FF FF FF FF FF FF FF FE reads as -2.
      long value = ( long )buffer[ offset++ ] << 56;
      value |= ( long )buffer[ offset++ ] << 48;
      value |= ( long )buffer[ offset++ ] << 40;
      value |= ( long )buffer[ offset++ ] << 32;
      value |= ( long )buffer[ offset++ ] << 24;
      value |= ( long )buffer[ offset++ ] << 16;
      value |= ( long )buffer[ offset++ ] << 8;
      value |= buffer[ offset++ ];
      return ( value );
    }

    public static long Read( System.IO.Stream stream )
    {
      int readByte;
      long value;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value = ( long )readByte << 56;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( long )readByte << 48;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( long )readByte << 40;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( long )readByte << 32;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( long )readByte << 24;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( long )readByte << 16;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      // The uint is zero-extended when it is combined with the long, so this matches the long
      // shifts above.
      value |= ( uint )readByte << 8;
      if( ( readByte = stream.ReadByte() ) < 0 )
        throw new EndOfStreamException();
      value |= ( uint )readByte;
      return ( value );
    }

    public static long Read( System.IO.Stream stream, ref int count )
    {
      long value = SSHInt64.Read( stream );
      count += SSHInt64.Size;
      return ( value );
    }

    /// <summary>
    /// value &gt;&gt; 56 is an arithmetic shift, but the byte cast keeps only the low eight bits,
    /// so -2 writes FF as the first byte and FE as the last.
    /// </summary>
    public static int Write( long value, byte[] buffer, int offset )
    {
      byte toWrite;
      toWrite = ( byte )( value >> 56 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xFF000000000000L ) >> 48 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xFF0000000000L ) >> 40 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xFF00000000L ) >> 32 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xFF000000L ) >> 24 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xFF0000L ) >> 16 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )(( value & 0xff00L ) >> 8 );
      buffer[ offset++ ] = toWrite;
      toWrite = ( byte )( value & 0xffL );
      buffer[ offset ] = toWrite;
      return ( SSHInt64.Size );
    }

    /// <summary>
    /// Starts a local count at zero so that the total from the ref overload, always 8, comes back
    /// as the return value.
    /// </summary>
    public static int Write( long value, System.IO.Stream stream )
    {
      int count = 0;
      SSHInt64.Write( value, stream, ref count );
      return ( count );
    }

    /// <summary>
    /// count grows only after all eight WriteByte calls return; if the stream throws, count is left
    /// unchanged even though some bytes were written.
    /// </summary>
    public static void Write( long value, System.IO.Stream stream, ref int count )
    {
      byte toWrite;
      toWrite = ( byte )( value >> 56 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xFF000000000000L ) >> 48 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xFF0000000000L ) >> 40 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xFF00000000L ) >> 32 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xFF000000L ) >> 24 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xFF0000L ) >> 16 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )(( value & 0xff00L ) >> 8 );
      stream.WriteByte( toWrite );
      toWrite = ( byte )( value & 0xffL );
      stream.WriteByte( toWrite );
      count += SSHInt64.Size;
    }

    public void Increment()
    {
      m_value++;
    }

    public void Decrement()
    {
      m_value--;
    }

    public long Value
    {
      get { return ( m_value ); }
      set { m_value = value; }
    }
    private long m_value;
  }
}
