using System;
using System.Collections.Generic;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// The server's identification string could not be sent or read (RFC 4253 4.2).
  /// </summary>
  public class SSHIdentificationStringException : SSHTransportLayerException
  {
    public SSHIdentificationStringException( string message )
      : base( message )
    {
    }

    public SSHIdentificationStringException( string message, Exception innerException )
      : base( message, innerException )
    {
    }
  }

  /// <summary>
  /// The server speaks a protocol version this client does not.
  /// </summary>
  public class UnsupportedSSHProtocolException : SSHTransportLayerException
  {
    public const string DefaultMessage = "The SSH server uses protocol version '{0}'; version '{1}' is supported.";

    public UnsupportedSSHProtocolException( string protocolVersion, string supportedProtocolVersion )
      : base( DefaultMessage, protocolVersion, supportedProtocolVersion )
    {
    }
  }

  /// <summary>
  /// The key exchange failed, for instance when client and server have no algorithm in common.
  /// </summary>
  public class SSHKeyExchangeException : SSHTransportLayerException
  {
    public const string DefaultMessage = "{0}: the client and the server have no algorithm in common. Client: '{1}'. Server: '{2}'.";

    public SSHKeyExchangeException( string message )
      : base( message )
    {
    }

    public SSHKeyExchangeException( string message, Exception innerException )
      : base( message, innerException )
    {
    }

    public SSHKeyExchangeException( string topic, IEnumerable<string> clientAlgorithms, IEnumerable<string> serverAlgorithms )
      : base( DefaultMessage, topic, SSHException.ToString( clientAlgorithms ), SSHException.ToString( serverAlgorithms ) )
    {
    }
  }

  /// <summary>
  /// The server's signature of the exchange hash does not verify with its host key.
  /// </summary>
  public class SSHInvalidSignatureException : SSHTransportLayerException
  {
    public const string DefaultMessage = "The signature of the key exchange made with the server's '{0}' host key is not valid.";

    public SSHInvalidSignatureException( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey )
      : base( DefaultMessage, SSHHostKeyUtils.GetHostKeyType( publicKeyAlgorithm ) )
    {
    }
  }

  /// <summary>
  /// A key or signature blob does not suit the public key algorithm.
  /// </summary>
  public class SSHPublicKeyAlgorithmException : SSHTransportLayerException
  {
    public SSHPublicKeyAlgorithmException( string message )
      : base( message )
    {
    }

    public SSHPublicKeyAlgorithmException( string message, Exception innerException )
      : base( message, innerException )
    {
    }
  }
}
