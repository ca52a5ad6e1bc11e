using System;
using System.IO;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;

namespace Xceed.SSH.Client
{
  /// <summary>
  /// Represents the method that handles the Disconnected event of an <see cref="Xceed.SSH.Client.SSHClient"/>.
  /// </summary>
  public delegate void DisconnectedEventHandler( object sender, DisconnectedEventArgs e );

  /// <summary>
  /// Represents the method that handles the HostKeyReceived event of an <see cref="Xceed.SSH.Client.SSHClient"/>.
  /// </summary>
  public delegate void HostKeyReceivedEventHandler( object sender, HostKeyReceivedEventArgs e );

  /// <summary>
  /// Represents the method that handles the AuthenticationBannerReceived event of an <see cref="Xceed.SSH.Client.SSHClient"/>.
  /// </summary>
  public delegate void AuthenticationBannerReceivedEventHandler( object sender, AuthenticationBannerReceivedEventArgs e );

  /// <summary>
  /// The user's entry to an SSH connection: connects to a host, authenticates and hands the connection
  /// protocol to the subsystems (SFTP) that run over it.
  /// </summary>
  public class SSHClient
  {
    /// <summary>
    /// The service requested by the authentication: the connection protocol ([RFC4254]).
    /// </summary>
    public const string ConnectionServiceName = "ssh-connection";

    public SSHClient()
    {
      this.IOProviderInternal = new SocketIOProvider();
      this.ConnectionManagerInternal = new SSHClientConnectionManager( this.IOProviderInternal, new SSHProtocolsProvider(), null );
      this.ConnectionManagerInternal.Disconnected += this.OnConnectionManagerDisconnected;
    }

    #region Events

    public event DisconnectedEventHandler Disconnected;

    public event HostKeyReceivedEventHandler HostKeyReceived;

    public event AuthenticationBannerReceivedEventHandler AuthenticationBannerReceived;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the connection manager that drives the connection; its algorithm lists choose what the key
    /// exchange offers.
    /// </summary>
    public SSHClientConnectionManager ConnectionManager
    {
      get
      {
        return this.ConnectionManagerInternal;
      }
    }

    public bool Connected
    {
      get
      {
        return this.ConnectionManagerInternal.Connected;
      }
    }

    public string HostName
    {
      get
      {
        return this.HostNameInternal;
      }
    }

    public int Port
    {
      get
      {
        return this.PortInternal;
      }
    }

    /// <summary>
    /// Gets or sets the time, in seconds, allowed to wait for an answer of the server.
    /// </summary>
    public int Timeout
    {
      get
      {
        int timeout = this.ConnectionManagerInternal.ReceivePayloadTimeout;
        return ( timeout < 0 ) ? 0 : timeout / 1000;
      }
      set
      {
        if( value < 0 )
          throw new ArgumentOutOfRangeException( "value", "The timeout value cannot be less than zero." );

        this.ConnectionManagerInternal.ReceivePayloadTimeout = value * 1000;
      }
    }

    /// <summary>
    /// Gets or sets the writer that traces the data exchanged with the server.
    /// </summary>
    public TextWriter TraceWriter
    {
      get
      {
        return this.ConnectionManagerInternal.ExternalTraceWriter;
      }
      set
      {
        this.ConnectionManagerInternal.ExternalTraceWriter = value;
      }
    }

    /// <summary>
    /// Gets the connection protocol of an authenticated connection, started on first use; null otherwise.
    /// </summary>
    public SSHConnectionProtocol ConnectionProtocol
    {
      get
      {
        if( ( this.ConnectionProtocolInternal == null ) && this.ConnectionManagerInternal.Authenticated )
        {
          this.ConnectionProtocolInternal
            = this.ConnectionManagerInternal.ProtocolManager.GetProtocol<SSHConnectionProtocol>( false, true );
        }

        return this.ConnectionProtocolInternal;
      }
    }

    #endregion

    #region Methods

    public void Connect( string hostName )
    {
      this.Connect( hostName, SSHConstants.SSH_PORT );
    }

    public void Connect( string hostName, int port )
    {
      this.IOProviderInternal.ServerEndPoint = SocketIOProvider.ComputeIPEndPoint( hostName, port );
      this.HostNameInternal = hostName;
      this.PortInternal = port;
      this.ConnectionProtocolInternal = null;

      SSHClientConnectionManager connectionManager = this.ConnectionManagerInternal;
      connectionManager.CreateProtocolLayers();

      SSHTransportLayerProtocol transportLayer
        = connectionManager.ProtocolManager.GetProtocol<SSHTransportLayerProtocol>( true );
      transportLayer.HostKeyReceived += this.OnHostKeyReceived;

      SSHAuthenticationProtocol authenticationProtocol
        = connectionManager.ProtocolManager.GetProtocol<SSHAuthenticationProtocol>( true );
      authenticationProtocol.BannerReceived += this.OnAuthenticationBannerReceived;

      connectionManager.Connect();
    }

    public void Disconnect()
    {
      this.ConnectionProtocolInternal = null;
      this.ConnectionManagerInternal.Disconnect( false, ( int )SSHDisconnectReason.ByApplication, "The client disconnected.", "en" );
    }

    public void Authenticate( string userName )
    {
      this.ConnectionManagerInternal.Authenticate( ConnectionServiceName, userName );
    }

    public void Authenticate( string userName, string password )
    {
      this.ConnectionManagerInternal.Authenticate( ConnectionServiceName, userName, password );
    }

    public void Authenticate( string userName, ISSHPublicKeyAuthenticationData publicKeyAuthenticationData )
    {
      this.ConnectionManagerInternal.Authenticate( ConnectionServiceName, userName, publicKeyAuthenticationData );
    }

    public void Authenticate( string userName, KeyBoardInteractiveAuthenticationHandler keyBoardInteractiveAuthenticationHandler )
    {
      this.ConnectionManagerInternal.Authenticate( ConnectionServiceName, userName, keyBoardInteractiveAuthenticationHandler );
    }

    #endregion

    #region Event raisers

    private void OnHostKeyReceived( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey, ref bool? accept )
    {
      HostKeyReceivedEventHandler handler = this.HostKeyReceived;
      if( handler == null )
        return;

      HostKeyReceivedEventArgs e = new HostKeyReceivedEventArgs( publicKeyAlgorithm, hostKey );
      handler( this, e );
      accept = e.AcceptHostKey;
    }

    private void OnAuthenticationBannerReceived( string bannerMessage, string languageTag )
    {
      AuthenticationBannerReceivedEventHandler handler = this.AuthenticationBannerReceived;
      if( handler != null )
        handler( this, new AuthenticationBannerReceivedEventArgs( bannerMessage, languageTag ) );
    }

    private void OnConnectionManagerDisconnected( bool remote, int reasonCode, string description, string languageTag )
    {
      this.ConnectionProtocolInternal = null;

      DisconnectedEventHandler handler = this.Disconnected;
      if( handler != null )
        handler( this, new DisconnectedEventArgs( remote, ( SSHDisconnectReason )reasonCode, description, languageTag ) );
    }

    #endregion

    protected SocketIOProvider IOProviderInternal;
    protected SSHClientConnectionManager ConnectionManagerInternal;
    protected SSHConnectionProtocol ConnectionProtocolInternal;
    protected string HostNameInternal;
    protected int PortInternal;
  }
}
