using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_USERAUTH_REQUEST (RFC 4252 §5): user name, service name and method name. Alone it is
  /// the "none" method; the method classes add their own fields after the method name.
  /// </summary>
  public class UserAuthenticationRequestPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHConstants.PacketID.SSH_MSG_USERAUTH_REQUEST;

    public const string NoneMethodName = "none";

    public UserAuthenticationRequestPayload()
      : this( NoneMethodName )
    {
    }

    protected UserAuthenticationRequestPayload( string methodName )
    {
      this.MethodNameInternal = methodName;
    }

    public override byte ID
    {
      get { return PacketID; }
    }

    protected string UserNameInternal;
    public string UserName
    {
      get { return this.UserNameInternal; }
      set { this.UserNameInternal = value; }
    }

    protected string ServiceNameInternal;
    public string ServiceName
    {
      get { return this.ServiceNameInternal; }
      set { this.ServiceNameInternal = value; }
    }

    protected string MethodNameInternal;
    public string MethodName
    {
      get { return this.MethodNameInternal; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHString.GetSize( this.UserNameInternal, Encoding.UTF8 )
        + SSHString.GetSize( this.ServiceNameInternal, Encoding.ASCII )
        + SSHString.GetSize( this.MethodNameInternal, Encoding.ASCII )
        + this.DoGetMethodDataSize();
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.UserNameInternal = SSHString.Read( stream, Encoding.UTF8, ref count );
      this.ServiceNameInternal = SSHString.Read( stream, Encoding.ASCII, ref count );
      this.MethodNameInternal = SSHString.Read( stream, Encoding.ASCII, ref count );
      this.DoReadMethodData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = 0;

      SSHString.Write( this.UserNameInternal, Encoding.UTF8, stream, ref count );
      SSHString.Write( this.ServiceNameInternal, Encoding.ASCII, stream, ref count );
      SSHString.Write( this.MethodNameInternal, Encoding.ASCII, stream, ref count );
      count += this.DoWriteMethodData( stream );

      return count;
    }

    protected virtual int DoGetMethodDataSize()
    {
      return 0;
    }

    protected virtual void DoReadMethodData( Stream stream, ref int count )
    {
    }

    protected virtual int DoWriteMethodData( Stream stream )
    {
      return 0;
    }
  }
}
