namespace Xceed.SSH.Core
{
  public interface ISSHPacket
  {
    int SequenceNumber { get; set; }
    SSHPacketPayload OpaquePayload { get; }
  }
}
