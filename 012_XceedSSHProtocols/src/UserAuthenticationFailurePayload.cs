using System.Collections.Generic;
using System.IO;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_USERAUTH_FAILURE (RFC 4252 §5.1): the methods that can continue and the
  /// partial-success flag.
  /// </summary>
  public class UserAuthenticationFailurePayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHConstants.PacketID.SSH_MSG_USERAUTH_FAILURE;

    public UserAuthenticationFailurePayload()
    {
      this.AuthenticationsThatCanContinueInternal = new List<string>();
    }

    public override byte ID
    {
      get { return PacketID; }
    }

    protected List<string> AuthenticationsThatCanContinueInternal;
    public List<string> AuthenticationsThatCanContinue
    {
      get { return this.AuthenticationsThatCanContinueInternal; }
    }

    protected bool PartialSuccessInternal;
    public bool PartialSuccess
    {
      get { return this.PartialSuccessInternal; }
      set { this.PartialSuccessInternal = value; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHNameList.GetSize( this.AuthenticationsThatCanContinueInternal ) + SSHBool.Size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.AuthenticationsThatCanContinueInternal.Clear();

      foreach( string name in SSHNameList.Read( stream, ref count ) )
      {
        if( name.Length > 0 )
          this.AuthenticationsThatCanContinueInternal.Add( name );
      }

      this.PartialSuccessInternal = SSHBool.Read( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = SSHNameList.Write( stream, this.AuthenticationsThatCanContinueInternal );

      count += SSHBool.Write( this.PartialSuccessInternal, stream );

      return count;
    }
  }
}
