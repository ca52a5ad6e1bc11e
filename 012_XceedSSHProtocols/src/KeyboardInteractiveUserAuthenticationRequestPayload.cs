using System.Collections.Generic;
using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// The "keyboard-interactive" method (RFC 4256 §3.1): language tag and submethods name-list.
  /// </summary>
  public class KeyboardInteractiveUserAuthenticationRequestPayload : UserAuthenticationRequestPayload
  {
    public const string KeyboardInteractiveMethodName = "keyboard-interactive";

    public KeyboardInteractiveUserAuthenticationRequestPayload()
      : base( KeyboardInteractiveMethodName )
    {
    }

    protected string LanguageTagInternal;
    public string LanguageTag
    {
      get { return this.LanguageTagInternal; }
      set { this.LanguageTagInternal = value; }
    }

    protected IList<string> SubmethodsInternal;
    public IList<string> Submethods
    {
      get { return this.SubmethodsInternal; }
      set { this.SubmethodsInternal = value; }
    }

    protected override int DoGetMethodDataSize()
    {
      return SSHString.GetSize( this.LanguageTagInternal, Encoding.ASCII )
        + SSHString.GetSize( this.GetSubmethodsString(), Encoding.UTF8 );
    }

    protected override void DoReadMethodData( Stream stream, ref int count )
    {
      this.LanguageTagInternal = SSHString.Read( stream, Encoding.ASCII, ref count );

      string submethods = SSHString.Read( stream, Encoding.UTF8, ref count );
      this.SubmethodsInternal = ( submethods.Length == 0 ) ? new string[ 0 ] : submethods.Split( ',' );
    }

    protected override int DoWriteMethodData( Stream stream )
    {
      int count = 0;

      SSHString.Write( this.LanguageTagInternal, Encoding.ASCII, stream, ref count );
      SSHString.Write( this.GetSubmethodsString(), Encoding.UTF8, stream, ref count );

      return count;
    }

    private string GetSubmethodsString()
    {
      if( this.SubmethodsInternal == null )
        return string.Empty;

      return string.Join( ",", this.SubmethodsInternal );
    }
  }
}
