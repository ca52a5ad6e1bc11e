using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// Message numbers of the transport layer protocol (RFC 4250 4.1.2).
  /// </summary>
  public enum SSHPacketPayloadID : byte
  {
    Disconnect = ( byte )SSHConstants.PacketID.SSH_MSG_DISCONNECT,
    Ignore = ( byte )SSHConstants.PacketID.SSH_MSG_IGNORE,
    Unimplemented = ( byte )SSHConstants.PacketID.SSH_MSG_UNIMPLEMENTED,
    Debug = ( byte )SSHConstants.PacketID.SSH_MSG_DEBUG,
    ServiceRequest = ( byte )SSHConstants.PacketID.SSH_MSG_SERVICE_REQUEST,
    ServiceAccept = ( byte )SSHConstants.PacketID.SSH_MSG_SERVICE_ACCEPT,
    KeyExchangeInit = ( byte )SSHConstants.PacketID.SSH_MSG_KEXINIT,
    NewKeys = ( byte )SSHConstants.PacketID.SSH_MSG_NEWKEYS,
    DiffieHellmanKeyExchangeInit = ( byte )SSHConstants.PacketID.SSH_MSG_KEXDH_INIT,
    DiffieHellmanKeyExchangeReply = ( byte )SSHConstants.PacketID.SSH_MSG_KEXDH_REPLY
  }
}
