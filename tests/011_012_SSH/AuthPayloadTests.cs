using System.IO;
using System.Linq;
using System.Text;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;
using Xunit;

namespace Tests.SSH
{
  public class AuthPayloadTests
  {
    private static T RoundTrip<T>( T payload ) where T : SSHPacketPayload, new()
    {
      byte[] bytes = SSHPayloadTests.Bytes( payload );
      Assert.Equal( payload.ID, bytes[ 0 ] );
      var read = new T();
      var stream = new MemoryStream( bytes );
      read.Read( stream );
      Assert.Equal( bytes.Length, stream.Position );
      Assert.Equal( bytes, SSHPayloadTests.Bytes( read ) );
      return read;
    }

    [Fact]
    public void RequestPayloadsReadBackWhatTheyWrite()
    {
      var none = RoundTrip( new UserAuthenticationRequestPayload { UserName = "usér", ServiceName = "ssh-connection" } );
      Assert.Equal( new object[] { "usér", "ssh-connection", "none" }, new object[] { none.UserName, none.ServiceName, none.MethodName } );

      var password = RoundTrip( new PasswordUserAuthenticationRequestPayload { UserName = "u", ServiceName = "s", Password = "pässword" } );
      Assert.Equal( "pässword", password.Password );
      Assert.Equal( "password", password.MethodName );

      var query = RoundTrip( new PublicKeyUserAuthenticationRequestPayload { UserName = "u", ServiceName = "s", PublicKeyAlgorithmName = "ssh-rsa", PublicKey = new byte[] { 1, 2, 3 } } );
      Assert.Null( query.Signature );
      Assert.Equal( new byte[] { 1, 2, 3 }, query.PublicKey );

      var signed = RoundTrip( new PublicKeyUserAuthenticationRequestPayload { UserName = "u", ServiceName = "s", PublicKeyAlgorithmName = "ssh-dss", PublicKey = new byte[] { 4 }, Signature = new byte[] { 5, 6 } } );
      Assert.Equal( new byte[] { 5, 6 }, signed.Signature );
      Assert.Equal( "ssh-dss", signed.PublicKeyAlgorithmName );

      var interactive = RoundTrip( new KeyboardInteractiveUserAuthenticationRequestPayload { UserName = "u", ServiceName = "s", LanguageTag = "", Submethods = new[] { "pam", "bsdauth" } } );
      Assert.Equal( new[] { "pam", "bsdauth" }, interactive.Submethods );
      Assert.Equal( "keyboard-interactive", interactive.MethodName );
    }

    [Fact]
    public void ServerPayloadsReadBackWhatTheyWrite()
    {
      var failure = new UserAuthenticationFailurePayload { PartialSuccess = true };
      failure.AuthenticationsThatCanContinue.AddRange( new[] { "publickey", "password" } );
      failure = RoundTrip( failure );
      Assert.True( failure.PartialSuccess );
      Assert.Equal( new[] { "publickey", "password" }, failure.AuthenticationsThatCanContinue );
      Assert.Empty( RoundTrip( new UserAuthenticationFailurePayload() ).AuthenticationsThatCanContinue );

      Assert.Single( SSHPayloadTests.Bytes( RoundTrip( new UserAuthenticationSuccessPayload() ) ) );

      var banner = RoundTrip( new UserAuthenticationBannerPayload { Message = "Wélcome\r\n", LanguageTag = "en" } );
      Assert.Equal( "Wélcome\r\n", banner.Message );
      Assert.Equal( "en", banner.LanguageTag );

      var ok = RoundTrip( new UserAuthenticationPublicKeyOkPayload { PublicKeyAlgorithmName = "ssh-rsa", PublicKey = new byte[] { 9, 8 } } );
      Assert.Equal( "ssh-rsa", ok.PublicKeyAlgorithmName );
      Assert.Equal( new byte[] { 9, 8 }, ok.PublicKey );

      // RFC 4256 3.2 as a server sends it: name, instruction, language tag, then each prompt with its echo flag.
      var wire = new MemoryStream();
      wire.WriteByte( UserAuthenticationInfoRequestPayload.PacketID );
      SSHString.Write( "n", Encoding.UTF8, wire );
      SSHString.Write( "i", Encoding.UTF8, wire );
      SSHString.Write( "", Encoding.ASCII, wire );
      SSHUInt32.Write( 2, wire );
      SSHString.Write( "Password: ", Encoding.UTF8, wire );
      SSHBool.Write( false, wire );
      SSHString.Write( "Code: ", Encoding.UTF8, wire );
      SSHBool.Write( true, wire );
      var info = new UserAuthenticationInfoRequestPayload();
      info.Read( new MemoryStream( wire.ToArray() ) );
      Assert.Equal( wire.ToArray(), SSHPayloadTests.Bytes( info ) );
      Assert.Equal( new[] { "n", "i" }, new[] { info.Name, info.Instruction } );
      Assert.Equal( 2, info.NumPrompts );
      Assert.Equal( new[] { "Password: ", "Code: " }, info.Prompts );
      Assert.Equal( new[] { false, true }, info.Echoes );

      var response = new UserAuthenticationInfoResponsePayload( 2 );
      response.Responses[ 0 ] = "sécret";
      response.Responses[ 1 ] = "42";
      Assert.Equal( new[] { "sécret", "42" }, RoundTrip( response ).Responses );
    }

    [Fact]
    public void PublicKeySignedDataIsSessionIdThenRequestWithFlagSet()
    {
      // RFC 4252 §7: string session id, then the request as sent, without the signature.
      var request = new PublicKeyUserAuthenticationRequestPayload { UserName = "u", ServiceName = "ssh-connection", PublicKeyAlgorithmName = "ssh-rsa", PublicKey = new byte[] { 1, 2 } };
      byte[] sessionId = { 7, 7, 7 };
      byte[] signedData = request.GetSignedData( sessionId );
      Assert.Null( request.Signature );

      request.Signature = new byte[] { 3 };
      byte[] sent = SSHPayloadTests.Bytes( request );
      byte[] expected = new byte[] { 0, 0, 0, 3, 7, 7, 7 }.Concat( sent.Take( sent.Length - 5 ) ).ToArray();
      Assert.Equal( expected, signedData );
      Assert.Equal( 1, sent[ sent.Length - 5 - ( 4 + 2 ) - ( 4 + 7 ) - 1 ] );
    }
  }
}
