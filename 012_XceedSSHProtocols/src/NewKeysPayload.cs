using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_NEWKEYS: no data; the new keys are used from the next packet on (RFC 4253 7.3).
  /// </summary>
  public class NewKeysPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHPacketPayloadID.NewKeys;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return 0;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
    }

    protected override int DoWrite( Stream stream )
    {
      return 0;
    }
  }
}
