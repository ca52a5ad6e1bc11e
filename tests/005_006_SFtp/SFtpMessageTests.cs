using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xceed.SSH.Core;
using Xceed.SSH.SFtp;
using Xunit;
using Flags = Xceed.SSH.SFtp.SFtpConstants.ValidAttributeFlags;
using ItemType = Xceed.SSH.SFtp.SFtpConstants.ItemType;
using Bits = Xceed.SSH.SFtp.SFtpConstants.FileAttributeBits;
using Access = Xceed.SSH.SFtp.SFtpConstants.AccessFlags;
using Open = Xceed.SSH.SFtp.SFtpConstants.OpenFileFlags;

namespace Tests.SFtpMessages
{
  // An SFtp engine that negotiated the given version.
  class SFtpAt : SFtp
  {
    public SFtpAt( int version ) { ServerVersionInternal = new VersionPayload { Version = version }; }
  }

  public class SFtpMessageTests
  {
    static readonly DateTime Access1 = new DateTime( 2020, 5, 6, 7, 8, 9, DateTimeKind.Utc );
    static readonly DateTime Modify1 = new DateTime( 2021, 1, 2, 3, 4, 5, DateTimeKind.Utc ).AddTicks( 1234567 );

    static byte[] Write( Attrs a )
    {
      var ms = new MemoryStream();
      int wrote = a.WritePayload( ms );
      Assert.Equal( ms.Length, wrote );
      Assert.Equal( wrote, Attrs.GetSize( a ) );
      return ms.ToArray();
    }

    static Attrs Read( byte[] data, int version )
    {
      var a = new Attrs { Version = version };
      int count = 0;
      var ms = new MemoryStream( data );
      a.ReadPayload( ms, ref count );
      Assert.Equal( data.Length, ms.Position );
      return a;
    }

    static Attrs Sample( int version )
    {
      return new Attrs { Version = version, Type = ItemType.Directory, Size = 1L << 40, AccessDateTime = Access1, ModifyDateTime = Modify1 };
    }

    [Fact]
    public void AttrsV6_ReadsBackWhatItWrites()
    {
      Attrs a = Sample( 6 );
      a.CreateDateTime = Access1.AddDays( -1 );
      a.FileAttributes = Bits.SSH_FILEXFER_ATTR_HIDDEN | Bits.SSH_FILEXFER_ATTR_READONLY;
      a.ValidFileAttributes = Bits.SSH_FILEXFER_ATTR_HIDDEN | Bits.SSH_FILEXFER_ATTR_READONLY | Bits.SSH_FILEXFER_ATTR_SYSTEM;

      Attrs b = Read( Write( a ), 6 );

      Assert.Equal( a.ValidAttributeFlags, b.ValidAttributeFlags );
      Assert.Equal( ItemType.Directory, b.Type );
      Assert.Equal( a.Size, b.Size );
      Assert.Equal( Access1, b.AccessDateTime.Value.ToUniversalTime() );
      Assert.Equal( Modify1, b.ModifyDateTime.Value.ToUniversalTime() );  // with its subseconds
      Assert.Equal( a.CreateDateTime, b.CreateDateTime.Value.ToUniversalTime() );
      Assert.Equal( a.FileAttributes, b.FileAttributes );
      Assert.Equal( a.ValidFileAttributes, b.ValidFileAttributes );
    }

    [Fact]
    public void AttrsV3_ReadsBackWhatItWrites_WholeSecondsNoCreateTime()
    {
      Attrs a = Sample( 3 );
      a.CreateDateTime = Access1;  // no place in version 3
      a.FileAttributes = Bits.SSH_FILEXFER_ATTR_HIDDEN;

      byte[] data = Write( a );
      Assert.Equal( new byte[] { 0, 0, 0, 9 }, data.Take( 4 ) );  // SIZE | ACMODTIME
      Assert.Equal( 4 + 8 + 4 + 4, data.Length );

      Attrs b = Read( data, 3 );
      Assert.Equal( Flags.Size | Flags.AccessDateTime | Flags.ModifyDateTime, b.ValidAttributeFlags );
      Assert.Equal( a.Size, b.Size );
      Assert.Equal( Access1, b.AccessDateTime.Value.ToUniversalTime() );
      Assert.Equal( Modify1.AddTicks( -1234567 ), b.ModifyDateTime.Value.ToUniversalTime() );
      Assert.Null( b.CreateDateTime );
      Assert.Null( b.FileAttributes );
      Assert.Equal( ItemType.Unknown, b.Type );  // no permissions: type unknown

      // What was read (uid/gid and permissions too) is written back the same.
      byte[] full = { 0, 0, 0, 6, 0, 0, 3, 232, 0, 0, 0, 100, 0, 0, 0x81, 0xA4 };
      Assert.Equal( full, Write( Read( full, 3 ) ) );
    }

