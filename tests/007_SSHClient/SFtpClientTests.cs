using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xceed.SSH.Client;
using Xceed.SSH.SFtp;
using Xunit;

namespace Tests.SSHClient
{
  /// <summary>End to end against Debian's sftp-server through SFtpClient, and the licence gate.</summary>
  [Collection( "sshd" )]
  public class SFtpClientTests
  {
    private readonly SshdFixture m_sshd;

    public SFtpClientTests( SshdFixture sshd )
    {
      m_sshd = sshd;
    }

    [Fact]
    public void FileAndFolderOperations()
    {
      SSHClientTests.Within( 60, () =>
      {
        var client = SSHClientTests.Connect( m_sshd.Port );
        string local = null;
        try
        {
          client.Authenticate( SshdFixture.User, SshdFixture.Password );
          var sftp = new SFtpClient();
          sftp.Connect( client );

          // Paths come back with the file-system separator, '\'.
          Attrs attributes;
          string home = sftp.GetRealPath( ".", out attributes );
          Assert.Equal( "\\home\\" + SshdFixture.User, home );
          Assert.Equal( SFtpConstants.ItemType.Directory, attributes.Type );

          string folder = home + "\\e2e-" + Guid.NewGuid().ToString( "N" );
          local = SFtpClient.ToSftpPath( folder );
          sftp.CreateDirectory( folder, new Attrs() );
          Assert.True( sftp.FolderExists( folder ) );
          sftp.CreateDirectory( folder + "\\sub", new Attrs() );
          sftp.CreateFile( folder + "\\empty.txt", new Attrs() );

          // Upload in several writes, each larger than one channel packet, past the server's channel window.
          var data = new byte[ 2300000 ];
          new Random( 7 ).NextBytes( data );
          byte[] handle = sftp.OpenWrite( folder + "\\data.bin", true, FileShare.None );
          for( int offset = 0; offset < data.Length; offset += 100000 )
            sftp.WriteFile( handle, offset, data, offset, Math.Min( 100000, data.Length - offset ) );
          sftp.CloseHandle( handle );
          Assert.Equal( data, File.ReadAllBytes( local + "/data.bin" ) );

          // Download through ReadFile (by the read stream).
          var copy = new MemoryStream();
          using( var stream = new SFtpReadStream( sftp, sftp.OpenRead( folder + "\\data.bin", FileShare.Read ) ) )
            stream.CopyTo( copy, 65536 );
          Assert.Equal( data, copy.ToArray() );

          Assert.True( sftp.FileExists( folder + "\\data.bin" ) );
          Assert.False( sftp.FileExists( folder + "\\sub" ) );          // an item of the other type
          Assert.False( sftp.FolderExists( folder + "\\data.bin" ) );
          Assert.False( sftp.FileExists( folder + "\\missing.bin" ) );
          Assert.False( sftp.FolderExists( folder + "\\missing" ) );

          Attrs fileAttributes = sftp.GetFileAttributes( folder + "\\data.bin", SFtpSession.DefaultSFtpAttributes );
          Assert.Equal( data.Length, ( long )fileAttributes.Size );
          var modified = new DateTime( 2020, 5, 17, 10, 30, 0, DateTimeKind.Utc );
          fileAttributes.AccessDateTime = modified;
          fileAttributes.ModifyDateTime = modified;
          sftp.SetFileAttributes( folder + "\\data.bin", fileAttributes,
            SFtpConstants.ValidAttributeFlags.AccessDateTime | SFtpConstants.ValidAttributeFlags.ModifyDateTime );
          Assert.Equal( modified, File.GetLastWriteTimeUtc( local + "/data.bin" ) );
          Assert.Equal( modified, sftp.GetFileAttributes( folder + "\\data.bin", SFtpSession.DefaultSFtpAttributes ).ModifyDateTime.Value.ToUniversalTime() );

          var items = sftp.ReadDirectory( folder ).SelectMany( n => n.FilenameAttributesPairs ).ToDictionary( p => p.Filename );
          Assert.Equal( new[] { ".", "..", "data.bin", "empty.txt", "sub" }, items.Keys.OrderBy( k => k, StringComparer.Ordinal ) );
          Assert.Equal( SFtpConstants.ItemType.Directory, items[ "sub" ].Attributes.Type );
          Assert.Equal( SFtpConstants.ItemType.File, items[ "data.bin" ].Attributes.Type );
          Assert.Equal( data.Length, ( long )items[ "data.bin" ].Attributes.Size );
          Assert.Equal( 0, ( long )items[ "empty.txt" ].Attributes.Size );

          sftp.RenameItem( folder + "\\data.bin", folder + "\\renamed.bin" );
          Assert.False( File.Exists( local + "/data.bin" ) );
          Assert.True( sftp.FileExists( folder + "\\renamed.bin" ) );

          var missing = Assert.Throws<SFtpStatusResponseException>( () => sftp.OpenRead( folder + "\\missing.bin", FileShare.Read ) );
          Assert.Equal( SFtpConstants.StatusResponse.NoSuchFile, missing.StatusResponse.Code );

          sftp.RemoveFile( folder + "\\renamed.bin" );
          sftp.RemoveFile( folder + "\\empty.txt" );
          sftp.RemoveDirectory( folder + "\\sub" );
          sftp.RemoveDirectory( folder );
          Assert.False( Directory.Exists( local ) );

          sftp.Disconnect();
        }
        finally
        {
          SSHClientTests.Close( client );
          if( local != null && Directory.Exists( local ) )
            Directory.Delete( local, true );
        }
      } );
    }

