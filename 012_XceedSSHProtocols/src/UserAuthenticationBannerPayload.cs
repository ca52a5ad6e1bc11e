using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_USERAUTH_BANNER (RFC 4252 §5.4): a message for the user and its language tag.
  /// </summary>
  public class UserAuthenticationBannerPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHConstants.PacketID.SSH_MSG_USERAUTH_BANNER;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected string MessageInternal;
    public string Message
    {
      get { return this.MessageInternal; }
      set { this.MessageInternal = value; }
    }

    protected string LanguageTagInternal;
    public string LanguageTag
    {
      get { return this.LanguageTagInternal; }
      set { this.LanguageTagInternal = value; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHString.GetSize( this.MessageInternal, Encoding.UTF8 ) + SSHString.GetSize( this.LanguageTagInternal, Encoding.ASCII );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.MessageInternal = SSHString.Read( stream, Encoding.UTF8, ref count );
      this.LanguageTagInternal = SSHString.Read( stream, Encoding.ASCII, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = 0;

      SSHString.Write( this.MessageInternal, Encoding.UTF8, stream, ref count );
      SSHString.Write( this.LanguageTagInternal, Encoding.ASCII, stream, ref count );

      return count;
    }
  }
}
