/*
 * Declares creating a payload, or mapping its type, from a one-byte ID.
 */
using System;

namespace Xceed.SSH.Core
{
  public interface ISSHPacketPayloadFactory
  {
    SSHPacketPayload Create( byte payloadID );
    Type Map( byte payloadID );
  }
}
