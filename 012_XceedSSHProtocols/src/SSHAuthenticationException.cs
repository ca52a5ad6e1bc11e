/*
 * Base exception for errors in an SSH user-authentication exchange. It records the method name,
 * service, user and the server's reply payload. Each constructor passes a message to the base
 * class and then runs Initialize, which insists on a reply payload. The protected fields let
 * subclasses read the reply as a more specific payload type.
 */
using System;
using System.Security.Cryptography;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SSHAuthenticationException : SSHAuthenticationProtocolException
  {
    /// <summary>
    /// Placeholder 0 is the method string and 1 the user name; the first constructor supplies
    /// exactly those two values.
    /// </summary>
    private const string DefaultMessageFormat = "An error occurred during {0} authentication for user '{1}'.";

    /// <summary>
    /// Protected so derived exceptions can cast the stored reply to their own payload type.
    /// </summary>
    protected SSHPacketPayload AuthenticationRequestReplyInternal;
    protected string AuthenticationMethodStringInternal;
    protected string ServiceNameInternal;
    protected string UserNameInternal;

    public SSHAuthenticationException( string authenticationMethodString, string serviceName, string userName, SSHPacketPayload authenticationRequestReply )
      : base( DefaultMessageFormat, authenticationMethodString, userName )
    {
      this.Initialize( authenticationMethodString, serviceName, userName, authenticationRequestReply );
    }

    public SSHAuthenticationException( string authenticationMethodString, string serviceName, string userName, SSHPacketPayload authenticationRequestReply, string format, params object[] args )
      : base( format, args )
    {
      this.Initialize( authenticationMethodString, serviceName, userName, authenticationRequestReply );
    }

    public SSHAuthenticationException( string authenticationMethodString, string serviceName, string userName, SSHPacketPayload authenticationRequestReply, Exception innerException, string format, params object[] args )
      : base( innerException, format, args )
    {
      this.Initialize( authenticationMethodString, serviceName, userName, authenticationRequestReply );
    }

    void Initialize( string authenticationMethodString, string serviceName, string userName, SSHPacketPayload authenticationRequestReply )
    {
      // This check runs after the base constructor, so a null reply throws ArgumentNullException
      // instead of producing this exception; the method, service and user values may be null.
      if( authenticationRequestReply == null )
        throw new ArgumentNullException( "authenticationRequestReply" );

      this.AuthenticationMethodStringInternal = authenticationMethodString;
      this.ServiceNameInternal = serviceName;
      this.UserNameInternal = userName;
      this.AuthenticationRequestReplyInternal = authenticationRequestReply;
    }

    public string AuthenticationMethodString
    {
      get
      {
        return AuthenticationMethodStringInternal;
      }
    }

    public string ServiceName
    {
      get
      {
        return ServiceNameInternal;
      }
    }

    public string UserName
    {
      get
      {
        return UserNameInternal;
      }
    }

    public SSHPacketPayload AuthenticationRequestReply
    {
      get
      {
        return AuthenticationRequestReplyInternal;
      }
    }
  }
}