    [Theory]
    [InlineData( 0x41ED, ItemType.SSH_FILEXFER_TYPE_DIRECTORY )]  // 040755
    [InlineData( 0x81A4, ItemType.SSH_FILEXFER_TYPE_REGULAR )]    // 0100644
    [InlineData( 0xA1FF, ItemType.SSH_FILEXFER_TYPE_SYMLINK )]    // 0120777
    [InlineData( 0x01A4, ItemType.SSH_FILEXFER_TYPE_UNKNOWN )]    // no file type bits
    public void AttrsV3_TypeFromPermissions( int permissions, ItemType expected )
    {
      byte[] data = { 0, 0, 0, 4, 0, 0, ( byte )( permissions >> 8 ), ( byte )permissions };
      Assert.Equal( expected, Read( data, 3 ).Type );
    }

    [Fact]
    public void Attrs_WritingHonoursForcedFlags()
    {
      Attrs a = Sample( 6 );
      a.ForcedValidAttributeFlags = Flags.ModifyDateTime | Flags.SSH_FILEXFER_ATTR_SUBSECOND_TIMES;

      Attrs b = Read( Write( a ), 6 );
      Assert.Null( b.Size );
      Assert.Null( b.AccessDateTime );
      Assert.Equal( Modify1, b.ModifyDateTime.Value.ToUniversalTime() );

      // Version 3 sends both times or none: the modify time alone takes the known access time along.
      a.Version = 3;
      a.ForcedValidAttributeFlags = Flags.ModifyDateTime | Flags.FileAttributes;
      b = Read( Write( a ), 3 );
      Assert.Null( b.Size );
      Assert.Equal( Access1, b.AccessDateTime.Value.ToUniversalTime() );

      // Unforced, everything valid is sent.
      a.ForcedValidAttributeFlags = null;
      Assert.Equal( a.Size, Read( Write( a ), 3 ).Size );
    }

    static T RoundTrip<T>( T payload, int version ) where T : SSHPacketPayload, new()
    {
      if( payload is IRequiresSFtp )
        ( ( IRequiresSFtp )payload ).SFtp = new SFtpAt( version );

      var ms = new MemoryStream();
      int count = 0;
      payload.Write( ms, ref count );
      Assert.Equal( ms.Length, payload.GetCurrentSize() );

      var read = new T();
      if( read is IRequiresSFtp )
        ( ( IRequiresSFtp )read ).SFtp = new SFtpAt( version );

      ms.Position = 0;
      read.Read( ms );
      Assert.Equal( ms.Length, ms.Position );
      return read;
    }

    static readonly byte[] Handle = { 1, 2, 3, 250 };

