using System.IO;
using System.Text;
using Xceed.SSH.Core;
using Xunit;

namespace Tests.SSH
{
  public class SSHDataTypesTests
  {
    [Fact]
    public void EachDataTypeReadsBackWhatItWritesAndReportsTheBytesWritten()
    {
      var stream = new MemoryStream();
      var mpint = new byte[] { 0x00, 0x80, 0x01 };

      Assert.Equal( 1, SSHByte.Write( 0xAB, stream ) );
      Assert.Equal( 1, SSHBool.Write( true, stream ) );
      Assert.Equal( 2, SSHUInt16.Write( unchecked( ( short )0xBEEF ), stream ) );
      Assert.Equal( 4, SSHUInt32.Write( unchecked( ( int )0xDEADBEEF ), stream ) );
      Assert.Equal( 8, SSHUInt64.Write( unchecked( ( long )0x0102030405060708 ), stream ) );
      Assert.Equal( 4 + 8, SSHString.Write( "h\u00e9llo w", Encoding.UTF8, stream ) );
      Assert.Equal( 4 + 15, SSHNameList.Write( stream, "aes128-cbc", "none" ) );
      Assert.Equal( 4 + 3, SSHMPInt.Write( mpint, stream ) );

      var buffer = new byte[ 2 ];
      Assert.Equal( 2, SSHUInt16.Write( 0x1234, buffer, 0 ) );
      Assert.Equal( 0x1234, SSHUInt16.Read( buffer, 0 ) );

      stream.Position = 0;
      int count = 0;
      Assert.Equal( 0xAB, SSHByte.Read( stream ) );
      Assert.True( SSHBool.Read( stream ) );
      Assert.Equal( unchecked( ( short )0xBEEF ), SSHUInt16.Read( stream ) );
      Assert.Equal( unchecked( ( int )0xDEADBEEF ), SSHUInt32.Read( stream ) );
      Assert.Equal( 0x0102030405060708, SSHUInt64.Read( stream ) );
      Assert.Equal( "h\u00e9llo w", SSHString.Read( stream, Encoding.UTF8 ) );
      Assert.Equal( new[] { "aes128-cbc", "none" }, SSHNameList.Read( stream ) );
      byte[] readMPInt;
      SSHMPInt.Read( stream, out readMPInt, false, ref count );
      Assert.Equal( mpint, readMPInt );
      Assert.Equal( stream.Length, stream.Position );
    }

    [Fact]
    public void StreamReadsTakeDataInPiecesIntoTheGivenOffsetAndCountTheLengthPrefix()
    {
      var stream = new ChunkedStream();
      var mpint = new byte[] { 0x00, 0x80, 0x01, 0x02, 0x03 };
      int wrote = SSHString.Write( "names", Encoding.ASCII, stream ) + SSHString.Write( mpint, stream ) + SSHMPInt.Write( mpint, stream );
      SSHString.Write( new byte[] { 7, 8, 9 }, stream );
      stream.Write( mpint, 0, mpint.Length );
      stream.Position = 0;

      int count = 0;
      byte[] bytes, readMPInt;
      Assert.Equal( "names", SSHString.Read( stream, Encoding.ASCII, ref count ) );
      SSHString.Read( stream, out bytes, ref count );
      SSHMPInt.Read( stream, out readMPInt, false, ref count );
      Assert.Equal( wrote, count );
      Assert.Equal( mpint, bytes );
      Assert.Equal( mpint, readMPInt );

      var part = new byte[] { 1, 2, 0, 0, 0 };
      Assert.Equal( 3, SSHString.Read( stream, 16, part, 2, 3 ) );
      Assert.Equal( new byte[] { 1, 2, 7, 8, 9 }, part );

      var raw = new byte[ 5 ];
      Assert.Equal( 5, SSHByte.Read( stream, raw, 0, 5 ) );
      Assert.Equal( mpint, raw );
    }
  }
}
