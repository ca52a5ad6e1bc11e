/*
 * Declares one key-exchange operation that takes an SSHPacketPayload argument.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHKeyExchangeProvider
  {
    void KeyExchange( SSHPacketPayload serverKeyExchangeInitialization );
  }
}
