/*
 * Handles the client side of an SSH connection: it builds the transport, authentication and
 * connection protocol layers, connects, runs key exchange, authenticates and disconnects.
 * CreateProtocolLayers must run before Connect, because it sets TransportLayerInternal, which
 * Connect reads, and it subscribes to the transport layer's Disconnected event. Connect opens the
 * transport, runs its own key exchange with no server payload, prepares the authentication layer
 * and requests the user authentication service. Each Authenticate overload gets the authentication
 * layer and calls OnAuthenticateStarting and OnAuthenticateEnded around it; if the host closes the
 * connection or a timeout occurs, it calls Disconnect before rethrowing. A transport-level
 * disconnect is passed to a thread-pool thread, which calls Disconnect and then raises
 * Disconnected.
 */
using System;
using System.Threading;
using Xceed.FileSystem;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;

namespace Xceed.SSH.Client
{
  /// <summary>
  /// Serves both as the connection manager and as its own key exchange provider, so key exchange
  /// runs through the explicit interface method below.
  /// </summary>
  public class SSHClientConnectionManager : SSHConnectionManager, ISSHKeyExchangeProvider
  {

    /// <summary>
    /// Raised on a thread-pool thread by OnDisconnectedThread, after Disconnect has been called,
    /// with the values taken from the transport layer's disconnect notification.
    /// </summary>
    public event SSHTransportLayerProtocol.DisconnectedEventHandler Disconnected;


    public SSHClientConnectionManager(
      ISSHIOProvider ioProvider,
      ISSHProtocolProvider protocolProvider,
      ISSHUtilityManager utilityManager)
      :
      base(ioProvider, protocolProvider, utilityManager)
    {
      // Registers this instance as the key exchange provider held by the base class.
      this.KeyExchangeProvider = this;
    }

