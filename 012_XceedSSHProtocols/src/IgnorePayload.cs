using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_IGNORE: arbitrary data the receiver drops (RFC 4253 11.2).
  /// </summary>
  public class IgnorePayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHPacketPayloadID.Ignore;

    public byte[] Data = new byte[ 0 ];

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHString.GetSize( this.Data );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      SSHString.Read( stream, out this.Data, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return SSHString.Write( this.Data, stream );
    }
  }
}
