using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xceed.SSH;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;
using Xunit;

namespace Tests.SSH
{
  public class SSHTransportTests
  {
    private static SSHConnectionManager Connect( SSHTransportLayerProtocol transport, PipeStream input, Stream output )
    {
      var connectionManager = new SSHConnectionManager( new PipeIOProvider( input, output ), new SSHProtocolsProvider(), null );
      connectionManager.ReceivePayloadTimeout = 10000;
      connectionManager.OnConnecting();
      transport.Connect( connectionManager );
      return connectionManager;
    }

    private static void Close( SSHTransportLayerProtocol transport, SSHConnectionManager connectionManager )
    {
      if( transport.Connected )
        transport.Disconnect();
      connectionManager.OnConnected( false );
    }

    [Theory]
    [InlineData( "HELLO THERE\r\n", typeof( SSHIdentificationStringException ) )]
    [InlineData( "SSH-1.5-Old\r\n", typeof( UnsupportedSSHProtocolException ) )]
    public void AServerWithoutAnSSH2BannerGivesTheIdentificationError( string banner, Type expected )
    {
      var input = new PipeStream();
      var bytes = Encoding.ASCII.GetBytes( banner );
      input.Write( bytes, 0, bytes.Length );
      input.Fail(); // the peer then drops the connection
      var transport = new SSHTransportLayerProtocol();
      SSHConnectionManager connectionManager = null;

      var task = Task.Run( () => connectionManager = Connect( transport, input, new MemoryStream() ) );

      Assert.True( ( ( IAsyncResult )task ).AsyncWaitHandle.WaitOne( 10000 ), "the banner read hangs" );
      Assert.IsType( expected, task.Exception.InnerException );
    }

    [Fact]
    public void TheIdentificationReaderSkipsOtherLinesAndStopsAtTheLineEnd()
    {
      var stream = new MemoryStream( Encoding.ASCII.GetBytes( "Welcome\r\nSSH-2.0-OpenSSH_9.2p1 Debian-2\r\nREST" ) );
      var reader = new SSHIdentificationStringByteReader();

      reader.ProcessStream( stream );

      Assert.Equal( SSHIdentificationString.ReaderState.Ended, reader.State );
      Assert.Equal( "2.0", reader.ProtocolVersion );
      Assert.Equal( "OpenSSH_9.2p1", reader.SoftwareVersion );
      Assert.Equal( "Debian-2", reader.Comments );
      Assert.Equal( "SSH-2.0-OpenSSH_9.2p1 Debian-2", Encoding.ASCII.GetString( reader.GetRawIDString( false ) ) );
      Assert.Equal( 'R', stream.ReadByte() );
    }

    [Fact]
    public void KeysAreDerivedAndLengthenedAsRfc4253Says()
    {
      var k = new byte[] { 0x00, 0x9F, 0x11, 0x22, 0x33 };
      var h = Enumerable.Range( 1, 20 ).Select( i => ( byte )i ).ToArray();
      var sessionId = Enumerable.Range( 100, 20 ).Select( i => ( byte )i ).ToArray();
      var transport = new SSHTransportLayerProtocol();
      var rsa = new SshRsaPublicKeyAlgorithm();
      byte[][] keys = new byte[ 6 ][];

      transport.DeriveKeys( k, h, sessionId, rsa, out keys[ 0 ], out keys[ 1 ], out keys[ 2 ], out keys[ 3 ], out keys[ 4 ], out keys[ 5 ] );

      Func<byte[][], byte[]> sha1 = parts => new SHA1Managed().ComputeHash( parts.SelectMany( p => p ).ToArray() );
      var mpintK = new byte[] { 0, 0, 0, 5 }.Concat( k ).ToArray();
      for( int i = 0; i < 6; i++ )
        Assert.Equal( sha1( new[] { mpintK, h, new[] { ( byte )( 'A' + i ) }, sessionId } ), keys[ i ] );

      // aes256 wants 32 bytes: K1 || HASH( K || H || K1 ), cut to size; 3des 24; aes128 16.
      var k1 = keys[ 2 ];
      var expected = k1.Concat( sha1( new[] { mpintK, h, k1 } ) ).Take( 32 ).ToArray();
      Assert.Equal( expected, transport.FitKey( rsa, k, h, k1, 256 ) );
      Assert.Equal( k1.Take( 16 ).ToArray(), transport.FitKey( rsa, k, h, k1, 128 ) );
      // 60 bytes take a third hash: K3 = HASH( K || H || K1 || K2 ).
      var k2 = sha1( new[] { mpintK, h, k1 } );
      Assert.Equal( k1.Concat( k2 ).Concat( sha1( new[] { mpintK, h, k1, k2 } ) ).ToArray(), transport.FitKey( rsa, k, h, k1, 480 ) );

      // UseNewKeys gives aes256-cbc its 32-byte key and an IV of its 16-byte block.
      var aes256 = transport.EncryptionAlgorithmFactory.Create( "aes256-cbc" );
      transport.UseNewKeys( k, h, rsa, aes256, null, null, keys[ 0 ], k1, null );
      var zero = new byte[ 16 ];
      var aes = new RijndaelManaged { Padding = PaddingMode.None }.CreateEncryptor( expected, keys[ 0 ].Take( 16 ).ToArray() );
      Assert.Equal( aes.TransformFinalBlock( zero, 0, 16 ), aes256.CurrentTransform.TransformFinalBlock( zero, 0, 16 ) );
    }

