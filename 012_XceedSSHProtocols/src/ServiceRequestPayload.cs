using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_SERVICE_REQUEST: the service name (RFC 4253 10).
  /// </summary>
  public class ServiceRequestPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHPacketPayloadID.ServiceRequest;

    public string ServiceName;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHString.GetSize( this.ServiceName, Encoding.ASCII );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.ServiceName = SSHString.Read( stream, Encoding.ASCII, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return SSHString.Write( this.ServiceName, Encoding.ASCII, stream );
    }
  }
}