    /// <summary>
    /// Negotiates algorithms, derives keys and installs them. Client-to-server keys take effect at
    /// once; server-to-client ones are only stored on the transport layer as New* values. Connect
    /// passes null here.
    /// </summary>
    void ISSHKeyExchangeProvider.KeyExchange(
      SSHPacketPayload serverKeyExchangeInitialization)
    {
      byte[] sharedSecret;
      byte[] exchangeHash;
      ISSHKeyExchangeAlgorithm keyExchangeAlgorithm;
      ISSHPublicKeyAlgorithm publicKeyAlgorithm;
      ISSHEncryptionAlgorithm encryptionClientToServerAlgorithm;
      ISSHEncryptionAlgorithm encryptionServerToClientAlgorithm;
      ISSHDataIntegrityAlgorithm dataIntegrityClientToServerAlgorithm;
      ISSHDataIntegrityAlgorithm dataIntegrityServerToClientAlgorithm;
      ISSHCompressionAlgorithm compressionClientToServerAlgorithm;
      ISSHCompressionAlgorithm compressionServerToClientAlgorithm;

      // The previous state is saved under SynchronizingLock so that the finally block can restore
      // it whether the exchange succeeds or throws.
      SSHConnectionManager.States oldState;
      lock( this.SynchronizingLock )
      {
        oldState = this.StateInternal;
        this.StateInternal = SSHConnectionManager.States.KeyExchanging;
      }

      try
      {
        this.TraceWriterInternal.WriteLine( "SSHClientConnectionManager.KeyExchange() initiating key exchange" );

        // Casting null yields null, so the Connect path hands null to the transport layer. A
        // non-null payload of another type throws InvalidCastException, which the general catch
        // wraps in SSHKeyExchangeException.
        KeyExchangeInitializationPayload keyExchangeInitializationPayload
          = ( KeyExchangeInitializationPayload )serverKeyExchangeInitialization;

        // ask the Transport Layer to perform a key exchange, get the results
        SSHTransportLayerProtocol transportLayerProtocol
          = this.ProtocolManagerInternal.GetProtocol<SSHTransportLayerProtocol>( true );

        // NewKeysLock is held across negotiation, derivation and installation, so this whole
        // sequence is serialized with any other code that takes the same lock.
        lock( transportLayerProtocol.NewKeysLock )
        {
          transportLayerProtocol.KeyExchange(
            keyExchangeInitializationPayload,
            out sharedSecret,
            out exchangeHash,
            out keyExchangeAlgorithm,
            out publicKeyAlgorithm,
            out encryptionClientToServerAlgorithm,
            out encryptionServerToClientAlgorithm,
            out dataIntegrityClientToServerAlgorithm,
            out dataIntegrityServerToClientAlgorithm,
            out compressionClientToServerAlgorithm,
            out compressionServerToClientAlgorithm );

          this.TraceWriterInternal.WriteLine(
            "SSHClientConnectionManager.KeyExchange() key exchange completed:"
              + "\r\n  - key exchange: {0}"
              + "\r\n  - public key: {1}"
              + "\r\n  - encryption client to server: {2}"
              + "\r\n  - encryption server to client: {3}"
              + "\r\n  - mac client to server: {4}"
              + "\r\n  - mac server to client: {5}"
              + "\r\n  - compression client to server: {6}"
              + "\r\n  - compression server to client: {7}",
            keyExchangeAlgorithm.GetType().Name,
            publicKeyAlgorithm.GetType().Name,
            encryptionClientToServerAlgorithm.GetType().Name,
            encryptionServerToClientAlgorithm.GetType().Name,
            dataIntegrityClientToServerAlgorithm.GetType().Name,
            dataIntegrityServerToClientAlgorithm.GetType().Name,
            compressionClientToServerAlgorithm.GetType().Name,
            compressionServerToClientAlgorithm.GetType().Name );

          //we are the first exchange
          if( this.SessionIdentifier == null )
          {
            // Only the first exchange sets the session identifier. Later exchanges keep it, so key
            // derivation always uses the first exchange hash as the identifier while passing the
            // current hash alongside it.
            this.SessionIdentifier = exchangeHash;
          }
          byte[] sessionIdentifier = this.SessionIdentifier;

          //set the generated keys in the created security transporter/algorithms
          byte[] initialIVClientToServer;
          byte[] initialIVServerToClient;
          byte[] encryptionKeyClientToServer;
          byte[] encryptionKeyServerToClient;
          byte[] integrityKeyClientToServer;
          byte[] integrityKeyServerToClient;

          // On the first exchange, exchangeHash and sessionIdentifier are the same array. On a
          // later exchange they differ, and both are passed in.
          transportLayerProtocol.DeriveKeys( sharedSecret, exchangeHash, sessionIdentifier,
                                             publicKeyAlgorithm, out initialIVClientToServer, out initialIVServerToClient,
                                             out encryptionKeyClientToServer, out encryptionKeyServerToClient, out integrityKeyClientToServer,
                                             out integrityKeyServerToClient );

          // Client-to-server keys are applied right away through the packet IO manager, so
          // outgoing packets switch to the new algorithms from this point on.
          transportLayerProtocol.UseNewKeysClientToServer(
            this.PacketIOManagerInternal,
            sharedSecret,
            exchangeHash,
            publicKeyAlgorithm,
            encryptionClientToServerAlgorithm,
            dataIntegrityClientToServerAlgorithm,
            compressionClientToServerAlgorithm,
            initialIVClientToServer,
            encryptionKeyClientToServer,
            integrityKeyClientToServer );
          // The server-to-client side is not applied here. The algorithms, IV and keys are left on
          // the transport layer as pending New* values.
          transportLayerProtocol.NewEncryptionAlgorithmServerToClient = encryptionServerToClientAlgorithm;
          transportLayerProtocol.NewDataIntegrityAlgorithmServerToClient = dataIntegrityServerToClientAlgorithm;
          transportLayerProtocol.NewCompressionAlgorithmServerToClient = compressionServerToClientAlgorithm;
          transportLayerProtocol.NewEncryptionIVServerToClient = initialIVServerToClient;
          transportLayerProtocol.NewEncryptionKeyServerToClient = encryptionKeyServerToClient;
          transportLayerProtocol.NewIntegrityKeyServerToClient = integrityKeyServerToClient;
        }
      }
      catch( SSHKeyExchangeException )
      {
        // These three exception types pass through unchanged. Any other failure is wrapped in
        // SSHKeyExchangeException with the original as the inner exception.
        throw;
      }
      catch( RejectedSSHHostKeyException )
      {
        throw;
      }
      catch( SSHInvalidSignatureException )
      {
        throw;
      }
      catch( Exception ex )
      {
        throw new SSHKeyExchangeException(
          "An error occurred during key exchange. See the inner exception for details.", ex );
      }
      finally
      {
        lock( this.SynchronizingLock )
        {
          //update local properties
          this.StateInternal = oldState;
        }
      }
    }