    [Fact]
    public void TheNoneCipherPassesDataUnchangedThroughACryptoStream()
    {
      var data = Enumerable.Range( 1, 13 ).Select( i => ( byte )i ).ToArray();
      var output = new MemoryStream();

      using( var crypto = new CryptoStream( output, new NoEncryptionAlgorithm(), CryptoStreamMode.Write ) )
        crypto.Write( data, 0, data.Length );

      Assert.Equal( data, output.ToArray() );
    }

    [Fact]
    public void ACompressedPayloadIsSentWithTheLengthOfItsCompressedForm()
    {
      var input = new PipeStream();
      var banner = Encoding.ASCII.GetBytes( "SSH-2.0-Peer\r\n" );
      input.Write( banner, 0, banner.Length );
      var output = new MemoryStream();
      var sender = new SSHTransportLayerProtocol();
      var manager = Connect( sender, input, output );
      try
      {
        sender.UseNewKeysClientToServer( manager.PacketIOManager, new byte[ 1 ], new byte[ 20 ], new SshRsaPublicKeyAlgorithm(),
          new NoEncryptionAlgorithm(), new NoDataIntegrityAlgorithm(), new DoublingCompression(), new byte[ 0 ], new byte[ 0 ], new byte[ 0 ] );
        int start = ( int )output.Length;
        manager.PacketIOManager.SendPayload( new IgnorePayload { Data = new byte[] { 1, 2, 3 } } );

        var packet = output.ToArray().Skip( start ).ToArray();
        int packetLength = SSHUInt32.Read( packet, 0 );
        Assert.Equal( 4 + packetLength, packet.Length );
        Assert.Equal( new byte[] { 2, 2, 0, 0, 0, 0, 0, 0, 3, 3, 1, 1, 2, 2, 3, 3 }, packet.Skip( 5 ).Take( packetLength - 1 - packet[ 4 ] ) );
      }
      finally
      {
        Close( sender, manager );
      }
    }

    [Theory]
    [InlineData( "aes128-cbc", "hmac-sha1" )]
    [InlineData( "aes256-cbc", "hmac-sha1-96" )]
    [InlineData( "3des-cbc", "hmac-md5" )]
    [InlineData( "aes128-cbc", "hmac-md5-96" )]
    public void PacketsPassEncryptedAndAuthenticatedAfterNewKeys( string cipher, string mac )
    {
      var k = new byte[] { 0x01, 0x02, 0x03 };
      var h = new byte[ 20 ];
      var iv = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 };
      var key = iv.Reverse().ToArray();
      var macKey = iv.Select( b => ( byte )( b * 3 ) ).ToArray();
      var rsa = new SshRsaPublicKeyAlgorithm();

      var senderInput = new PipeStream();
      var receiverInput = new PipeStream();
      var banner = Encoding.ASCII.GetBytes( "SSH-2.0-Peer\r\n" );
      senderInput.Write( banner, 0, banner.Length );

      var sender = new SSHTransportLayerProtocol();
      var receiver = new SSHTransportLayerProtocol();
      var senderManager = Connect( sender, senderInput, receiverInput );
      var receiverManager = Connect( receiver, receiverInput, new MemoryStream() );
      try
      {
        receiverManager.PacketIOManager.AddPacketPayloadType<ChannelDataPayload>( ChannelDataPayloadBase.PacketID );
        receiver.NewEncryptionAlgorithmServerToClient = receiver.EncryptionAlgorithmFactory.Create( cipher );
        receiver.NewDataIntegrityAlgorithmServerToClient = receiver.DataIntegrityAlgorithmFactory.Create( mac );
        receiver.NewCompressionAlgorithmServerToClient = new NoCompressionAlgorithm();
        receiver.NewEncryptionIVServerToClient = iv;
        receiver.NewEncryptionKeyServerToClient = key;
        receiver.NewIntegrityKeyServerToClient = macKey;

        // Each side installs its own sending keys first, as the connection manager does.
        receiver.UseNewKeysClientToServer( receiverManager.PacketIOManager, k, h, rsa,
          receiver.EncryptionAlgorithmFactory.Create( cipher ), receiver.DataIntegrityAlgorithmFactory.Create( mac ), new NoCompressionAlgorithm(),
          iv, key, macKey );
        sender.UseNewKeysClientToServer( senderManager.PacketIOManager, k, h, rsa,
          sender.EncryptionAlgorithmFactory.Create( cipher ), sender.DataIntegrityAlgorithmFactory.Create( mac ), new NoCompressionAlgorithm(),
          iv, key, macKey );

        var sizes = new[] { 1, 100, 5000 };
        foreach( var size in sizes )
          senderManager.PacketIOManager.SendPayload( new ChannelDataPayload { RecipientChannel = size, Data = Enumerable.Repeat( ( byte )size, size ).ToArray() } );

        foreach( var size in sizes )
        {
          var payload = receiverManager.PacketIOManager.ReceivePayload<ChannelDataPayload>();
          Assert.Equal( size, payload.RecipientChannel );
          Assert.Equal( Enumerable.Repeat( ( byte )size, size ), payload.Data );
        }
        Assert.Equal( cipher, receiver.EncryptionAlgorithmServerToClient.ToString() );
      }
      finally
      {
        Close( sender, senderManager );
        Close( receiver, receiverManager );
      }
    }
  }
}
