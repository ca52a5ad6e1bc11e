/*
 * Declares one packet-reading step, given an enumerator over receivers, that updates length,
 * packet and count by reference.
 */
using System.Collections.Generic;
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHPacketReceiver
  {
    void ReadPacket
    (
      IEnumerator<ISSHPacketReceiver> enumerator,
      Stream stream,
      ref int packetLength,
      ref SSHPacket packet,
      ref int count
    );
  }
}
