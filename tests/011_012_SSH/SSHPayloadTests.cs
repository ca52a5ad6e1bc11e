using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;
using Xunit;

namespace Tests.SSH
{
  public class SSHPayloadTests
  {
    private static byte[] NameList( string names )
    {
      var stream = new MemoryStream();
      SSHString.Write( names, Encoding.ASCII, stream );
      return stream.ToArray();
    }

    internal static byte[] Bytes( SSHPacketPayload payload )
    {
      var stream = new MemoryStream();
      int count = 0;
      payload.Write( stream, ref count );
      Assert.Equal( stream.Length, count );
      Assert.Equal( stream.Length, payload.GetCurrentSize() );
      return stream.ToArray();
    }

    [Fact]
    public void KeyExchangeInitReadsAndWritesTheExactBytesHashed()
    {
      var cookie = Enumerable.Range( 1, 16 ).Select( i => ( byte )i ).ToArray();
      // RFC 4253 7.1, as a server sends it; the empty name in the second list must survive in the hashed bytes.
      var wire = new byte[] { 20 }.Concat( cookie )
        .Concat( NameList( "diffie-hellman-group14-sha1,diffie-hellman-group1-sha1" ) ).Concat( NameList( "ssh-rsa,,ssh-dss" ) )
        .Concat( NameList( "aes128-cbc" ) ).Concat( NameList( "3des-cbc" ) ).Concat( NameList( "hmac-sha1" ) ).Concat( NameList( "hmac-md5" ) )
        .Concat( NameList( "none" ) ).Concat( NameList( "none" ) ).Concat( NameList( "" ) ).Concat( NameList( "" ) )
        .Concat( new byte[] { 1, 0, 0, 0, 0 } ).ToArray();

      var read = new KeyExchangeInitializationPayload();
      read.Read( new MemoryStream( wire ) );

      Assert.Equal( cookie, read.Cookie );
      Assert.Equal( new[] { "diffie-hellman-group14-sha1", "diffie-hellman-group1-sha1" }, read.KeyExchangeAlgorithms );
      Assert.Equal( new[] { "ssh-rsa", "ssh-dss" }, read.ServerHostKeyAlgorithms );
      Assert.Equal( "3des-cbc", read.EncryptionAlgorithmsServerToClient.Single() );
      Assert.Equal( "hmac-md5", read.MacAlgorithmsServerToClient.Single() );
      Assert.Empty( read.LanguagesClientToServer );
      Assert.True( read.FirstKeyExchangePacketFollows );
      Assert.Equal( wire, read.GetPayloadBytes() );

      var written = new KeyExchangeInitializationPayload( new FixedRandom( cookie ),
        new SSHAlgorithmList( new[] { "diffie-hellman-group14-sha1", "diffie-hellman-group1-sha1" } ), new SSHAlgorithmList( new[] { "ssh-rsa", "", "ssh-dss" } ),
        new SSHAlgorithmList( new[] { "aes128-cbc" } ), new SSHAlgorithmList( new[] { "3des-cbc" } ),
        new SSHAlgorithmList( new[] { "hmac-sha1" } ), new SSHAlgorithmList( new[] { "hmac-md5" } ),
        new SSHAlgorithmList( new[] { "none" } ), new SSHAlgorithmList( new[] { "none" } ), new SSHAlgorithmList(), new SSHAlgorithmList() );
      written.FirstKeyExchangePacketFollows = true;

      Assert.Equal( wire, Bytes( written ) );
      Assert.Equal( wire, written.GetPayloadBytes() );
    }

    [Fact]
    public void PayloadsReadBackWhatTheyWrite()
    {
      var payloads = new SSHPacketPayload[]
      {
        new DisconnectPayload { ReasonCode = 11, Description = "bye \u00e9", LanguageTag = "en" },
        new IgnorePayload { Data = new byte[] { 1, 2 } },
        new UnimplementedPayload { PacketSequenceNumber = 77 },
        new DebugPayload { AlwaysDisplay = true, Message = "m", LanguageTag = "" },
        new ServiceRequestPayload { ServiceName = "ssh-userauth" },
        new ServiceAcceptPayload { ServiceName = "ssh-userauth" },
        new NewKeysPayload(),
        new DiffieHellmanKeyExchangeInitializationPayload { E = new byte[] { 0, 0x80, 1 } },
        new DiffieHellmanKeyExchangeReplyPayload { HostKey = new byte[] { 9 }, F = new byte[] { 0x7F }, Signature = new byte[] { 8, 7 } },
        new ChannelOpenInteractiveSessionPayload { SenderChannel = 1, InitialWindowSize = 0x200000, MaximumPacketSize = 0x8000 },
        new ChannelOpenConfirmationPayload { RecipientChannel = 1, SenderChannel = 0, InitialWindowSize = -1, MaximumPacketSize = 0x8000 },
        new ChannelOpenFailurePayload { RecipientChannel = 1, ReasonCode = 2, Description = "no", LanguageTag = "en" },
        new ChannelWindowAdjustPayload { RecipientChannel = 3, BytesToAdd = 0x10000 },
        new ChannelDataPayload { RecipientChannel = 3, Data = new byte[] { 5, 6, 7 } },
        new ChannelEofPayload { RecipientChannel = 3 },
        new ChannelClosePayload { RecipientChannel = 3 },
        new ChannelSuccessPayload { RecipientChannel = 3 },
        new ChannelFailurePayload { RecipientChannel = 3 },
        new ChannelRequestSubsystemPayload { RecipientChannel = 3, SubsystemName = "sftp", WantReply = true },
      };

      foreach( var payload in payloads )
      {
        var bytes = Bytes( payload );
        var type = payload is ChannelRequestPayload ? typeof( ChannelRequestPayload ) : payload.GetType();
        var read = ( SSHPacketPayload )System.Activator.CreateInstance( type );
        read.Read( new MemoryStream( bytes ) );

        Assert.Equal( bytes, Bytes( read ) );
      }

      var request = new ChannelRequestPayload();
      request.Read( new MemoryStream( Bytes( payloads.Last() ) ) );
      Assert.Equal( "subsystem", request.RequestType );
      Assert.True( request.WantReply );
      Assert.Equal( "sftp", SSHString.Read( request.Data, Encoding.UTF8 ) );
    }

    [Fact]
    public void AKeyBlobReadsBackWhatItWritesAndAnotherFormatIsRefused()
    {
      var algorithm = new SshRsaPublicKeyAlgorithm();
      var publicKey = ( SshRsaPublicKeyPayload )algorithm.CreatePublicKeyPayload();
      publicKey.E = new byte[] { 1, 0, 1 };
      publicKey.N = new byte[] { 0, 0xC3, 0x55, 0x01 };
      var blob = publicKey.GetPayload();
      var readPublicKey = algorithm.CreatePublicKeyPayload();
      readPublicKey.ReadPayload( blob );
      Assert.Equal( blob, readPublicKey.GetPayload() );

      Assert.Throws<SSHPublicKeyAlgorithmException>( () => new SshDssPublicKeyAlgorithm().CreatePublicKeyPayload().ReadPayload( blob ) );
    }

    private class FixedRandom : RandomNumberGenerator
    {
      private readonly byte[] m_bytes;

      public FixedRandom( byte[] bytes )
      {
        m_bytes = bytes;
      }

      public override void GetBytes( byte[] data )
      {
        System.Buffer.BlockCopy( m_bytes, 0, data, 0, data.Length );
      }
    }
  }
}