    [Theory]
    [InlineData( 3 )]
    [InlineData( 6 )]
    public void RequestPayloads_ReadBackWhatTheyWrite( int version )
    {
      Assert.Equal( 5, RoundTrip( new InitPayload { Version = 5 }, version ).Version );
      Assert.Equal( Handle, RoundTrip( new CloseHandlePayload { RequestID = 7, Handle = Handle }, version ).Handle );
      Assert.Equal( "/a/é", RoundTrip( new RemoveFilePayload { RequestID = 7, Filename = "/a/é" }, version ).Filename );
      Assert.Equal( "/d", RoundTrip( new RemoveDirectoryPayload { RequestID = 7, Path = "/d" }, version ).Path );
      Assert.Equal( "/d", RoundTrip( new OpenDirectoryPayload { RequestID = 7, Path = "/d" }, version ).Path );
      Assert.Equal( Handle, RoundTrip( new ReadDirectoryPayload { RequestID = 7, Handle = Handle }, version ).Handle );

      var read = RoundTrip( new ReadFilePayload { RequestID = 9, Handle = Handle, Offset = 1L << 33, ReadLength = 31744 }, version );
      Assert.Equal( new object[] { 9, Handle, 1L << 33, 31744 }, new object[] { read.RequestID, read.Handle, read.Offset, read.ReadLength } );

      var mkdir = RoundTrip( new CreateDirectoryPayload { RequestID = 7, Path = "/d", Attributes = Sample( 6 ) }, version );
      Assert.Equal( new object[] { "/d", 1L << 40 }, new object[] { mkdir.Path, mkdir.Attributes.Size } );

      var stat = RoundTrip( new GetFileAttributesPayload { RequestID = 7, Path = "/f", Flags = Flags.Size }, version );
      Assert.Equal( new object[] { "/f", version < 4 ? Flags.None : Flags.Size }, new object[] { stat.Path, stat.Flags } );

      var real = new RealPathPayload { RequestID = 7, OriginalPath = "a", ControlByte = SFtpConstants.RealPathControl.Stat_If };
      real.ComposePaths.AddRange( new[] { "b", "/c" } );
      var realRead = RoundTrip( real, version );
      Assert.Equal( "a", realRead.OriginalPath );
      Assert.Equal( version < 6 ? null : real.ControlByte, realRead.ControlByte );  // version 3 sends the path alone
      Assert.Equal( version < 6 ? new string[ 0 ] : new[] { "b", "/c" }, realRead.ComposePaths );

      var open = RoundTrip( new OpenFilePayload { RequestID = 7, Filename = "/f", DesiredAccess = Access.ACE4_READ_DATA, Flags = Open.SSH_FXF_OPEN_EXISTING, Attributes = Sample( 6 ) }, version );
      Assert.Equal( new object[] { "/f", Access.ACE4_READ_DATA, Open.SSH_FXF_OPEN_EXISTING, 1L << 40 }, new object[] { open.Filename, open.DesiredAccess, open.Flags, open.Attributes.Size } );

      var setstat = RoundTrip( new SetFileAttributesPayload( Sample( 6 ) ) { RequestID = 7, Path = "/f" }, version );
      Assert.Equal( new object[] { "/f", 1L << 40 }, new object[] { setstat.Path, setstat.Attributes.Size } );

      var write = RoundTrip( new WriteFilePayload { RequestID = 7, Handle = Handle, Offset = 5, Data = new byte[] { 9, 8, 7, 6 }, DataOffset = 1, DataCount = 2 }, version );
      Assert.Equal( new byte[] { 8, 7 }, write.Data );

      var rename = RoundTrip( new RenameFilePayload { RequestID = 7, OldPath = "/a", NewPath = "/b", Flags = SFtpConstants.RenameFlags.Overwrite }, version );
      Assert.Equal( new object[] { "/a", "/b", SFtpConstants.RenameFlags.Overwrite }, new object[] { rename.OldPath, rename.NewPath, rename.Flags } );
    }

    [Theory]
    [InlineData( 3 )]
    [InlineData( 6 )]
    public void ResponsePayloads_ReadBackWhatTheyWrite( int version )
    {
      Assert.Equal( Handle, RoundTrip( new HandleResponsePayload { RequestID = 7, Handle = Handle }, version ).Handle );
      Assert.Equal( Handle, RoundTrip( new DataResponsePayload { RequestID = 7, Data = Handle }, version ).Data );
      Assert.Equal( 1L << 40, RoundTrip( new AttrsResponsePayload { RequestID = 7, Attributes = Sample( 6 ) }, version ).Attributes.Size );

      var status = RoundTrip( new StatusResponsePayload { RequestID = 7, Code = SFtpConstants.StatusResponse.NoSuchPath, Message = "gone", LanguageTag = "en" }, version );
      Assert.Equal( new object[] { 7, SFtpConstants.StatusResponse.NoSuchPath, "gone", "en" }, new object[] { status.RequestID, status.Code, status.Message, status.LanguageTag } );

      var name = new NameResponsePayload { RequestID = 8, EndOfList = true, FilenameAttributesPairs = new[] {
        new FilenameAttributesPair { Filename = "d", LongName = "drwxr-xr-x 1 u g 0 Jan 1 d", Attributes = Sample( 6 ) },
        new FilenameAttributesPair { Filename = "f", LongName = "-rw-r--r-- 1 u g 5 Jan 1 f", Attributes = new Attrs { Size = 5 } } } };
      var nameRead = RoundTrip( name, version );
      Assert.Equal( 8, nameRead.RequestID );
      Assert.Equal( new[] { "d", "f" }, nameRead.FilenameAttributesPairs.Select( p => p.Filename ) );
      Assert.Equal( new long?[] { 1L << 40, 5 }, nameRead.FilenameAttributesPairs.Select( p => p.Attributes.Size ) );
      Assert.Equal( version < 6 ? "-rw-r--r-- 1 u g 5 Jan 1 f" : null, nameRead.FilenameAttributesPairs[ 1 ].LongName );
      Assert.Equal( version >= 6, nameRead.EndOfList );  // version 3 has no end-of-list
      if( version >= 6 )
        Assert.Equal( ItemType.Directory, nameRead.FilenameAttributesPairs[ 0 ].Attributes.Type );
    }

