using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// Message numbers of the connection protocol (RFC 4250 4.1.2, RFC 4254 9).
  /// </summary>
  public enum SSHPacketIdentifiers : byte
  {
    ChannelOpen = ( byte )SSHConstants.PacketID.SSH_MSG_CHANNEL_OPEN,
    ChannelOpenConfirmation = ( byte )SSHConstants.PacketID.SSH_MSG_CHANNEL_OPEN_CONFIRMATION,
    ChannelOpenFailure = ( byte )SSHConstants.PacketID.SSH_MSG_CHANNEL_OPEN_FAILURE,
    ChannelWindowAdjust = ( byte )SSHConstants.PacketID.SSH_MSG_CHANNEL_WINDOW_ADJUST,
    ChannelData = ( byte )SSHConstants.PacketID.SSH_MSG_CHANNEL_DATA,
    ChannelEof = ( byte )SSHConstants.PacketID.SSH_MSG_CHANNEL_EOF,
    ChannelClose = ( byte )SSHConstants.PacketID.SSH_MSG_CHANNEL_CLOSE,
    ChannelRequest = ( byte )SSHConstants.PacketID.SSH_MSG_CHANNEL_REQUEST,
    ChannelSuccess = ( byte )SSHConstants.PacketID.SSH_MSG_CHANNEL_SUCCESS,
    ChannelFailure = ( byte )SSHConstants.PacketID.SSH_MSG_CHANNEL_FAILURE
  }
}
