using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_DISCONNECT: reason code, description and language tag (RFC 4253 11.1).
  /// </summary>
  public class DisconnectPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHPacketPayloadID.Disconnect;

    public int ReasonCode;
    public string Description;
    public string LanguageTag;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHUInt32.Size + SSHString.GetSize( this.Description, Encoding.UTF8 ) + SSHString.GetSize( this.LanguageTag, Encoding.ASCII );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.ReasonCode = SSHUInt32.Read( stream, ref count );
      this.Description = SSHString.Read( stream, Encoding.UTF8, ref count );
      this.LanguageTag = SSHString.Read( stream, Encoding.ASCII, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = SSHUInt32.Write( this.ReasonCode, stream );
      SSHString.Write( this.Description, Encoding.UTF8, stream, ref count );
      SSHString.Write( this.LanguageTag, Encoding.ASCII, stream, ref count );
      return count;
    }
  }
}
