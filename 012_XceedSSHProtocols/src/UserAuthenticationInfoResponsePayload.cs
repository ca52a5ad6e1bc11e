using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_USERAUTH_INFO_RESPONSE (RFC 4256 §3.4): one response for each prompt received.
  /// </summary>
  public class UserAuthenticationInfoResponsePayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHConstants.PacketID.SSH_MSG_USERAUTH_INFO_RESPONSE;

    public UserAuthenticationInfoResponsePayload()
      : this( 0 )
    {
    }

    public UserAuthenticationInfoResponsePayload( int numResponses )
    {
      this.ResponsesInternal = new string[ numResponses ];
    }

    public override byte ID
    {
      get { return PacketID; }
    }

    protected string[] ResponsesInternal;
    public string[] Responses
    {
      get { return this.ResponsesInternal; }
    }

    protected override int DoGetCurrentSize()
    {
      int size = SSHUInt32.Size;

      foreach( string response in this.ResponsesInternal )
      {
        size += SSHString.GetSize( response, Encoding.UTF8 );
      }

      return size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      int numResponses = SSHUInt32.Read( stream, ref count );

      this.ResponsesInternal = new string[ numResponses ];

      for( int i = 0; i < numResponses; i++ )
      {
        this.ResponsesInternal[ i ] = SSHString.Read( stream, Encoding.UTF8, ref count );
      }
    }

    protected override int DoWrite( Stream stream )
    {
      int count = 0;

      SSHUInt32.Write( this.ResponsesInternal.Length, stream, ref count );

      foreach( string response in this.ResponsesInternal )
      {
        SSHString.Write( response, Encoding.UTF8, stream, ref count );
      }

      return count;
    }
  }
}