    /// <summary>
    /// Stacks transport, then authentication, then connection, each layered on the one before it,
    /// with overridable hooks before and after.
    /// </summary>
    public void CreateProtocolLayers()
    {
      // By default this returns ProtocolManagerInternal; an override can supply a different
      // manager.
      SSHProtocolManager protocolManager = this.OnCreatingProtocolLayers();

      // initialize layer protocols, link them
      SSHTransportLayerProtocol transportLayerProtocol
        = protocolManager.LayerProtocol<SSHTransportLayerProtocol>( null, false );

      SSHAuthenticationProtocol authenticationProtocol
        = protocolManager.LayerProtocol<SSHAuthenticationProtocol>( transportLayerProtocol, false );

      // The connection layer's reference is not kept here; other code gets it back through the
      // protocol manager.
      protocolManager.LayerProtocol<SSHConnectionProtocol>( authenticationProtocol, false );

      this.OnProtocolLayersCreated( protocolManager );

      // This is assigned last, after OnProtocolLayersCreated has hooked the transport layer's
      // Disconnected event.
      this.TransportLayerInternal = transportLayerProtocol;
    }

    /// <summary>
    /// If any step throws, result stays false, and OnConnected(false) still runs before the
    /// exception propagates. On success, OnConnected(true) runs.
    /// </summary>
    public void Connect()
    {
      bool result = false;
      DateTime now = DateTime.Now;

      this.TraceWriterInternal.WriteLine( "SSHClientConnectionManager.Connect() at {0}", now );

      try
      {
        // call OnConnecting handler
        this.OnConnecting();

        // open TCP connection
        SSHTransportLayerProtocol transportLayer = this.TransportLayerInternal;
        // TransportLayerInternal is set only by CreateProtocolLayers and cleared by Disconnect, so
        // CreateProtocolLayers must have run since the last disconnect.
        transportLayer.Connect( this );

        // do the key exchange
        ISSHKeyExchangeProvider thisAsKeyExchange = this;
        // Null means the client starts the exchange without a server initialization payload in
        // hand.
        thisAsKeyExchange.KeyExchange( null );

        // create the authentication protocol, ready for auth
        this.ProtocolManagerInternal
          .GetProtocol<SSHAuthenticationProtocol>( true, true );

        // request a service
        transportLayer.RequestService( SSHConstants.UserAuthenticationServiceName );

        result = true;
      }
      finally
      {
        // call OnConnected handler
        base.OnConnected( result );
      }
    }

    /// <summary>
    /// If CanDisconnect refuses, this only traces and returns false. Otherwise it gives the
    /// transport layer the reason values, drops the reference to it, and runs the OnDisconnecting
    /// and OnDisconnected hooks. It returns true unless OnDisconnecting throws; in that case
    /// OnDisconnected(false) runs and the exception propagates.
    /// </summary>
    public bool Disconnect( bool remote, int reasonCode, string description, string languageTag )
    {
      bool result = false;
      bool canDisconnect = this.CanDisconnect();
      if( ! canDisconnect )
      {
        this.TraceWriterInternal.WriteLine( "SSHClientConnectionManager.Disconnect() IGNORED. State: {3}. Remote: {0} Reason: {1}/{2}",
          remote, reasonCode, description, this.StateInternal );
        return result;
      }

      this.TraceWriterInternal.WriteLine( "SSHClientConnectionManager.Disconnect() starting. Remote: {0} Reason: {1}/{2}",
        remote, reasonCode, description );

      try
      {
        if( this.TransportLayerInternal != null )
        {
          // For a remote disconnect, the caller's reason, description and language are ignored and
          // replaced by 0 and empty strings. They still appear in the trace lines.
          if( remote )
          {
            // Set the properties with default values -- this will tell
            // the protocol to initialize the Disconnect message with those
            // default values.
            this.TransportLayerInternal.DisconnectReasonCode = 0;
            this.TransportLayerInternal.DisconnectDescription = string.Empty;
            this.TransportLayerInternal.DisconnectLanguageTag = string.Empty;
          }
          else
          {
            // Set those properties to the slected reason for disconnect --
            // this will tell the protocol to initialize the Disconnect
            // message with those values.
            this.TransportLayerInternal.DisconnectReasonCode = reasonCode;
            this.TransportLayerInternal.DisconnectDescription = description;
            this.TransportLayerInternal.DisconnectLanguageTag = languageTag;
          }
        }
        // After the reason values are handed over, only this manager's reference is dropped; the
        // transport layer itself is not called here. A later Connect needs CreateProtocolLayers
        // again.
        this.TransportLayerInternal = null;

        // call OnDisconnecting handler
        base.OnDisconnecting();

        result = true;
      }
      finally
      {
        // call OnDisconnected handler
        base.OnDisconnected( result );

        // and trace the disconnection
        var now = DateTime.Now;
        // This trace runs on both success and failure and records the final result.
        this.TraceWriterInternal.WriteLine(
          "SSHClientConnectionManager.Disconnect() completed at {0} with {1} result", now, result );
      }
      return result;
    }

