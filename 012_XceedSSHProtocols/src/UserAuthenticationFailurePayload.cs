using System.Collections.Generic;
using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_USERAUTH_FAILURE (RFC 4252 §5.1): the methods that can continue and the
  /// partial-success flag.
  /// </summary>
  public class UserAuthenticationFailurePayload : SSHPacketPayload
  {
    public const byte PacketID = 51;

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
      return SSHString.GetSize( this.GetNameListString(), Encoding.ASCII ) + SSHBool.Size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      string names = SSHString.Read( stream, Encoding.ASCII, ref count );

      this.AuthenticationsThatCanContinueInternal.Clear();

      if( names.Length > 0 )
        this.AuthenticationsThatCanContinueInternal.AddRange( names.Split( ',' ) );

      this.PartialSuccessInternal = SSHBool.Read( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = 0;

      SSHString.Write( this.GetNameListString(), Encoding.ASCII, stream, ref count );
      count += SSHBool.Write( this.PartialSuccessInternal, stream );

      return count;
    }

    private string GetNameListString()
    {
      return string.Join( ",", this.AuthenticationsThatCanContinueInternal );
    }
  }
}
