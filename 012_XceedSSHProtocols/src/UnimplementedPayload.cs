using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_UNIMPLEMENTED: the sequence number of the packet that was not understood (RFC 4253 11.4).
  /// </summary>
  public class UnimplementedPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHPacketPayloadID.Unimplemented;

    public int PacketSequenceNumber;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHUInt32.Size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.PacketSequenceNumber = SSHUInt32.Read( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return SSHUInt32.Write( this.PacketSequenceNumber, stream );
    }
  }
}
