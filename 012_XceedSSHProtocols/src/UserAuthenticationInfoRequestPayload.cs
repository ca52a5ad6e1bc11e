using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_USERAUTH_INFO_REQUEST (RFC 4256 §3.2): name, instruction, language tag and the
  /// prompts, each with its echo flag.
  /// </summary>
  public class UserAuthenticationInfoRequestPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHConstants.PacketID.SSH_MSG_USERAUTH_INFO_REQUEST;

    public UserAuthenticationInfoRequestPayload()
    {
      this.PromptsInternal = new string[ 0 ];
      this.EchoesInternal = new bool[ 0 ];
    }

    public override byte ID
    {
      get { return PacketID; }
    }

    protected string NameInternal;
    public string Name
    {
      get { return this.NameInternal; }
      set { this.NameInternal = value; }
    }

    protected string InstructionInternal;
    public string Instruction
    {
      get { return this.InstructionInternal; }
      set { this.InstructionInternal = value; }
    }

    protected string LanguageTagInternal;
    public string LanguageTag
    {
      get { return this.LanguageTagInternal; }
      set { this.LanguageTagInternal = value; }
    }

    public int NumPrompts
    {
      get { return this.PromptsInternal.Length; }
    }

    protected string[] PromptsInternal;
    public string[] Prompts
    {
      get { return this.PromptsInternal; }
    }

    protected bool[] EchoesInternal;
    public bool[] Echoes
    {
      get { return this.EchoesInternal; }
    }

    protected override int DoGetCurrentSize()
    {
      int size = SSHString.GetSize( this.NameInternal, Encoding.UTF8 )
        + SSHString.GetSize( this.InstructionInternal, Encoding.UTF8 )
        + SSHString.GetSize( this.LanguageTagInternal, Encoding.ASCII )
        + SSHUInt32.Size;

      foreach( string prompt in this.PromptsInternal )
      {
        size += SSHString.GetSize( prompt, Encoding.UTF8 ) + SSHBool.Size;
      }

      return size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.NameInternal = SSHString.Read( stream, Encoding.UTF8, ref count );
      this.InstructionInternal = SSHString.Read( stream, Encoding.UTF8, ref count );
      this.LanguageTagInternal = SSHString.Read( stream, Encoding.ASCII, ref count );

      int numPrompts = SSHUInt32.Read( stream, ref count );

      this.PromptsInternal = new string[ numPrompts ];
      this.EchoesInternal = new bool[ numPrompts ];

      for( int i = 0; i < numPrompts; i++ )
      {
        this.PromptsInternal[ i ] = SSHString.Read( stream, Encoding.UTF8, ref count );
        this.EchoesInternal[ i ] = SSHBool.Read( stream, ref count );
      }
    }

    protected override int DoWrite( Stream stream )
    {
      int count = 0;

      SSHString.Write( this.NameInternal, Encoding.UTF8, stream, ref count );
      SSHString.Write( this.InstructionInternal, Encoding.UTF8, stream, ref count );
      SSHString.Write( this.LanguageTagInternal, Encoding.ASCII, stream, ref count );
      SSHUInt32.Write( this.PromptsInternal.Length, stream, ref count );

      for( int i = 0; i < this.PromptsInternal.Length; i++ )
      {
        SSHString.Write( this.PromptsInternal[ i ], Encoding.UTF8, stream, ref count );
        count += SSHBool.Write( this.EchoesInternal[ i ], stream );
      }

      return count;
    }
  }
}
