using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// The server refused to open a channel (SSH_MSG_CHANNEL_OPEN_FAILURE).
  /// </summary>
  public class SSHOpenChannelFailedException : SSHConnectionProtocolException
  {
    public const string DefaultMessage = "The server refused to open a '{0}' channel. Reason {1}: {2}";

    public SSHOpenChannelFailedException( string channelType, ChannelOpenFailurePayload failurePayload )
      : base( DefaultMessage, channelType, failurePayload.ReasonCode, failurePayload.Description )
    {
    }
  }

  /// <summary>
  /// The server answered a channel request with SSH_MSG_CHANNEL_FAILURE.
  /// </summary>
  public class SSHChannelRequestFailedException : SSHConnectionProtocolException
  {
    public SSHChannelRequestFailedException( ChannelFailurePayload failurePayload, string message )
      : base( message )
    {
    }
  }
}