    /// <summary>
    /// All four Authenticate overloads follow this pattern. OnAuthenticateEnded runs with true only
    /// on success. A disconnect or timeout triggers Disconnect before the rethrow; any other
    /// exception propagates without disconnecting.
    /// </summary>
    public virtual void Authenticate( string serviceName, string userName, string password )
    {
      SSHProtocolManager protocolManager = this.ProtocolManager;
      ISSHTransportLayerProtocol transportLayer
        = protocolManager.GetProtocol<ISSHTransportLayerProtocol>( true );

      bool result = false;
      base.OnAuthenticateStarting();
      try
      {
        SSHAuthenticationProtocol authenticationLayer
          = protocolManager.LayerProtocol<SSHAuthenticationProtocol>( transportLayer, true );

        authenticationLayer.Authenticate( serviceName, userName, password );
        result = true;
      }
      catch( SSHDisconnectedException )
      {
        // Because remote is true, Disconnect replaces this reason code and text with 0 and empty
        // strings, so the description only reaches the trace.
        this.Disconnect( true, (int)SSHDisconnectReason.ConnectionLost, "During a call to Authenticate(), the remore host closed the connection.", "en" );
        throw;
      }
      catch( SSHTimeoutException )
      {
        this.Disconnect( true, (int)SSHDisconnectReason.ConnectionLost, "During a call to Authenticate(), a timeout occurred.", "en" );
        throw;
      }
      finally
      {
        base.OnAuthenticateEnded( result );
      }
    }

    /// <summary>
    /// Passes the transport layer's public key algorithm factory to the authentication layer
    /// together with the caller's key data.
    /// </summary>
    public virtual void Authenticate( string serviceName, string userName, ISSHPublicKeyAuthenticationData publicKeyAuthenticationData )
    {
      SSHProtocolManager protocolManager = this.ProtocolManager;
      ISSHTransportLayerProtocol transportLayer
        = protocolManager.GetProtocol<ISSHTransportLayerProtocol>( true );

      bool result = false;
      base.OnAuthenticateStarting();
      try
      {
        SSHAuthenticationProtocol authenticationLayer
          = protocolManager.LayerProtocol<SSHAuthenticationProtocol>( transportLayer, true );

        ISSHPublicKeyAlgorithmFactory publicKeyFactory = transportLayer.PublicKeyAlgorithmFactory;
        authenticationLayer.Authenticate(
          serviceName,
          userName,
          publicKeyFactory,
          publicKeyAuthenticationData );
        result = true;
      }
      catch( SSHDisconnectedException )
      {
        this.Disconnect( true, (int)SSHDisconnectReason.ConnectionLost, "During a call to Authenticate(), the remore host closed the connection.", "en" );
        throw;
      }
      catch( SSHTimeoutException )
      {
        this.Disconnect( true, (int)SSHDisconnectReason.ConnectionLost, "During a call to Authenticate(), a timeout occurred.", "en" );
        throw;
      }
      finally
      {
        base.OnAuthenticateEnded( result );
      }
    }

    /// <summary>
    /// Adapts the caller's handler to the protocol-level delegate. When the caller's handler is
    /// null, null is passed on.
    /// </summary>
    public virtual void Authenticate( string serviceName, string userName, KeyBoardInteractiveAuthenticationHandler keyBoardInteractiveAuthenticationHandler )
    {
      SSHProtocolManager protocolManager = this.ProtocolManager;
      ISSHTransportLayerProtocol transportLayer
        = protocolManager.GetProtocol<ISSHTransportLayerProtocol>( true );

      bool result = false;
      base.OnAuthenticateStarting();
      try
      {
        SSHAuthenticationProtocol authenticationLayer
          = protocolManager.LayerProtocol<SSHAuthenticationProtocol>( transportLayer, true );

        SSHAuthenticationProtocol.KeyBoardInteractiveAuthenticationHandler keyboardInteractiveHandler = null;
        if( keyBoardInteractiveAuthenticationHandler != null )
        {
          // Copies each prompt, its echo flag and the current response into a request array, calls
          // the caller's handler, and then writes each Response back by index. For example, with
          // NumPrompts 2, entries 0 and 1 are built and both are copied back. With zero prompts,
          // the handler still runs with an empty array.
          keyboardInteractiveHandler = ( _userName, requestPayload, responsePayload ) =>
          {
            int numPrompts = requestPayload.NumPrompts;
            var clientRequest = new KeyboardInteractiveRequest[ numPrompts ];

            for( int index = 0; index < numPrompts; ++index )
            {
              clientRequest[ index ] = new KeyboardInteractiveRequest(
                requestPayload.Prompts[ index ],
                requestPayload.Echoes[ index ],
                responsePayload.Responses[ index ] );
            }

            keyBoardInteractiveAuthenticationHandler(
              _userName,
              requestPayload.Name,
              requestPayload.Instruction,
              requestPayload.LanguageTag,
              clientRequest );

            for( int index = 0; index < numPrompts; ++index )
            {
              responsePayload.Responses[ index ] = clientRequest[ index ].Response;
            }
          };
        }

        // The cast to IList<string> selects the overload that takes a string list, which is passed
        // as null.
        authenticationLayer.Authenticate(
          serviceName,
          userName,
          ( System.Collections.Generic.IList<string> )null,
          keyboardInteractiveHandler );

        result = true;
      }
      catch( SSHDisconnectedException )
      {
        this.Disconnect( true, (int)SSHDisconnectReason.ConnectionLost, "During a call to Authenticate(), the remore host closed the connection.", "en" );
        throw;
      }
      catch( SSHTimeoutException )
      {
        this.Disconnect( true, (int)SSHDisconnectReason.ConnectionLost, "During a call to Authenticate(), a timeout occurred.", "en" );
        throw;
      }
      finally
      {
        base.OnAuthenticateEnded( result );
      }
    }

