using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// A key exchange method (RFC 4253 7, 8): runs the exchange after both KEXINIT were sent and
  /// gives the shared secret K (mpint bytes), the exchange hash H and the server's host key K_S.
  /// </summary>
  public interface ISSHKeyExchangeAlgorithm
  {
    void PerformKeyExchange( ISSHTransportLayerProtocol transportLayerProtocol, SSHPacketIOManager packetIOManager,
                             KeyExchangeInitializationPayload clientKeyExchangeInitialization,
                             KeyExchangeInitializationPayload serverKeyExchangeInitialization,
                             ISSHPublicKeyAlgorithm publicKeyAlgorithm,
                             out byte[] sharedSecret, out byte[] exchangeHash, out byte[] hostKey );
  }
}
