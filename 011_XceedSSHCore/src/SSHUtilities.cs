namespace Xceed.SSH.Core
{
  public enum SSHDisconnectReason : int
  {
    HostNotAllowedToConnect = 1,
    ProtocolError,
    KeyExchangeFailed,
    Reserved,
    MacError,
    CompressionError,
    ServiceNotAvailable,
    ProtocolVersionNotSupported,
    HostKeyNotVerifiable,
    ConnectionLost,
    ByApplication,
    TooManyConnections,
    AuthenticationCancelledByUser,
    NoMoreAuthenticationMethodsAvailable,
    IllegalUserName
  }

  public delegate bool PacketReceivedDelegate( SSHPacket packet );
  public delegate bool PacketHandlerDelegate( SSHPacket packet );
  public delegate void WaitingForPacketsDelegate();

  public static class SSHConstants
  {
    public const int SSH_PORT = 22; // Default port for SSH connections 

    /* Disconnection Reasons */
    public const int SSH_DISCONNECT_HOST_NOT_ALLOWED_TO_CONNECT = 1;
    public const int SSH_DISCONNECT_PROTOCOL_ERROR = 2;
    public const int SSH_DISCONNECT_KEY_EXCHANGE_FAILED = 3;
    public const int SSH_DISCONNECT_RESERVED = 4;
    public const int SSH_DISCONNECT_MAC_ERROR = 5;
    public const int SSH_DISCONNECT_COMPRESSION_ERROR = 6;
    public const int SSH_DISCONNECT_SERVICE_NOT_AVAILABLE = 7;
    public const int SSH_DISCONNECT_PROTOCOL_VERSION_NOT_SUPPORTED = 8;
    public const int SSH_DISCONNECT_HOST_KEY_NOT_VERIFIABLE = 9;
    public const int SSH_DISCONNECT_CONNECTION_LOST = 10;
    public const int SSH_DISCONNECT_BY_APPLICATION = 11;
    public const int SSH_DISCONNECT_TOO_MANY_CONNECTIONS = 12;
    public const int SSH_DISCONNECT_AUTH_CANCELLED_BY_USER = 13;
    public const int SSH_DISCONNECT_NO_MORE_AUTH_METHODS_AVAILABLE = 14;
    public const int SSH_DISCONNECT_ILLEGAL_USER_NAME = 15;

    /* Reason codes for trying to open a channel */
    public const int SSH_OPEN_ADMINISTRATIVELY_PROHIBITED = 1;
    public const int SSH_OPEN_CONNECT_FAILED = 2;
    public const int SSH_OPEN_UNKNOWN_CHANNEL_TYPE = 3;
    public const int SSH_OPEN_RESOURCE_SHORTAGE = 4;

    /*Reason codes for extended data channels used by client or server */
    public const int SSH_EXTENDED_DATA_STDERR = 1;

    /*Message payload type used by client or server */
    public const string SSH_MSG_CHANNEL_REQUEST_SIGNAL = "signal";
    public const string SSH_MSG_CHANNEL_REQUEST_EXIT_STATUS = "exit-status";
    public const string SSH_MSG_CHANNEL_REQUEST_EXIT_SIGNAL = "exit-signal";

    /*Well known services name tags */
    public const string UserAuthenticationServiceName = "ssh-userauth";
    public const string ConnectionServiceName = "ssh-connection";

    /*Language tag use by the client or server*/
    public const string LanguageTagEnglish = "en";

    // IDs, types and naming are taken from http://datatracker.ietf.org/wg/secsh/

    /**
      SSH message codes.
    */
    public enum PacketID : byte
    {
      /* Transport layer protocol messages */
      /* reference: draft-ietf-secsh-transport-16.txt */

      /* Disconnect the session. */
      SSH_MSG_DISCONNECT = 1,
      /* Ignore message */
      SSH_MSG_IGNORE = 2,
      /* Notification that packet has not been recognized */
      SSH_MSG_UNIMPLEMENTED = 3,
      /* Notification for printing explanation */
      SSH_MSG_DEBUG = 4,

      /* Service request */
      SSH_MSG_SERVICE_REQUEST = 5,
      /* Service accept */
      SSH_MSG_SERVICE_ACCEPT = 6,

      /* Key exchange layer protocol messages */
      /* reference: draft-ietf-secsh-transport-16.txt */
      /*
       * Catch all message numbers 20-29 are "key negotiation" and "algorithm
       * negotiation" messages
       */

      /* Algorithm negotiation message */
      SSH_MSG_KEXINIT = 20,
      /* New keys in use */
      SSH_MSG_NEWKEYS = 21,

      /* Key Exchange Diffie-Hellman message codes (varies for different key exchange algorithm) */
      /* Which key exchange algorithm is used depends on the result of algorithm negotiation */
      /* reference: draft-ietf-secsh-transport-16.txt */

      #pragma warning disable 1591
      SSH_MSG_KEXDH_INIT = 30,
      SSH_MSG_KEXDH_REPLY = 31,
      #pragma warning restore

      /* User auth layer message codes */
      /* reference: draft-ietf-secsh-userauth-16.txt */

      /* Request for user authentication */
      SSH_MSG_USERAUTH_REQUEST = 50,
      /* Expression for authentication failure */
      SSH_MSG_USERAUTH_FAILURE = 51,
      /* Expression for authentication success */
      SSH_MSG_USERAUTH_SUCCESS = 52,
      /* Banner message */
      SSH_MSG_USERAUTH_BANNER = 53,

      /* User auth method specific message codes */
      /* reference: draft-ietf-secsh-userauth-16.txt */

      #pragma warning disable 1591
      /* Public key method */
      SSH_MSG_USERAUTH_PK_OK = 60,
      /* Password method */
      SSH_MSG_USERAUTH_PASSWD_CHANGEREQ = 60,
      /* Interactive method */
      SSH_MSG_USERAUTH_INFO_REQUEST = 60,
      SSH_MSG_USERAUTH_INFO_RESPONSE = 61,
      #pragma warning restore

      /* Connection layer message codes */
      /* reference: draft-ietf-secsh-connect-22.txt, section 9.  */

      /* Message related to GLOBAL_CHANNEL (channel number == 0) */
      /* Message to request server specification */
      SSH_MSG_GLOBAL_REQUEST = 80,
      /* Accept message corresponding to SSH_MSG_GLOBAL_REQUEST  */
      SSH_MSG_REQUEST_SUCCESS = 81,
      /* Reject message corresponding to SSH_MSG_GLOBAL_REQUEST  */
      SSH_MSG_REQUEST_FAILURE = 82,

      /* Message to create channel */
      /* Open channels code */
      SSH_MSG_CHANNEL_OPEN = 90,
      /* Accept message  corresponding to SSH_MSG_CHANNEL_OPEN */
      SSH_MSG_CHANNEL_OPEN_CONFIRMATION = 91,
      /* Reject message corresponding to SSH_MSG_CHANNEL_OPEN  */
      SSH_MSG_CHANNEL_OPEN_FAILURE = 92,
      /* Channel flow control adjustment code that must be received by peer during an open session */
      SSH_MSG_CHANNEL_WINDOW_ADJUST = 93,

      /* Channel flow control codes */
      /* Transfer normal data */
      SSH_MSG_CHANNEL_DATA = 94,
      /* Transfer extended data */
      SSH_MSG_CHANNEL_EXTENDED_DATA = 95,
      /* NO more data from sender */
      SSH_MSG_CHANNEL_EOF = 96,
      /* Close a channel */
      SSH_MSG_CHANNEL_CLOSE = 97,
      /* Channel specific request */
      SSH_MSG_CHANNEL_REQUEST = 98,
      /* Acceptance of SSH_MSG_CHANNEL_REQUEST message  */
      SSH_MSG_CHANNEL_SUCCESS = 99,
      /* Rejection of SSH_MSG_CHANNEL_REQUEST message */
      SSH_MSG_CHANNEL_FAILURE = 100

    } // SSH_MSG_xxx
  }
}
