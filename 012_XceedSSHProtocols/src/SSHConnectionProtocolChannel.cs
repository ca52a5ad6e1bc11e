namespace Xceed.SSH.Protocols
{
  public enum SSHConnectionProtocolChannelState
  {
    Invalid,
    Opened,
    Eof,
    Closed
  }

  /// <summary>
  /// An open channel: the local (sender) and remote (recipient) channel numbers, the window the
  /// peer lets this side send in, and the peer's maximum packet size (RFC 4254 5.1, 5.2).
  /// </summary>
  public class SSHConnectionProtocolChannel
  {
    private readonly object m_lock = new object();
    private long m_windowSize;
    private SSHConnectionProtocolChannelState m_state;

    public SSHConnectionProtocolChannel( SSHConnectionProtocol connectionProtocol, int senderChannel, int recipientChannel, int windowSize, int maximumPacketSize )
    {
      this.SenderChannel = senderChannel;
      this.RecipientChannel = recipientChannel;
      m_windowSize = ( uint )windowSize;
      this.MaximumPacketSize = maximumPacketSize;
    }

    public int SenderChannel { get; private set; }

    public int RecipientChannel { get; private set; }

    public int MaximumPacketSize { get; private set; }

    /// <summary>
    /// The bytes this side may still send; window adjusts from the peer add to it.
    /// </summary>
    public long WindowSize
    {
      get { lock( m_lock ) { return m_windowSize; } }
      set { lock( m_lock ) { m_windowSize = value; } }
    }

    public SSHConnectionProtocolChannelState State
    {
      get { lock( m_lock ) { return m_state; } }
      set { lock( m_lock ) { m_state = value; } }
    }

    public virtual void OnChannelClosed()
    {
      this.State = SSHConnectionProtocolChannelState.Closed;
    }
  }
}
