using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// The user authentication protocol (RFC 4252, and RFC 4256 for keyboard-interactive) over the
  /// transport layer: sends a request for a method, answers the method's own messages and turns
  /// the server's failure into SSHAuthenticationFailedException or
  /// SSHAuthenticationPartialSuccessException.
  /// </summary>
  public class SSHAuthenticationProtocol : SSHProtocol
  {
    public delegate void KeyBoardInteractiveAuthenticationHandler( string userName, UserAuthenticationInfoRequestPayload requestPayload, UserAuthenticationInfoResponsePayload responsePayload );

    public delegate void BannerReceivedEventHandler( string message, string languageTag );

    /// <summary>
    /// Raised, on the packet reading thread, for each SSH_MSG_USERAUTH_BANNER the server sends.
    /// </summary>
    public event BannerReceivedEventHandler BannerReceived;

    protected ISSHTraceWriter TraceWriterInternal;

    public SSHAuthenticationProtocol()
      : base()
    {
    }

    protected override void DoConnect( SSHConnectionManager connectionManager )
    {
      this.ConnectionManagerInternal = connectionManager;
      this.TraceWriterInternal = connectionManager.TraceWriter;

      SSHPacketIOManager piom = connectionManager.PacketIOManager;
      piom.AddPacketPayloadType<UserAuthenticationFailurePayload>( UserAuthenticationFailurePayload.PacketID );
      piom.AddPacketPayloadType<UserAuthenticationSuccessPayload>( UserAuthenticationSuccessPayload.PacketID );
      piom.AddPacketPayloadType<UserAuthenticationBannerPayload>( UserAuthenticationBannerPayload.PacketID, this.OnBannerReceived, 5 );
    }

    protected override void DoDisconnect()
    {
      SSHPacketIOManager piom = this.ConnectionManagerInternal.PacketIOManager;
      piom.RemovePacketPayloadTypes( UserAuthenticationFailurePayload.PacketID,
                                     UserAuthenticationSuccessPayload.PacketID,
                                     UserAuthenticationBannerPayload.PacketID,
                                     UserAuthenticationInfoRequestPayload.PacketID );
      piom.RemovePacketHandlers( this.OnBannerReceived );

      this.BannerReceived = null;
      this.TraceWriterInternal = null;
      this.ConnectionManagerInternal = null;
    }

    protected bool OnBannerReceived( SSHPacket _packet )
    {
      UserAuthenticationBannerPayload banner = ( ( SSHPacket<UserAuthenticationBannerPayload> )_packet ).Payload;

      this.TraceWriterInternal.WriteLine( "SSHAuthenticationProtocol: banner received: {0}", banner.Message );

      BannerReceivedEventHandler handler = this.BannerReceived;
      if( handler != null )
      {
        handler( banner.Message, banner.LanguageTag );
      }

      return true;
    }

    /// <summary>
    /// The "none" method (RFC 4252 §5.2). A server that refuses it lists the methods that can
    /// continue in the failure exception.
    /// </summary>
    public void Authenticate( string serviceName, string userName )
    {
      UserAuthenticationRequestPayload request = new UserAuthenticationRequestPayload();
      request.UserName = userName;
      request.ServiceName = serviceName;

      this.SendRequest( request );
      this.ReceiveResult( request );
    }

    /// <summary>
    /// The "password" method (RFC 4252 §8).
    /// </summary>
    public void Authenticate( string serviceName, string userName, string password )
    {
      PasswordUserAuthenticationRequestPayload request = new PasswordUserAuthenticationRequestPayload();
      request.UserName = userName;
      request.ServiceName = serviceName;
      request.Password = password;

      this.SendRequest( request );
      this.ReceiveResult( request );
    }

    /// <summary>
    /// The "publickey" method (RFC 4252 §7): asks whether the key is acceptable, then sends the
    /// request signed with the private key over the session identifier and the request.
    /// </summary>
    public void Authenticate( string serviceName, string userName, ISSHPublicKeyAlgorithmFactory publicKeyAlgorithmFactory, ISSHPublicKeyAuthenticationData publicKeyAuthenticationData )
    {
      string algorithmName = publicKeyAuthenticationData.PublicKeyAlgorithmName;
      ISSHPublicKeyAlgorithm publicKeyAlgorithm = publicKeyAlgorithmFactory.Create( algorithmName );

      if( publicKeyAlgorithm == null )
        throw new SSHAlgorithmFactoryException( publicKeyAlgorithmFactory.GetType(), algorithmName );

      PublicKeyUserAuthenticationRequestPayload request = new PublicKeyUserAuthenticationRequestPayload();
      request.UserName = userName;
      request.ServiceName = serviceName;
      request.PublicKeyAlgorithmName = algorithmName;
      request.PublicKey = publicKeyAuthenticationData.PublicKey;

      SSHPacketIOManager piom = this.ConnectionManagerInternal.PacketIOManager;
      this.SetMethodPayloadType<UserAuthenticationPublicKeyOkPayload>( piom );

      try
      {
        this.SendRequest( request );

        SSHPacketPayload reply = piom.ReceivePayload( typeof( UserAuthenticationSuccessPayload ),
                                                      typeof( UserAuthenticationFailurePayload ),
                                                      typeof( UserAuthenticationPublicKeyOkPayload ) );

        if( reply is UserAuthenticationSuccessPayload )
          return;

        if( reply is UserAuthenticationFailurePayload )
          this.ThrowFailure( request, ( UserAuthenticationFailurePayload )reply );
      }
      finally
      {
        piom.RemovePacketPayloadTypes( UserAuthenticationPublicKeyOkPayload.PacketID );
      }

      request.Signature = this.Sign( publicKeyAlgorithm, publicKeyAuthenticationData, request.GetSignedData( this.ConnectionManagerInternal.SessionIdentifier ) );

      this.SendRequest( request );
      this.ReceiveResult( request );
    }

    /// <summary>
    /// The "keyboard-interactive" method (RFC 4256): each information request the server sends is
    /// handed to the handler, which fills in the responses sent back.
    /// </summary>
    public void Authenticate( string serviceName, string userName, IList<string> submethods, KeyBoardInteractiveAuthenticationHandler keyBoardInteractiveAuthenticationHandler )
    {
      KeyboardInteractiveUserAuthenticationRequestPayload request = new KeyboardInteractiveUserAuthenticationRequestPayload();
      request.UserName = userName;
      request.ServiceName = serviceName;
      request.LanguageTag = string.Empty;
      request.Submethods = submethods;

      SSHPacketIOManager piom = this.ConnectionManagerInternal.PacketIOManager;
      this.SetMethodPayloadType<UserAuthenticationInfoRequestPayload>( piom );

      try
      {
        this.SendRequest( request );

        while( true )
        {
          SSHPacketPayload reply = piom.ReceivePayload( typeof( UserAuthenticationSuccessPayload ),
                                                        typeof( UserAuthenticationFailurePayload ),
                                                        typeof( UserAuthenticationInfoRequestPayload ) );

          UserAuthenticationInfoRequestPayload infoRequest = reply as UserAuthenticationInfoRequestPayload;

          if( infoRequest == null )
          {
            this.CheckResult( request, reply );
            return;
          }

          this.TraceWriterInternal.WriteLine( "SSHAuthenticationProtocol: information request '{0}' with {1} prompt(s)", infoRequest.Name, infoRequest.NumPrompts );

          UserAuthenticationInfoResponsePayload infoResponse = new UserAuthenticationInfoResponsePayload( infoRequest.NumPrompts );

          if( keyBoardInteractiveAuthenticationHandler != null )
          {
            keyBoardInteractiveAuthenticationHandler( userName, infoRequest, infoResponse );
          }

          piom.SendPayload( infoResponse );
        }
      }
      finally
      {
        piom.RemovePacketPayloadTypes( UserAuthenticationInfoRequestPayload.PacketID );
      }
    }

    /// <summary>
    /// Message 60 means another thing for each method: map it to the method's payload type before
    /// the request goes out.
    /// </summary>
    protected void SetMethodPayloadType<PayloadType>( SSHPacketIOManager piom ) where PayloadType : SSHPacketPayload
    {
      piom.RemovePacketPayloadTypes( UserAuthenticationInfoRequestPayload.PacketID );
      piom.AddPacketPayloadType<PayloadType>( UserAuthenticationInfoRequestPayload.PacketID );
    }

    protected void SendRequest( UserAuthenticationRequestPayload request )
    {
      this.TraceWriterInternal.WriteLine( "SSHAuthenticationProtocol: '{0}' authentication request for user '{1}', service '{2}'", request.MethodName, request.UserName, request.ServiceName );

      this.ConnectionManagerInternal.PacketIOManager.SendPayload( request );
    }

    protected void ReceiveResult( UserAuthenticationRequestPayload request )
    {
      SSHPacketPayload reply = this.ConnectionManagerInternal.PacketIOManager.ReceivePayload( typeof( UserAuthenticationSuccessPayload ),
                                                                                             typeof( UserAuthenticationFailurePayload ) );
      this.CheckResult( request, reply );
    }

    protected void CheckResult( UserAuthenticationRequestPayload request, SSHPacketPayload reply )
    {
      UserAuthenticationFailurePayload failure = reply as UserAuthenticationFailurePayload;

      if( failure != null )
        this.ThrowFailure( request, failure );

      this.TraceWriterInternal.WriteLine( "SSHAuthenticationProtocol: '{0}' authentication succeeded for user '{1}'", request.MethodName, request.UserName );
    }

    protected void ThrowFailure( UserAuthenticationRequestPayload request, UserAuthenticationFailurePayload failure )
    {
      this.TraceWriterInternal.WriteLine( "SSHAuthenticationProtocol: '{0}' authentication failed for user '{1}'. Partial success: {2}. Can continue: {3}",
        request.MethodName, request.UserName, failure.PartialSuccess, string.Join( ",", failure.AuthenticationsThatCanContinue ) );

      if( failure.PartialSuccess )
        throw new SSHAuthenticationPartialSuccessException( request.MethodName, request.ServiceName, request.UserName, failure );

      throw new SSHAuthenticationFailedException( request.MethodName, request.ServiceName, request.UserName, failure );
    }

    /// <summary>
    /// The signature blob: the algorithm's signature payload holding the signature of the hash of
    /// the signed data.
    /// </summary>
    protected byte[] Sign( ISSHPublicKeyAlgorithm publicKeyAlgorithm, ISSHPublicKeyAuthenticationData publicKeyAuthenticationData, byte[] signedData )
    {
      SshPublicKeyPayload publicKey = publicKeyAlgorithm.CreatePublicKeyPayload();
      publicKey.ReadPayload( publicKeyAuthenticationData.PublicKey );

      byte[] hash;
      using( HashAlgorithm hashAlgorithm = publicKeyAlgorithm.CreateHashAlgorithm() )
      {
        hash = hashAlgorithm.ComputeHash( signedData );
      }

      byte[] signature;
      using( AsymmetricAlgorithm privateKey = publicKeyAlgorithm.CreatePrivateKey( publicKey, publicKeyAuthenticationData.PrivateKey ) )
      {
        signature = publicKeyAlgorithm.CreateSignatureFormatter( privateKey ).CreateSignature( hash );
      }

      SshSignaturePayload signaturePayload = publicKeyAlgorithm.CreateSignaturePayload();
      signaturePayload.Signature = signature;

      return signaturePayload.GetPayload();
    }
  }
}