    [Fact]
    public void VersionRootAndStreamsClosedThenDisposed()
    {
      SSHClientTests.Within( 60, () =>
      {
        var client = SSHClientTests.Connect( m_sshd.Port );
        string file = null;
        try
        {
          client.Authenticate( SshdFixture.User, SshdFixture.Password );
          var sftp = new SFtpClient();
          sftp.Connect( client );

          // The default asks for version 6; sftp-server answers 3, which the client takes.
          Assert.Equal( 6, sftp.SFtpClientProtocolVersion );
          Assert.Equal( 3, sftp.SFtpServerProtocolVersion );

          // The root folder lists "/", not the home folder; version 3 entries carry no attribute bits.
          var root = sftp.ReadDirectory( "\\" ).SelectMany( n => n.FilenameAttributesPairs ).ToDictionary( p => p.Filename );
          Assert.Contains( "etc", root.Keys );
          Assert.Equal( FileAttributes.Directory, SFtpSession.ToFileSystemFileAttributes( root[ "etc" ].Attributes ) );

          // Closing and then disposing a stream closes its handle once: sftp-server gives the freed
          // handle to the next open, which must stay open.
          Attrs attributes;
          file = sftp.GetRealPath( ".", out attributes ) + "\\closed-" + Guid.NewGuid().ToString( "N" );
          var writer = new SFtpWriteStream( sftp, sftp.OpenWrite( file, true, FileShare.None ) );
          writer.Write( new byte[] { 1, 2, 3 }, 0, 3 );
          writer.Close();
          byte[] handle = sftp.OpenRead( file, FileShare.Read );
          writer.Dispose();
          Assert.Equal( 3, sftp.ReadFile( handle, 0, new byte[ 8 ], 0, 8 ) );
          sftp.CloseHandle( handle );

          var reader = new SFtpReadStream( sftp, sftp.OpenRead( file, FileShare.Read ) );
          reader.Close();
          handle = sftp.OpenRead( file, FileShare.Read );
          reader.Dispose();
          Assert.Equal( 3, sftp.ReadFile( handle, 0, new byte[ 8 ], 0, 8 ) );
          sftp.CloseHandle( handle );
          Assert.Equal( FileAttributes.Normal, SFtpSession.ToFileSystemFileAttributes( sftp.GetFileAttributes( file, SFtpSession.DefaultSFtpAttributes ) ) );
        }
        finally
        {
          SSHClientTests.Close( client );
          if( file != null )
            File.Delete( SFtpClient.ToSftpPath( file ) );
        }
      } );
    }

    [Fact]
    public void LicenceGateRefuses()
    {
      SSHClientTests.Within( 20, () =>
      {
        var client = SSHClientTests.Connect( m_sshd.Port );
        try
        {
          client.Authenticate( SshdFixture.User, SshdFixture.Password );
          Assert.Throws<LicenseException>( () => new SFtpSession( client ) );
          Assert.Throws<LicenseException>( () => Xceed.SSH.Client.Licenser.LicenseKey = "not-a-key" );
          Assert.Throws<LicenseException>( () => Xceed.SSH.Client.Licenser.LicenseKey = string.Empty );
        }
        finally
        {
          SSHClientTests.Close( client );
        }
      } );
    }
  }
}
