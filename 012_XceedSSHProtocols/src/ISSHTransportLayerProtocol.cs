using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// The transport layer protocol as seen by the key exchange and the upper layers.
  /// </summary>
  public interface ISSHTransportLayerProtocol : ISSHProtocol
  {
    ISSHKeyExchangeAlgorithmFactory KeyExchangeAlgorithmFactory { get; }
    ISSHPublicKeyAlgorithmFactory PublicKeyAlgorithmFactory { get; }

    SSHIdentificationString ClientSSHIdentificationString { get; }
    SSHIdentificationStringByteReader ServerSSHIdentificationString { get; }

    /// <summary>
    /// Hands the server's host key to the application; a refusal throws RejectedSSHHostKeyException.
    /// </summary>
    bool? HostKeyReceived( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey );
  }
}
