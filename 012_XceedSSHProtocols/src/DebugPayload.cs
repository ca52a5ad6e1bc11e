using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_DEBUG: always_display, message and language tag (RFC 4253 11.3).
  /// </summary>
  public class DebugPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHPacketPayloadID.Debug;

    public bool AlwaysDisplay;
    public string Message;
    public string LanguageTag;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHBool.Size + SSHString.GetSize( this.Message, Encoding.UTF8 ) + SSHString.GetSize( this.LanguageTag, Encoding.ASCII );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.AlwaysDisplay = SSHBool.Read( stream, ref count );
      this.Message = SSHString.Read( stream, Encoding.UTF8, ref count );
      this.LanguageTag = SSHString.Read( stream, Encoding.ASCII, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = SSHBool.Write( this.AlwaysDisplay, stream );
      SSHString.Write( this.Message, Encoding.UTF8, stream, ref count );
      SSHString.Write( this.LanguageTag, Encoding.ASCII, stream, ref count );
      return count;
    }
  }
}
