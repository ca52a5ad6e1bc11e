/*
 * Exception for an authentication step the server accepted while still requiring more methods. It
 * reuses the failed-authentication type and its failure payload, changing only the default
 * message, so a handler catching the failure type also catches this one.
 */
using System;
using System.Security.Cryptography;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SSHAuthenticationPartialSuccessException : SSHAuthenticationFailedException
  {
    /// <summary>
    /// Uses the same placeholders as the parent's default: 0 is the method string and 1 the user
    /// name.
    /// </summary>
    private const string DefaultMessageFormat = "{0} authentication succeeded for user '{1}' but more authentication(s) are required.";

    public SSHAuthenticationPartialSuccessException( string authenticationMethodString, string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply )
      : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, DefaultMessageFormat, new object[] { authenticationMethodString, userName } )
    {
    }

    public SSHAuthenticationPartialSuccessException( string authenticationMethodString, string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply, string format, params object[] args )
      : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, format, args )
    {
    }

    public SSHAuthenticationPartialSuccessException( string authenticationMethodString, string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply, Exception innerException, string format, params object[] args )
      : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, innerException, format, args )
    {
    }
  }
}