    /// <summary>
    /// Sends only the service and user names, with no password, key or interactive handler.
    /// </summary>
    public virtual void Authenticate( string serviceName, string userName )
    {
      SSHProtocolManager protocolManager = this.ProtocolManager;
      ISSHTransportLayerProtocol transportLayer
        = protocolManager.GetProtocol<ISSHTransportLayerProtocol>( true );

      bool result = false;
      base.OnAuthenticateStarting();
      try
      {
        SSHAuthenticationProtocol authenticationLayer
          = protocolManager.LayerProtocol<SSHAuthenticationProtocol>( transportLayer, true );

        authenticationLayer.Authenticate( serviceName, userName );

        result = true;
      }
      catch( SSHDisconnectedException )
      {
        this.Disconnect( true, (int)SSHDisconnectReason.ConnectionLost, "During a call to Authenticate(), the remore host closed the connection.", "en" );
        throw;
      }
      catch( SSHTimeoutException )
      {
        this.Disconnect( true, (int)SSHDisconnectReason.ConnectionLost, "During a call to Authenticate(), a timeout occurred.", "en" );
        throw;
      }
      finally
      {
        base.OnAuthenticateEnded( result );
      }
    }

    /// <summary>
    /// Handles the transport layer's Disconnected event, which OnProtocolLayersCreated subscribes
    /// to. The work is queued to the thread pool, so Disconnect runs outside the call made by the
    /// transport layer.
    /// </summary>
    protected virtual void OnDisconnected( bool remote, int reasonCode, string description, string languageTag )
    {
      DisconnectedEventArgs e = new DisconnectedEventArgs(
        remote, (SSHDisconnectReason) reasonCode, description, languageTag );

      ThreadPool.QueueUserWorkItem(
        new WaitCallback( this.OnDisconnectedThread ), e );
    }

    /// <summary>
    /// Calls Disconnect first and then raises Disconnected, even when Disconnect ignored the
    /// request and returned false. The handler is copied to a local so that an unsubscribe between
    /// the null check and the call cannot make it null.
    /// </summary>
    private void OnDisconnectedThread( object state )
    {
      var e = ( DisconnectedEventArgs )state;

      var remote = e.RemoteDisconnection;
      var reasonCode = (int)e.DisconnectReason;
      var description = e.Description;
      var languageTag = e.LanguageTag;

      this.Disconnect( remote, reasonCode, description, languageTag );

      var handler = this.Disconnected;
      if( handler != null )
      {
        handler( remote, reasonCode, description, languageTag );
      }
    }

    protected virtual SSHProtocolManager OnCreatingProtocolLayers()
    {
      return ( this.ProtocolManagerInternal );
    }

    /// <summary>
    /// Gets the transport layer from the manager returned by OnCreatingProtocolLayers and hooks its
    /// disconnect notification to OnDisconnected.
    /// </summary>
    protected virtual void OnProtocolLayersCreated( SSHProtocolManager protocolManager )
    {
      SSHTransportLayerProtocol transportLayer
        = protocolManager.GetProtocol<SSHTransportLayerProtocol>( true );

      transportLayer.Disconnected += this.OnDisconnected;
    }

    /// <summary>
    /// Set by CreateProtocolLayers, cleared by Disconnect, and read by Connect and Disconnect.
    /// </summary>
    protected SSHTransportLayerProtocol TransportLayerInternal;
  }
}
