namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_SERVICE_ACCEPT: the service name (RFC 4253 10), laid out as the request.
  /// </summary>
  public class ServiceAcceptPayload : ServiceRequestPayload
  {
    public new const byte PacketID = ( byte )SSHPacketPayloadID.ServiceAccept;

    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
