using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_USERAUTH_PK_OK (RFC 4252 §7): the server would accept a signature with this key.
  /// </summary>
  public class UserAuthenticationPublicKeyOkPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHConstants.PacketID.SSH_MSG_USERAUTH_PK_OK;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected string PublicKeyAlgorithmNameInternal;
    public string PublicKeyAlgorithmName
    {
      get { return this.PublicKeyAlgorithmNameInternal; }
      set { this.PublicKeyAlgorithmNameInternal = value; }
    }

    protected byte[] PublicKeyInternal;
    public byte[] PublicKey
    {
      get { return this.PublicKeyInternal; }
      set { this.PublicKeyInternal = value; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHString.GetSize( this.PublicKeyAlgorithmNameInternal, Encoding.ASCII ) + SSHString.GetSize( this.PublicKeyInternal );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.PublicKeyAlgorithmNameInternal = SSHString.Read( stream, Encoding.ASCII, ref count );
      SSHString.Read( stream, out this.PublicKeyInternal, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = 0;

      SSHString.Write( this.PublicKeyAlgorithmNameInternal, Encoding.ASCII, stream, ref count );
      SSHString.Write( this.PublicKeyInternal, stream, ref count );

      return count;
    }
  }
}
