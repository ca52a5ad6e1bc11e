using System.Collections.Generic;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_USERAUTH_FAILURE: the methods that can continue and the partial success flag
  /// (RFC 4252 5.1).
  /// </summary>
  public class UserAuthenticationFailurePayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHConstants.PacketID.SSH_MSG_USERAUTH_FAILURE;

    public List<string> AuthenticationsThatCanContinue = new List<string>();
    public bool PartialSuccess;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHNameList.GetSize( this.AuthenticationsThatCanContinue ) + SSHBool.Size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.AuthenticationsThatCanContinue.Clear();
      SSHNameList.Read( stream, this.AuthenticationsThatCanContinue, ref count );
      this.PartialSuccess = SSHBool.Read( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return SSHNameList.Write( stream, this.AuthenticationsThatCanContinue ) + SSHBool.Write( this.PartialSuccess, stream );
    }
  }
}
