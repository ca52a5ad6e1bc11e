using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// Base of the channel messages, which all begin with "uint32 recipient channel" (RFC 4254 5).
  /// </summary>
  public abstract class ChannelPayload : SSHPacketPayload
  {
    public int RecipientChannel;

    protected override int DoGetCurrentSize()
    {
      return SSHUInt32.Size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.RecipientChannel = SSHUInt32.Read( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return SSHUInt32.Write( this.RecipientChannel, stream );
    }
  }
}
