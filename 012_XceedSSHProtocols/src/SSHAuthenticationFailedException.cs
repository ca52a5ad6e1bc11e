/*
 * Exception for an authentication attempt the server answered with a failure payload. The
 * constructors accept only that payload type. The properties read the partial-success flag and the
 * list of methods that can continue from it. The default message names the method and the user.
 */
using System;
using System.Collections.Generic;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SSHAuthenticationFailedException : SSHAuthenticationException
  {
    private const string DefaultMessageFormat = "{0} authentication failed for user '{1}'.";

    public SSHAuthenticationFailedException( string authenticationMethodString, string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply )
      : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, DefaultMessageFormat, new object[] { authenticationMethodString, userName } )
    {
    }

    public SSHAuthenticationFailedException( string authenticationMethodString, string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply, string format, params object[] args )
      : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, format, args )
    {
    }

    public SSHAuthenticationFailedException( string authenticationMethodString, string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply, Exception innerException, string format, params object[] args )
      : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, innerException, format, args )
    {
    }

    public UserAuthenticationFailurePayload AuthenticationFailurePayload
    {
      get
      {
        // The as cast yields null instead of throwing when the stored reply is another type; the
        // constructors here only ever store a failure payload.
        return this.AuthenticationRequestReplyInternal as UserAuthenticationFailurePayload;
      }
    }

    public bool PartialFailure
    {
      get
      {
        // Both this flag and the list below are read straight from the stored failure payload on
        // each call, with nothing copied into this exception.
        UserAuthenticationFailurePayload userAuthFailure = this.AuthenticationFailurePayload;
        return userAuthFailure.PartialSuccess;
      }
    }

    public List<string> AuthenticationsThatCanContinue
    {
      get
      {
        UserAuthenticationFailurePayload userAuthFailure = this.AuthenticationFailurePayload;
        return userAuthFailure.AuthenticationsThatCanContinue;
      }
    }
  }
}
