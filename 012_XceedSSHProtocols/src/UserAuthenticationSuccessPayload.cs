using System.IO;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_USERAUTH_SUCCESS (RFC 4252 §5.1): the message number alone.
  /// </summary>
  public class UserAuthenticationSuccessPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHConstants.PacketID.SSH_MSG_USERAUTH_SUCCESS;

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
