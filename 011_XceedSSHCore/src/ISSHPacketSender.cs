/*
 * Declares one packet-writing step, given an enumerator over senders, that adds to a byte count by
 * reference.
 */
using System.Collections.Generic;
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHPacketSender
  {
    void WritePacket
    (
      IEnumerator<ISSHPacketSender> enumerator,
      Stream stream,
      SSHPacket packet,
      ref int count
    );
  }
}
