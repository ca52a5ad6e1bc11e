/*
 * Declares sending a payload and receiving one selected by generic type, by a list of accepted
 * types, or by a predicate plus types.
 */
using System;

namespace Xceed.SSH.Core
{
  public interface ISSHPacketIOManager
  {
    void SendPayload( SSHPayload payload );

    PayloadType ReceivePayload<PayloadType>()
      where PayloadType : SSHPacketPayload, new();

    SSHPacketPayload ReceivePayload( params Type[] payloadTypes );

    SSHPacketPayload ReceivePayload( Predicate<SSHPacketPayload> match, params Type[] payloadTypes );
  }
}