    // The requests SFtpClient and SFtp make: plain requests and version 6 values, translated per version.
    [Theory]
    [InlineData( Access.Write | Access.Truncate, Open.Create | Open.BlockWrite, 0x1A,
      Access.ACE4_WRITE_DATA | Access.ACE4_WRITE_ATTRIBUTES, Open.SSH_FXF_CREATE_TRUNCATE | Open.SSH_FXF_BLOCK_WRITE )]
    [InlineData( Access.Write | Access.Truncate | Access.Create, Open.Create | Open.Exclusive, 0x3A,
      Access.ACE4_WRITE_DATA | Access.ACE4_WRITE_ATTRIBUTES, Open.SSH_FXF_CREATE_NEW )]
    [InlineData( Access.Read | Access.Links, Open.Read | Open.BlockRead, 0x01,
      Access.ACE4_READ_DATA | Access.ACE4_READ_ATTRIBUTES, Open.SSH_FXF_OPEN_EXISTING | Open.SSH_FXF_BLOCK_READ )]
    [InlineData( Access.ACE4_WRITE_DATA | Access.ACE4_WRITE_ATTRIBUTES, Open.SSH_FXF_CREATE_NEW, 0x2A,
      Access.ACE4_WRITE_DATA | Access.ACE4_WRITE_ATTRIBUTES, Open.SSH_FXF_CREATE_NEW )]
    public void OpenFilePayload_TranslatesFlags( Access access, Open flags, int pflagsV3, Access accessV6, Open flagsV6 )
    {
      Func<int, byte[]> written = version =>
      {
        var payload = new OpenFilePayload { RequestID = 1, Filename = "f", DesiredAccess = access, Flags = flags, SFtp = new SFtpAt( version ) };
        var ms = new MemoryStream();
        int count = 0;
        payload.Write( ms, ref count );
        return ms.ToArray().Skip( 1 + 4 + 4 + 1 ).Take( 8 ).ToArray();  // after type, id and "f"
      };
      Func<byte[], int, uint> u32 = ( b, i ) => ( uint )( b[ i ] << 24 | b[ i + 1 ] << 16 | b[ i + 2 ] << 8 | b[ i + 3 ] );

      Assert.Equal( ( uint )pflagsV3, u32( written( 3 ), 0 ) );
      Assert.Equal( ( SFtpConstants.OpenFileFlagsV3 )pflagsV3, OpenFilePayload.ToOpenFileFlagsV3( access, flags ) );
      byte[] v6 = written( 6 );
      Assert.Equal( accessV6, ( Access )u32( v6, 0 ) );
      Assert.Equal( flagsV6, ( Open )u32( v6, 4 ) );
    }

    [Theory]
    [InlineData( "" )]
    [InlineData( "ABCDE-12345-FGHIJ-67890" )]
    public void Licensers_RefuseEveryKey( string key )
    {
      Assert.Throws<LicenseException>( () => Xceed.SSH.SFtp.Licenser.LicenseKey = key );
      Assert.Throws<LicenseException>( () => Xceed.FileSystem.Licenser.LicenseKey = key );
      Assert.Equal( "", Xceed.SSH.SFtp.Licenser.LicenseKey );
      Assert.Equal( "", Xceed.FileSystem.Licenser.LicenseKey );
    }
  }
}
