/*
 * Encodes and decodes the SSH wire primitives against both byte arrays and streams: single bytes,
 * big-endian 32-bit integers, length-prefixed strings and comma-separated name lists. It also adds
 * base types for a connectable protocol and for packets that wrap a typed payload. SSHString and
 * SSHNameList build on SSHUInt32 for their four-byte length prefix, and a name list travels as one
 * SSHString. Overloads taking a ref int count add the bytes they consumed or produced to it, so
 * callers can total a whole message across several calls. The stream readers throw
 * EndOfStreamException when the stream ends before the expected bytes arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Xceed.SSH.Core
{
  /// <summary>
  /// Single bytes and raw byte runs, copied with no length prefix, unlike SSHString.
  /// </summary>
  public struct SSHByte
  {
    public const int Size = 1;
    /// <summary>
    /// Unsigned twin of Size, so that size sums in the other types can stay in uint arithmetic.
    /// </summary>
    internal const uint SizeU = 1;

    public byte Value;

    // Buffer.

    public static byte Read( byte[] buffer, int offset )
    {
      byte result = buffer[ offset ];

      return result;
    }

    /// <summary>
    /// Fills the whole of data from buffer, starting at bufferOffset, and returns data.Length.
    /// </summary>
    public static int Read( byte[] buffer, int bufferOffset, byte[] data )
    {
      return SSHByte.Read( buffer, bufferOffset, data, 0, data.Length );
    }

    public static int Read( byte[] buffer, int bufferOffset, byte[] data, int dataOffset, int dataCount )
    {
      int copied = dataCount;
      // Buffer.BlockCopy throws if either range runs past its array, so the returned value is
      // dataCount or nothing at all, never a partial count.
      Buffer.BlockCopy( buffer, bufferOffset, data, dataOffset, copied );

      return copied;
    }

    // Stream.

    public static int Read( Stream stream, byte[] data, int dataOffset, int dataCount )
    {
      // Stream.Read may return fewer bytes than asked, so this loops until dataCount bytes have
      // arrived or a read returns 0. Example: asking for 8 bytes from a stream that yields 5 then
      // 3 makes two reads and returns 8; if it yields 5 then 0, EndOfStreamException is thrown.
      int count = dataCount;
      int bytesRead = 0;
      int read;

      while( ( bytesRead < count ) && ( ( read = stream.Read( data, dataOffset + bytesRead, count - bytesRead ) ) > 0 ) )
        bytesRead += read;

      if( bytesRead < count )
        throw new EndOfStreamException();

      return count;
    }

    public static void Read( Stream stream, byte[] data, int dataOffset, int dataCount, ref int count )
    {
      // Adds the full dataCount to count, since the call above either reads all of it or throws.
      int read = SSHByte.Read( stream, data, dataOffset, dataCount );
      count += read;
    }

    public static byte Read( Stream stream )
    {
      // ReadByte returns -1 at end of stream, which becomes EndOfStreamException instead of a
      // byte.
      int value = stream.ReadByte();
      if( value < 0 )
        throw new EndOfStreamException();

      byte result = unchecked( ( byte ) value );

      return result;
    }

    public static byte Read( Stream stream, ref int count )
    {
      byte result = SSHByte.Read( stream );
      count++;

      return result;
    }

    // Buffer.

    public static int Write( byte value, byte[] buffer, int bufferOffset )
    {
      // Returns SSHByte.Size so that callers can advance their offset by the result.
      buffer[ bufferOffset ] = value;

      return SSHByte.Size;
    }

    public static int Write( byte[] data, byte[] buffer, int bufferOffset )
    {
      return SSHByte.Write( data, 0, data.Length, buffer, bufferOffset );
    }

    public static int Write( byte[] data, int dataOffset, int dataCount, byte[] buffer, int bufferOffset )
    {
      int copied = dataCount;
      Buffer.BlockCopy( data, dataOffset, buffer, bufferOffset, copied );

      return copied;
    }

    // Stream.

    public static int Write( byte value, Stream stream )
    {
      // Runs the counting overload from zero, so the result is 1.
      int count = 0;

      SSHByte.Write( value, stream, ref count );

      return count;
    }

    public static void Write( byte value, Stream stream, ref int count )
    {
      stream.WriteByte( value );
      count++;
    }

    public static int Write( byte[] data, Stream stream )
    {
      return SSHByte.Write( data, 0, data.Length, stream );
    }

    public static int Write( byte[] data, int dataOffset, int dataCount, Stream stream )
    {
      int wrote = 0;

      // Null data or a zero count writes nothing and returns 0 without touching the stream.
      if( ( data == null ) || ( dataCount == 0 ) )
        return wrote;

      // The total is dataCount, since Stream.Write writes the whole range or throws.
      stream.Write( data, dataOffset, dataCount );
      wrote += dataCount;

      return wrote;
    }
  }

  /// <summary>
  /// A comma-separated list of names carried on the wire as one SSHString: a four-byte length
  /// followed by the joined text.
  /// </summary>
  public class SSHNameList
  {
    protected const char SeparatorChar = ',';
    protected const string SeparatorString = ",";
    protected const byte SeparatorByte = ( byte ) SeparatorChar;
    protected const int SeparatorByteCount = 1;

    /// <summary>
    /// ASCII is the encoding for every overload that takes no Encoding argument.
    /// </summary>
    protected static readonly Encoding Encoding = System.Text.Encoding.ASCII;

    public List<string> Names;

    public SSHNameList()
    {
      this.Names = new List<string>();
    }

    public SSHNameList( IEnumerable<string> names )
    {
      this.Names = new List<string>( names );
    }

    public SSHNameList( Stream stream )
    {
      // Consumes one length-prefixed list, leaving the stream just past the joined names.
      string[] tempNames = SSHNameList.Read( stream );
      this.Names = new List<string>( tempNames );
    }

    public static int GetSize( IEnumerable<string> names )
    {
      return SSHNameList.GetSize( names, SSHNameList.Encoding );
    }

    public static int GetSize( IEnumerable<string> names, Encoding encoding )
    {
      // The size is the four-byte prefix, plus each name's encoded bytes, plus one comma between
      // each pair. Example: {"ab", "cde"} gives 4 + 2 + 3 + 1 = 10; an empty list gives 4.
      uint result = SSHUInt32.SizeU;

      uint namesCount = 0;
      foreach( string name in names )
      {
        result += (uint) encoding.GetByteCount( name );
        namesCount++;
      }

      // The guard keeps an empty list from adding namesCount - 1, which in uint arithmetic would
      // wrap to a huge value.
      if( namesCount > 0 )
        result += ( namesCount - 1 );

      return ( int ) result;
    }

    public static string[] Read( Stream stream )
    {
      int count = 0;
      return SSHNameList.Read( stream, ref count );
    }

    public static string[] Read( Stream stream, ref int count )
    {
      return SSHNameList.Read( stream, SSHNameList.Encoding, ref count );
    }

    public static string[] Read( Stream stream, Encoding encoding, ref int count )
    {
      string data = SSHString.Read( stream, encoding, ref count );
      // Split keeps empty entries, so an empty list on the wire comes back as one empty string,
      // and "a,,b" gives three names.
      string[] tempNames = data.Split( new char[] { SeparatorChar } );

      return tempNames;
    }

    public static int Read( Stream stream, ICollection<string> names )
    {
      int count = 0;
      // Returns only the bytes consumed, 4 plus the text length; the names are appended to the
      // collection rather than replacing what it already holds.
      string[] tempNames = SSHNameList.Read( stream, ref count );

      foreach( string tempName in tempNames )
        names.Add( tempName );

      return count;
    }

    public static void Read( Stream stream, ICollection<string> names, ref int count )
    {
      SSHNameList.Read( stream, names, SSHNameList.Encoding, ref count );
    }

    public static void Read( Stream stream, ICollection<string> names, Encoding encoding, ref int count )
    {
      string[] tempNames = SSHNameList.Read( stream, encoding, ref count );

      foreach( string tempName in tempNames )
        names.Add( tempName );
    }

    public int Write( Stream stream )
    {
      // Copies Names to an array so that the params overload can join it.
      string[] tempNames = this.Names.ToArray();

      return SSHNameList.Write( stream, tempNames );
    }

    public static int Write( Stream stream, List<string> names )
    {
      return SSHNameList.Write( stream, SSHNameList.Encoding, names );
    }

    public static int Write( Stream stream, Encoding encoding, List<string> names )
    {
      string[] tempNames = names.ToArray();

      return SSHNameList.Write( stream, encoding, tempNames );
    }

    public static int Write( Stream stream, params string[] names )
    {
      return SSHNameList.Write( stream, SSHNameList.Encoding, names );
    }

    public static int Write( Stream stream, Encoding encoding, params string[] names )
    {
      // A null array is written as an empty list, which is four zero bytes.
      if( names == null )
        names = new string[ 0 ];

      int wrote;

      // Names must not contain commas to read back unchanged, since Read splits on every comma.
      string tempNames = string.Join( SSHNameList.SeparatorString, names );
      wrote = SSHString.Write( tempNames, encoding, stream );

      return wrote;
    }

    public static string ToString( IEnumerable<string> names )
    {
      StringBuilder buffer = new StringBuilder();

      bool wrote;
      foreach( string name in names )
      {
        // A comma goes before a name only when the builder already holds text, so leading empty
        // names add no separator.
        wrote = buffer.Length > 0;

        if( wrote )
          buffer.Append( SSHNameList.SeparatorString );

        buffer.Append( name );
      }

      return buffer.ToString();
    }

    public override string ToString()
    {
      return SSHNameList.ToString( this.Names );
    }
  }

  /// <summary>
  /// Length-prefixed byte strings: a four-byte big-endian length followed by that many bytes. The
  /// readers fill a caller's buffer, a new array, another stream or a decoded string.
  /// </summary>
  public struct SSHString
  {
    /// <summary>
    /// ReadData runs this after each chunk. It may move the buffer or the offset for the next
    /// chunk, and it returns the next chunk's maximum size; a return of 0 or less stops the
    /// reading.
    /// </summary>
    public delegate int ProcessReadData( ref byte[] buffer, ref int offset, int count );

    public static int GetSize( string data, Encoding encoding )
    {
      uint result = SSHUInt32.SizeU;

      // A null string is sized as the prefix alone.
      if( data != null )
        result += (uint) encoding.GetByteCount( data );

      return ( int ) result;
    }

    public static int GetSize( byte[] data )
    {
      // Null data is sized as just the four-byte prefix.
      if( data != null )
        return SSHString.GetSize( data, data.Length );
      else
        return SSHString.GetSize( data, 0 );
    }

    public static int GetSize( byte[] data, int count )
    {
      uint result = SSHUInt32.SizeU;

      // count is added only when data is non-null, and it is not checked against data.Length.
      if( data != null )
        result += (uint) count;

      return ( int ) result;
    }

    // Buffer.
    public static int Read( byte[] buffer, int offset, out int dataOffset )
    {
      // Decodes the length only; dataOffset points at the first data byte, which stays in buffer
      // uncopied. Example: offset 10 gives dataOffset 14.
      int result = SSHUInt32.Read( buffer, offset );

      dataOffset = offset + SSHUInt32.Size;

      return result;
    }

    public static int Read( Stream stream )
    {
      // Consumes just the four-byte prefix and returns the length, leaving the data bytes in the
      // stream for the caller.
      int result = SSHUInt32.Read( stream );

      return result;
    }

    public static int Read( Stream stream, int maxLength, byte[] data, int dataOffset, int dataLength )
    {
      uint length;
      // Comparing as uint makes a length with its top bit set larger than any non-negative
      // maxLength, so it is rejected instead of passing as a negative number.
      uint maxLengthU = ( uint )maxLength;

      length = ( uint )SSHUInt32.Read( stream );

      if( length <= maxLengthU )
      {
        ProcessReadData handler;
        // Each chunk lands right after the previous one and is capped at dataLength bytes.
        // Example: with length 10 and dataLength 4, chunks of up to 4, 4 and 2 bytes go to
        // dataOffset, +4 and +8, so data needs room for the full length past dataOffset.
        handler = delegate( ref byte[] buffer, ref int offset, int read )
        {
          offset += read;
          return dataLength;
        };

        SSHString.ReadData( stream, length, data, dataOffset, dataLength, handler );
      }
      else
        throw new InvalidLengthException( maxLength, ( int )length );

      return ( int )length;
    }

    public static int Read( Stream stream, int maxLength, byte[] data, int dataOffset, int dataLength, ProcessReadData processReadData )
    {
      uint length;
      uint maxLengthU = ( uint )maxLength;

      length = ( uint )SSHUInt32.Read( stream );
      // The caller's handler decides where each chunk goes and how large the next one may be; a
      // return of 0 or less ends the read early and leaves the unread data bytes in the stream.
      if( length <= maxLengthU )
        SSHString.ReadData( stream, length, data, dataOffset, dataLength, processReadData );
      else
        throw new InvalidLengthException( maxLength, ( int )length );

      return ( int )length;
    }

    public static void Read( Stream stream, out byte[] data, ref int count )
    {
      uint length = 0;

      length += (uint) SSHUInt32.Read( stream, ref count );

      // A length over int.MaxValue can't size a byte array, so it is refused before anything is
      // allocated.
      if( length > int.MaxValue )
        throw new NotSupportedException( "Reading SSHString values larger than int.MaxValue is not supported yet.");

      // On a seekable stream the length is checked against the bytes left, so a corrupt length
      // fails before a large array is allocated.
      if( stream.CanSeek && ( length > stream.Length - stream.Position ) )
        throw new EndOfStreamException();

      data = new byte[ length ];

      // Chunks fill data back to back; returning length keeps each next read as large as the
      // remaining data allows.
      ProcessReadData handler = delegate( ref byte[] buffer, ref int offset, int read )
      {
        offset += read;
        return ( int )length;
      };

      SSHString.ReadData( stream, length, data, 0, ( int )length, handler );

      // count grows by 4 from the prefix read above, plus the data length. Example: 00 00 00 03
      // followed by three bytes gives a three-byte array and adds 7.
      count += ( int )length;
    }

    public static int Read( Stream stream, Stream outputStream )
    {
      // Get the number of bytes to read from the stream.
      uint length = ( uint )SSHUInt32.Read( stream );

      // Initialize the buffer.
      int bufferLength = 1024 * 64;
      // Copies through a 64 KiB buffer so that a long string never has to be held in memory all at
      // once.
      var buffer = new byte[ bufferLength ];

      // Read the bytes from the stream into the buffer.
      var remaining = length;
      while( remaining > 0 )
      {
        int readLength = ( int )Math.Min( bufferLength, remaining );

        readLength = stream.Read( buffer, 0, readLength );
        if( readLength <= 0 )
          throw new EndOfStreamException();

        remaining -= ( uint )readLength;

        outputStream.Write( buffer, 0, readLength );
      }

      // Returns the data length only; the four prefix bytes are not included.
      return ( int )length;
    }

    public static string Read( Stream stream, Encoding encoding )
    {
      int count = 0;
      string result = SSHString.Read( stream, encoding, ref count );

      return result;
    }

    public static string Read( Stream stream, Encoding encoding, ref int count )
    {
      uint length;
      // A Decoder keeps state between chunks, so a multibyte character split across two 1024-byte
      // reads is still decoded whole.
      var decoder = encoding.GetDecoder();
      var builder = new StringBuilder();

      length = ( uint )SSHUInt32.Read( stream, ref count );
      // count takes the prefix and the full data length up front, before any data is read.
      count += ( int )length;

      int charCount;
      int bufferLength = 1024;
      var buffer = new byte[ bufferLength ];
      var chars = new char[ bufferLength ];

      var remaining = length;
      int readLength;

      while( remaining > 0 )
      {
        readLength = ( int )Math.Min( bufferLength, remaining );

        readLength = stream.Read( buffer, 0, readLength );
        if( readLength <= 0 )
          throw new EndOfStreamException();

        remaining -= (uint)readLength;

        // flush is true only on the last chunk, so the decoder holds trailing partial characters
        // until then.
        charCount = decoder.GetChars( buffer, 0, readLength, chars, 0, ( remaining == 0 ) );
        builder.Append( chars, 0, charCount );
      }

      return builder.ToString();
    }

    /// <summary>
    /// Reads exactly count bytes in chunks no larger than bufferLength, calling processReadData
    /// after each chunk to move the target and set the next chunk size. With a null callback, each
    /// chunk lands at the same bufferOffset and overwrites the previous one.
    /// </summary>
    internal static void ReadData( Stream stream, uint count, byte[] buffer, int bufferOffset, int bufferLength, ProcessReadData processReadData )
    {
      var remaining = count;
      while( remaining > 0 )
      {
        var readLength = ( int )Math.Min( bufferLength, remaining );

        readLength = stream.Read( buffer, bufferOffset, readLength );
        if( readLength <= 0 )
          throw new EndOfStreamException();

        remaining -= ( uint )readLength;

        if( processReadData != null )
        {
          if( ( bufferLength = processReadData( ref buffer, ref bufferOffset, readLength ) ) <= 0 )
            remaining = 0;
        }
      }
    }

    // Buffer.

    public static int Write( byte[] data, int dataOffset, int count, byte[] buffer, int offset )
    {
      // Writes the prefix, then the bytes, and returns 4 + count. Example: count 3 fills seven
      // bytes starting at offset and returns 7.
      int wrote;

      wrote = SSHUInt32.Write( count, buffer, offset );
      offset += wrote;
      Buffer.BlockCopy( data, dataOffset , buffer, offset, count );

      wrote += count;

      return wrote;
    }

    // Stream.

    public static int Write( byte[] data, Stream stream )
    {
      return SSHString.Write( data, 0, data.Length, stream );
    }

    public static void Write( byte[] data, Stream stream, ref int count )
    {
      uint wrote = ( uint )SSHString.Write( data, 0, data.Length, stream );
      count += ( int )wrote;
    }

    public static int Write( byte[] data, int dataOffset, int count, Stream stream )
    {
      int wrote;

      // The prefix holds count rather than data.Length, so a slice of data can be sent.
      wrote = SSHUInt32.Write( count, stream );

      stream.Write( data, dataOffset, count );
      wrote += count;

      return wrote;
    }

    public static int Write( Stream data, int count, Stream outputStream )
    {
      // count must match what data can supply. The prefix is written first, so if data ends early,
      // EndOfStreamException comes after the prefix and part of the body are already in
      // outputStream.
      uint length = ( uint )count;

      uint wrote = ( uint )SSHUInt32.Write( count, outputStream );

      int bufferLength = 1024 * 64;
      var buffer = new byte[ bufferLength ];

      var remaining = length;
      while( remaining > 0 )
      {
        var readLength = ( int )Math.Min( bufferLength, remaining );

        readLength = data.Read( buffer, 0, readLength );
        if( readLength <= 0 )
          throw new EndOfStreamException();

        remaining -= ( uint )readLength;

        outputStream.Write( buffer, 0, readLength );
      }

      wrote += length;

      return ( int )wrote;
    }

    public static int Write( string text, Encoding encoding, Stream stream )
    {
      int count = 0;

      SSHString.Write( text, encoding, stream, ref count );

      return count;
    }

    public static void Write( string text, Encoding encoding, Stream stream, ref int count )
    {
      // Null text is written as an empty string, which is four zero bytes.
      if( text == null )
        text = string.Empty;

      uint wrote;

      // The byte count comes from the same encoding as GetBytes, so the prefix matches the bytes
      // written. Example: "ab" in ASCII writes 00 00 00 02 61 62 and adds 6 to count.
      var byteCount = encoding.GetByteCount( text );
      wrote = ( uint )SSHUInt32.Write( byteCount, stream );

      var buffer = encoding.GetBytes( text );
      stream.Write( buffer, 0, byteCount );

      wrote += ( uint )byteCount;

      count += ( int )wrote;
    }
  }

  /// <summary>
  /// Guards connect and disconnect with a flag, so that DoConnect and DoDisconnect run only on a
  /// change of state.
  /// </summary>
  public abstract class SSHProtocol : ISSHProtocol
  {
    protected SSHConnectionManager ConnectionManagerInternal;
    public SSHConnectionManager ConnectionManager
    {
      get
      {
        return this.ConnectionManagerInternal;
      }
    }

    protected bool ConnectedInternal;
    public bool Connected
    {
      get
      {
        return this.ConnectedInternal;
      }
    }

    public void Connect( SSHConnectionManager connectionManager )
    {
      if( !this.ConnectedInternal )
      {
        // The flag is set only after DoConnect returns, so if it throws, the protocol stays
        // disconnected and a later Connect tries again.
        this.DoConnect( connectionManager );
        this.ConnectedInternal = true;
      }
    }

    public void Disconnect()
    {
      if( this.ConnectedInternal )
      {
        // The flag clears only once DoDisconnect returns; a second Disconnect call does nothing.
        this.DoDisconnect();
        this.ConnectedInternal = false;
      }
    }

    protected abstract void DoConnect( SSHConnectionManager connectionManager );
    protected abstract void DoDisconnect();
  }

  /// <summary>
  /// Non-generic base, so that code can hold packets of any payload type and reach the payload
  /// through OpaquePayload.
  /// </summary>
  public abstract class SSHPacket : ISSHPacket
  {
    public static SSHPacket Create( Type payloadType )
    {
      // Builds SSHPacket<payloadType> by reflection; its parameterless constructor creates a fresh
      // payload. MakeGenericType throws ArgumentException when payloadType is not an
      // SSHPacketPayload with a public parameterless constructor.
      Type genericDefinition = typeof( SSHPacket< > );
      Type specificType = genericDefinition.MakeGenericType( new Type[] { payloadType } );

      var packet = ( SSHPacket )Activator.CreateInstance( specificType );

      return packet;
    }

    public static SSHPacket Create( SSHPacketPayload payload )
    {
      // Uses the payload's runtime type, not its declared type, so the packet's Payload property
      // is typed to the concrete class and wraps this same instance.
      var payloadType = payload.GetType();

      Type genericDefinition = typeof( SSHPacket< > );
      Type specificType = genericDefinition.MakeGenericType( new Type[] { payloadType } );

      var packet = ( SSHPacket )Activator.CreateInstance( specificType, payload );

      return packet;
    }

    protected SSHPacket ReplyInternal;

    /// <summary>
    /// Set by the constructors that take replyFrom.
    /// </summary>
    protected SSHPacket ReplyFromInternal;

    protected int SequenceNumberInternal;
    public int SequenceNumber
    {
      get
      {
        return this.SequenceNumberInternal;
      }

      set
      {
        this.SequenceNumberInternal = value;
      }
    }

    public abstract SSHPacketPayload OpaquePayload { get; }
  }

  public class SSHPacket<PayloadType> : SSHPacket
    where PayloadType : SSHPacketPayload, new()
  {
    /// <summary>
    /// Payload and OpaquePayload both return this same object.
    /// </summary>
    protected PayloadType PayloadInternal;

    public SSHPacket()
    {
      this.PayloadInternal = new PayloadType();
    }

    public SSHPacket( PayloadType payload )
    {
      this.PayloadInternal = payload;
    }

    public SSHPacket( SSHPacket replyFrom )
      : this()
    {
      this.ReplyFromInternal = replyFrom;
    }

    public SSHPacket( PayloadType payload, SSHPacket replyFrom )
    {
      this.PayloadInternal = payload;
      this.ReplyFromInternal = replyFrom;
    }

    public override SSHPacketPayload OpaquePayload
    {
      get
      {
        return this.PayloadInternal;
      }
    }

    public PayloadType Payload
    {
      get
      {
        return this.PayloadInternal;
      }
    }
  }

  /// <summary>
  /// Big-endian 32-bit unsigned integer exposed as int, where negative ints stand for values at or
  /// above 2^31. Example: 0xFFFFFFFE reads back as -2.
  /// </summary>
  public struct SSHUInt32
  {
    public const int Size = 4;
    internal const uint SizeU = 4;

    private uint m_value;
    public SSHUInt32( int value )
    {
      m_value = ( uint )value;
    }

    public int Value
    {
      get
      {
        return ( int )m_value;
      }
      set
      {
        m_value = ( uint )value;
      }
    }

    // Buffer.

    public static int Read( byte[] buffer, int offset )
    {
      uint value;
      
      // Most significant byte first: the bytes 01 02 03 04 at offset give 0x01020304.
      value = (uint)buffer[ offset++ ] << 24;
      value |= (uint)buffer[ offset++ ] << 16;
      value |= (uint)buffer[ offset++ ] << 8;
      value |= buffer[ offset ];

      // unchecked reinterprets the bits, so values above int.MaxValue come back negative rather
      // than throwing.
      return unchecked( ( int )value );
    }

    // Stream

    public static int Read( Stream stream )
    {
      uint result;
      int value;

      value = stream.ReadByte();
      if( value < 0 )
        throw new EndOfStreamException();

      // Each byte is shifted as an int; a byte of 0x80 or more shifted by 24 gives a negative int,
      // whose bits the uint cast keeps.
      result = (uint)( value << 24 );

      value = stream.ReadByte();
      if( value < 0 )
        throw new EndOfStreamException();

      result |= (uint)( value << 16 );

      value = stream.ReadByte();
      if( value < 0 )
        throw new EndOfStreamException();

      result |= (uint)( value << 8 );

      value = stream.ReadByte();
      if( value < 0 )
        throw new EndOfStreamException();

      result |= (uint)value;

      return unchecked( ( int )result );
    }

    public static int Read( Stream stream, ref int count )
    {
      int result = SSHUInt32.Read( stream );
      count += SSHUInt32.Size;

      return result;
    }

    public static int Write( int value, byte[] buffer, int offset )
    {
      byte part;
      // Negative values are written by their bit pattern: -1 becomes FF FF FF FF.
      uint unsigned = unchecked( ( uint )value );

      part = unchecked( ( byte ) ( unsigned >> 24 ) );
      buffer[ offset++ ] = part;

      part = unchecked( ( byte ) ( unsigned >> 16 ) );
      buffer[ offset++ ] = part;

      part = unchecked( ( byte )( unsigned >> 8 ) );
      buffer[ offset++ ] = part;

      part = unchecked( ( byte ) ( unsigned ) );
      buffer[ offset ] = part;

      return SSHUInt32.Size;
    }

    internal static int Write( uint value, byte[] buffer, int offset )
    {
      byte part;

      part = unchecked( ( byte ) (value >> 24) );
      buffer[ offset++ ] = part;

      part = unchecked( (byte)( value >> 16 ) );
      buffer[ offset++ ] = part;

      part = unchecked( ( byte ) ( value >> 8 ) );
      buffer[ offset++ ] = part;

      part = unchecked( ( byte ) ( value ) );
      buffer[ offset ] = part;

      return SSHUInt32.Size;
    }

    public static int Write( int value, Stream stream )
    {
      // Delegates to the uint writer so that both overloads produce the same bytes.
      return SSHUInt32.Write( unchecked(( uint )value ), stream );      
    }

    public static void Write( int value, Stream stream, ref int count )
    {
      int wrote = Write( unchecked(( uint )value), stream );
      count += wrote;
    }

    internal static int Write( uint value, Stream stream )
    {
      byte part;

      // Four WriteByte calls, high byte first.
      part = unchecked( ( byte )(value >> 24) );
      stream.WriteByte( part );

      part = unchecked( ( byte )( value >> 16 ) );
      stream.WriteByte( part );

      part = unchecked( ( byte ) ( value >> 8 ) );
      stream.WriteByte( part );

      part = unchecked( ( byte ) ( value ) );
      stream.WriteByte( part );

      return SSHUInt32.Size;
    }

    public void Increment()
    {
      // Wraps from uint.MaxValue to 0 unless overflow checking is enabled for the build.
      m_value++;
    }

    public void Decrement()
    {
      m_value--;
    }
  }
}
