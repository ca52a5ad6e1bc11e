using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// The "password" method (RFC 4252 §8): boolean FALSE, then the plaintext password.
  /// </summary>
  public class PasswordUserAuthenticationRequestPayload : UserAuthenticationRequestPayload
  {
    public const string PasswordMethodName = "password";

    public PasswordUserAuthenticationRequestPayload()
      : base( PasswordMethodName )
    {
    }

    protected string PasswordInternal;
    public string Password
    {
      get { return this.PasswordInternal; }
      set { this.PasswordInternal = value; }
    }

    protected override int DoGetMethodDataSize()
    {
      return SSHBool.Size + SSHString.GetSize( this.PasswordInternal, Encoding.UTF8 );
    }

    protected override void DoReadMethodData( Stream stream, ref int count )
    {
      // The flag is TRUE only for a password change, which is never sent here.
      SSHBool.Read( stream, ref count );
      this.PasswordInternal = SSHString.Read( stream, Encoding.UTF8, ref count );
    }

    protected override int DoWriteMethodData( Stream stream )
    {
      int count = SSHBool.Write( false, stream );

      SSHString.Write( this.PasswordInternal, Encoding.UTF8, stream, ref count );

      return count;
    }
  }
}
