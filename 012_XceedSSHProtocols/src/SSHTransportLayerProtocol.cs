/*
 * Implements the client side of the SSH transport layer: it exchanges identification strings,
 * negotiates algorithms, derives and installs session keys, and frames each packet that passes
 * through the packet I/O chains. DoConnect must run first. It installs no-op encryption, MAC and
 * compression, performs the version exchange, and registers this object as a sender and receiver
 * with handlers for transport messages. WritePacket and ReadPacket wrap or unwrap the payload
 * handled by the next layer with length, padding, encryption and MAC. A key exchange runs
 * KeyExchange, then UseNewKeysClientToServer for outgoing traffic, while the server's NEWKEYS
 * makes OnNewKeysPacketReceived install the staged incoming algorithms. Several locks keep the
 * key-exchange flag, the send order and the staged keys consistent across threads.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
   public class SSHTransportLayerProtocol : SSHProtocol, ISSHTransportLayerProtocol, ISSHPacketSender, ISSHPacketReceiver, ISSHSequenceNumberGenerator
   {
      #region (Constants)

      /// <summary>
      /// Size in bytes of the uint32 packet_length field that opens every binary packet; the value
      /// it carries excludes these 4 bytes and the MAC.
      /// </summary>
      public const int PacketLengthSize = 4;
      public const int PaddingLengthSize = 1;
      /// <summary>
      /// The padding-length byte follows packet_length directly, so it sits at offset 4 and the
      /// payload starts at offset 5.
      /// </summary>
      public const int PaddingLengthOffset = PacketLengthSize;
      /// <summary>
      /// WritePacket reserves these 5 header bytes before the payload is written and seeks back to
      /// fill them once the sizes are known.
      /// </summary>
      public const int PayloadOffset = PaddingLengthOffset + PaddingLengthSize;
      public const int MinimumCipherBlockSize = 8;
      /// <summary>
      /// Padding is never shorter than this; WritePacket starts from 4 and only adds to it.
      /// </summary>
      public const byte MinimumPaddingLength = 4;
      /// <summary>
      /// The padding length travels in one byte, so 255 is the largest value the field can hold.
      /// </summary>
      public const byte MaximumPaddingLength = 255;
      /// <summary>
      /// Smallest total of length field, padding-length byte, payload and padding that WritePacket
      /// emits; shorter packets get extra padding. Multiplied by the cipher block size, it also
      /// sizes the chunk buffers in WritePacket and ReadPacket.
      /// </summary>
      public const int MinimumPacketSize = 16;
      /// <summary>
      /// Zero-length input for TransformFinalBlock, which finishes the outgoing MAC without feeding
      /// it more data.
      /// </summary>
      protected static readonly byte[] EmptyBuffer = new byte[0];

      #endregion

      #region Constructors & Destructor

      /// <summary>
      /// Installs the default algorithm factories. DoConnect and every Choose method create
      /// algorithms through these protected fields, so a subclass can replace them before
      /// connecting.
      /// </summary>
      public SSHTransportLayerProtocol()
      {
         EncryptionAlgorithmFactoryInternal = new DefaultSSHEncryptionAlgorithmFactory();
         CompressionAlgorithmFactoryInternal = new DefaultSSHCompressionAlgorithmFactory();
         DataIntegrityAlgorithmFactoryInternal = new DefaultSSHDataIntegrityAlgorithmFactory();
         KeyExchangeAlgorithmFactoryInternal = new DefaultSSHKeyExchangeAlgorithmFactory();
         PublicKeyAlgorithmFactoryInternal = new DefaultSSHPublicKeyExchangeFactory();
      }

      #endregion

      #region ISSHTransportLayerProtocol Members

      /// <summary>
      /// remote is true when the peer sent a Disconnect message and false when InitiateDisconnect
      /// reports a locally started disconnect.
      /// </summary>
      public delegate void DisconnectedEventHandler( bool remote, int reasonCode, string description, string languageTag );

      /// <summary>
      /// Handlers vote through the ref parameter: leaving it null means no decision, true accepts,
      /// and false makes HostKeyReceived throw. With several subscribers, each one sees the value
      /// left by those called before it.
      /// </summary>
      public delegate void HostKeyReceivedEventHandler( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey, ref bool? accept );
      public event HostKeyReceivedEventHandler HostKeyReceived
      {
         // Lock-free subscribe: combine the current delegate with value and publish the result
         // only if the field still holds what was read. If another thread changed it meanwhile,
         // CompareExchange returns the newer delegate and the loop retries on it.
         add { var current = m_onHostKeyReceived; var expected = current; do { expected = current; current = System.Threading.Interlocked.CompareExchange( ref m_onHostKeyReceived, expected + value, expected ); } while( ( object )current != ( object )expected ); }
         // Same compare-and-swap loop as add, removing value instead; removing a handler that is
         // not subscribed leaves the list unchanged.
         remove { var current = m_onHostKeyReceived; var expected = current; do { expected = current; current = System.Threading.Interlocked.CompareExchange( ref m_onHostKeyReceived, expected - value, expected ); } while( ( object )current != ( object )expected ); }
      }
      public event DisconnectedEventHandler Disconnected
      {
         // Uses the same retrying compare-and-swap as HostKeyReceived, so concurrent subscriptions
         // are not lost.
         add { var current = m_onDisconnected; var expected = current; do { expected = current; current = System.Threading.Interlocked.CompareExchange( ref m_onDisconnected, expected + value, expected ); } while( ( object )current != ( object )expected ); }
         remove { var current = m_onDisconnected; var expected = current; do { expected = current; current = System.Threading.Interlocked.CompareExchange( ref m_onDisconnected, expected - value, expected ); } while( ( object )current != ( object )expected ); }
      }

      public ISSHKeyExchangeAlgorithmFactory KeyExchangeAlgorithmFactory
      {
         get { return KeyExchangeAlgorithmFactoryInternal; }
      }

      public ISSHPublicKeyAlgorithmFactory PublicKeyAlgorithmFactory
      {
         get { return PublicKeyAlgorithmFactoryInternal; }
      }

      public ISSHEncryptionAlgorithmFactory EncryptionAlgorithmFactory
      {
         get { return EncryptionAlgorithmFactoryInternal; }
      }

      public ISSHDataIntegrityAlgorithmFactory DataIntegrityAlgorithmFactory
      {
         get { return DataIntegrityAlgorithmFactoryInternal; }
      }

      public ISSHCompressionAlgorithmFactory CompressionAlgorithmFactory
      {
         get { return CompressionAlgorithmFactoryInternal; }
      }

      public ISSHKeyExchangeAlgorithm KeyExchangeAlgorithm
      {
         get { return KeyExchangeAlgorithmInternal; }
      }

      public ISSHPublicKeyAlgorithm PublicKeyAlgorithm
      {
         get { return PublicKeyAlgorithmInternal; }
      }

      /// <summary>
      /// The current outbound cipher. It starts as the no-encryption algorithm set in DoConnect and
      /// is replaced, with the old one disposed, by UseNewKeysClientToServer.
      /// </summary>
      public ISSHEncryptionAlgorithm EncryptionAlgorithmClientToServer
      {
         get
         {
            return EncryptionAlgorithmClientToServerInternal;
         }
      }

      /// <summary>
      /// The current inbound cipher, replaced by UseNewKeysServerToClient once the server's NEWKEYS
      /// has arrived and the new algorithms are staged.
      /// </summary>
      public ISSHEncryptionAlgorithm EncryptionAlgorithmServerToClient
      {
         get
         {
            return EncryptionAlgorithmServerToClientInternal;
         }
      }

      /// <summary>
      /// WritePacket reads the outbound MAC from this field on every packet, so a swap takes effect
      /// on the next packet written.
      /// </summary>
      public ISSHDataIntegrityAlgorithm DataIntegrityAlgorithmClientToServer
      {
         get
         {
            return DataIntegrityAlgorithmClientToServerInternal;
         }
      }

      public ISSHDataIntegrityAlgorithm DataIntegrityAlgorithmServerToClient
      {
         get
         {
            return DataIntegrityAlgorithmServerToClientInternal;
         }
      }

      public ISSHCompressionAlgorithm CompressionAlgorithmClientToServer
      {
         get
         {
            return CompressionAlgorithmClientToServerInternal;
         }
      }

      public ISSHCompressionAlgorithm CompressionAlgorithmServerToClient
      {
         get
         {
            return CompressionAlgorithmServerToClientInternal;
         }
      }

      // new algorithms proposed by the server and accepted during a key re-exchange
      public ISSHEncryptionAlgorithm NewEncryptionAlgorithmServerToClient
      {
         get { return NewEncryptionAlgorithmServerToClientInternal; }
         set { NewEncryptionAlgorithmServerToClientInternal = value; }
      }

      public ISSHDataIntegrityAlgorithm NewDataIntegrityAlgorithmServerToClient
      {
         get { return NewDataIntegrityAlgorithmServerToClientInternal; }
         set { NewDataIntegrityAlgorithmServerToClientInternal = value; }
      }

      public ISSHCompressionAlgorithm NewCompressionAlgorithmServerToClient
      {
         get { return NewCompressionAlgorithmServerToClientInternal; }
         set { NewCompressionAlgorithmServerToClientInternal = value; }
      }

      /// <summary>
      /// The staged IV, encryption key and integrity key are raw derived values;
      /// UseNewKeysServerToClient passes them through FitKey to reach the sizes the chosen
      /// algorithms need.
      /// </summary>
      public byte[] NewEncryptionIVServerToClient
      {
         get { return NewEncryptionIVServerToClientInternal; }
         set { NewEncryptionIVServerToClientInternal = value; }
      }

      public byte[] NewEncryptionKeyServerToClient
      {
         get { return NewEncryptionKeyServerToClientInternal; }
         set { NewEncryptionKeyServerToClientInternal = value; }
      }

      public byte[] NewIntegrityKeyServerToClient
      {
         get { return NewIntegrityKeyServerToClientInternal; }
         set { NewIntegrityKeyServerToClientInternal = value; }
      }

      /// <summary>
      /// True from the moment KeyExchange sends its KEXINIT until UseNewKeysClientToServer
      /// finishes. Both writes happen under StateLockInternal, and AcquireKeyExchangeLock reads the
      /// flag under the same lock.
      /// </summary>
      public bool PerformingKeyExchange
      {
         get { return this.PerformingKeyExchangeInternal; }
         protected set { this.PerformingKeyExchangeInternal = value; }
      }

      /// <summary>
      /// OnNewKeysPacketReceived reads the six New...ServerToClient values under this lock and
      /// clears them under it, so values staged while holding it are taken together.
      /// </summary>
      public object NewKeysLock
      {
         get { return NewKeysLockInternal; }
      }

      public SSHIdentificationString ClientSSHIdentificationString
      {
         get { return ClientIDStringInternal; }
      }

      public SSHIdentificationStringByteReader ServerSSHIdentificationString
      {
         get { return ServerIDStringInternal; }
      }

      /// <summary>
      /// A nonzero code makes DoDisconnect send a Disconnect message with this code, description
      /// and language tag before tearing down; zero sends nothing.
      /// </summary>
      public int DisconnectReasonCode
      {
         get
         {
            return DisconnectReasonCodeInternal;
         }
         set
         {
            DisconnectReasonCodeInternal = value;
         }
      }

      public string DisconnectDescription
      {
         get
         {
            return DisconnectDescriptionInternal;
         }
         set
         {
            DisconnectDescriptionInternal = value;
         }
      }

      public string DisconnectLanguageTag
      {
         get
         {
            return DisconnectLanguageTagInternal;
         }
         set
         {
            DisconnectLanguageTagInternal = value;
         }
      }

      /// <summary>
      /// Assigned only by UseNewKeysClientToServer from the exchange just completed, so it stays
      /// null until the first exchange finishes.
      /// </summary>
      public byte[] ExchangeHash
      {
         get
         {
            return ExchangeHashInternal;
         }
      }

      #endregion

      #region ISSHPacketSender Members

      /// <summary>
      /// Exposes the send counter to the connection manager. DoConnect installs this object as
      /// SendSequenceNumberGenerator when none is set, and DoDisconnect clears it.
      /// </summary>
      int ISSHSequenceNumberGenerator.PacketSequenceNumber
      {
         get { return SendPacketSequenceNumberInternal.Value; }
      }

      #endregion

      #region ISSHPacketReceiver Members

      // Gets the packet sequence number, which corresponds to the index of 
      // the current packet.
      public int SendPacketSequenceNumber
      {
         get { return SendPacketSequenceNumberInternal.Value; }
      }

      /// <summary>
      /// Counts packets read. ReadPacket feeds it into the incoming MAC and increments it after
      /// each packet it returns.
      /// </summary>
      public int ReceivePacketSequenceNumber
      {
         get { return ReceivePacketSequenceNumberInternal.Value; }
      }

      #endregion

      /// <summary>
      /// Order matters here. The no-op algorithms must exist before any packet passes through
      /// WritePacket or ReadPacket, which use them without null checks. The version exchange runs
      /// directly on the raw streams, because the identification line is not framed as a packet.
      /// </summary>
      protected override void DoConnect( SSHConnectionManager connectionManager )
      {
         this.ConnectionManagerInternal = connectionManager;

         TraceWriterInternal = connectionManager.TraceWriter;

         var ioManager = connectionManager.IOManager;

         IOManagerInternal = ioManager;
         PacketIOManagerInternal = connectionManager.PacketIOManager;

         // No encryption, compression or MAC in either direction until the first key exchange
         // installs real algorithms.
         EncryptionAlgorithmClientToServerInternal = EncryptionAlgorithmFactoryInternal.Create( SSHEncryptionMethods.NoEncryption );
         EncryptionAlgorithmServerToClientInternal = EncryptionAlgorithmFactoryInternal.Create( SSHEncryptionMethods.NoEncryption );
         CompressionAlgorithmClientToServerInternal = CompressionAlgorithmFactoryInternal.Create( SSHCompressionMethods.NoCompression );
         CompressionAlgorithmServerToClientInternal = CompressionAlgorithmFactoryInternal.Create( SSHCompressionMethods.NoCompression );
         DataIntegrityAlgorithmClientToServerInternal = DataIntegrityAlgorithmFactoryInternal.Create( SSHDataIntegrityMethods.NoDataIntegrity );
         DataIntegrityAlgorithmServerToClientInternal = DataIntegrityAlgorithmFactoryInternal.Create( SSHDataIntegrityMethods.NoDataIntegrity );

         this.ProtocolVersionExchange( ioManager );

         // Joining both chains makes WritePacket and ReadPacket wrap every packet that the manager
         // sends or receives.
         PacketIOManagerInternal.AddPacketSender( this );
         PacketIOManagerInternal.AddPacketReceiver( this );

         // Disconnect, Ignore and NewKeys get handlers, and the trailing number is passed as-is to
         // the manager. The other types are only registered so their IDs can be parsed and awaited
         // with ReceivePayload.
         PacketIOManagerInternal.AddPacketPayloadType<DisconnectPayload>( ( byte )SSHPacketPayloadID.Disconnect, this.OnDisconnectPacketReceived, 5 );
         PacketIOManagerInternal.AddPacketPayloadType<IgnorePayload>( ( byte )SSHPacketPayloadID.Ignore, this.OnIgnorePacketReceived, 5 );
         PacketIOManagerInternal.AddPacketPayloadType<UnimplementedPayload>( ( byte )SSHPacketPayloadID.Unimplemented );
         PacketIOManagerInternal.AddPacketPayloadType<DebugPayload>( ( byte )SSHPacketPayloadID.Debug );
         PacketIOManagerInternal.AddPacketPayloadType<KeyExchangeInitializationPayload>( ( byte )SSHPacketPayloadID.KeyExchangeInit );

         PacketIOManagerInternal.AddPacketPayloadType<NewKeysPayload>( ( byte )SSHPacketPayloadID.NewKeys, this.OnNewKeysPacketReceived, 5 );

         PacketIOManagerInternal.AddPacketPayloadType<DiffieHellmanKeyExchangeInitializationPayload>( ( byte )SSHPacketPayloadID.DiffieHellmanKeyExchangeInit );
         PacketIOManagerInternal.AddPacketPayloadType<DiffieHellmanKeyExchangeReplyPayload>( ( byte )SSHPacketPayloadID.DiffieHellmanKeyExchangeReply );

         PacketIOManagerInternal.AddPacketPayloadType<ServiceRequestPayload>( ( byte )SSHPacketPayloadID.ServiceRequest );
         PacketIOManagerInternal.AddPacketPayloadType<ServiceAcceptPayload>( ( byte )SSHPacketPayloadID.ServiceAccept );

         // Registered under ID 0; this handler answers messages of unknown type with an
         // Unimplemented reply, as OnUnknownPacketReceived shows.
         PacketIOManagerInternal.AddPacketHandler( 0, this.OnUnknownPacketReceived, 10 );

         // The manager returned by ConnectPacketIOManager replaces the one used for the
         // registrations above, and all later sends go through it.
         PacketIOManagerInternal = connectionManager.ConnectPacketIOManager();

         // An existing generator is kept, so one installed elsewhere is not overwritten.
         if( connectionManager.SendSequenceNumberGenerator == null )
         {
            connectionManager.SendSequenceNumberGenerator = this;
         }
      }

      /// <summary>
      /// Tear-down roughly mirrors DoConnect: notify the peer, unregister handlers and payload
      /// types, detach from the connection manager, then drop references.
      /// </summary>
      protected override void DoDisconnect()
      {
         // Subscribers are dropped first, so nothing raises Disconnected during or after
         // tear-down.
         m_onDisconnected = null;

         if( DisconnectReasonCodeInternal != 0 )
         {
            // Failures while sending are swallowed because the link may already be gone, and
            // tear-down must continue either way.
            try
            {
               var payload = new DisconnectPayload();
               payload.ReasonCode = DisconnectReasonCodeInternal;
               payload.Description = DisconnectDescriptionInternal;
               payload.LanguageTag = DisconnectLanguageTagInternal;

               PacketIOManagerInternal.SendPayload( payload );
            }
            catch
            {
            }
         }

         // Removing what DoConnect registered stops the shared packet I/O manager from dispatching
         // these messages to this instance.
         PacketIOManagerInternal.RemovePacketHandlers( this.OnUnknownPacketReceived, this.OnIgnorePacketReceived, this.OnDisconnectPacketReceived );
         PacketIOManagerInternal.RemovePacketPayloadTypes( ( byte )SSHPacketPayloadID.Disconnect, ( byte )SSHPacketPayloadID.Ignore, ( byte )SSHPacketPayloadID.Unimplemented,
            (byte)SSHPacketPayloadID.Debug, (byte)SSHPacketPayloadID.KeyExchangeInit, (byte)SSHPacketPayloadID.DiffieHellmanKeyExchangeInit, (byte)SSHPacketPayloadID.DiffieHellmanKeyExchangeReply );

         // Clearing the generator undoes DoConnect, which may have installed this object.
         this.ConnectionManagerInternal.SendSequenceNumberGenerator = null;
         this.ConnectionManagerInternal.DisconnectPacketIOManager();

         // After this, methods that use the trace writer, the I/O managers or the connection
         // manager fail until DoConnect runs again.
         ClientIDStringInternal = null;
         ServerIDStringInternal = null;
         PacketIOManagerInternal = null;
         IOManagerInternal = null;
         this.ConnectionManagerInternal = null;
         TraceWriterInternal = null;
      }

      /// <summary>
      /// Sends first, then reads. Nothing is stored in ClientIDStringInternal or
      /// ServerIDStringInternal unless every check passes, so a failed exchange leaves both fields
      /// unchanged.
      /// </summary>
      public void ProtocolVersionExchange( SSHIOManager ioManager )
      {
         var inputStream = ioManager.InputStream;
         var outputStream = ioManager.OutputStream;

         var clientIDString = new SSHIdentificationString();
         var serverIDString = new SSHIdentificationStringByteReader();

         try
         {
            TraceWriterInternal.WriteLine( "ProtocolVersionExchange() sends: {0}", clientIDString.ToString() );

            // Flushed so that the line actually leaves before the blocking read below.
            clientIDString.WriteTo( outputStream );
            outputStream.Flush();
         }
         catch( Exception ex )
         {
            throw new SSHIdentificationStringException( "An exception occurred while sending the SSH Identification string to the server. "
               + "See the InnerException for details.", ex );
         }

         try
         {
            // The reader consumes bytes until it recognizes an identification line or the input
            // ends; its State tells which of the two happened.
            serverIDString.ProcessStream( inputStream );
         }
         catch( Exception ex )
         {
            throw new SSHIdentificationStringException( "An exception occurred while receiving the SSH Identification string from the server. "
               + "It might not be a SSH server. See the InnerException for details.", ex );
         }

         TraceWriterInternal.WriteLine( "ProtocolVersionExchange() received: {0}", serverIDString.ToString() );

         // Running out of input without a complete line leaves the reader in a state other than
         // Ended.
         if( serverIDString.State != SSHIdentificationStringByteReader.ReaderState.Ended )
         {
            throw new SSHIdentificationStringException( "An SSH Identification String was not found in the data received from the server." );
         }

         var protocolVersion = serverIDString.ProtocolVersion;

         // Besides the default version, "1.99" is accepted; servers announce it when they support
         // both SSH protocol generations. The comparison is exact string equality.
         if( !protocolVersion.Equals( SSHIdentificationString.DefaultProtocolVersionString ) && !protocolVersion.Equals( "1.99" ) )
         {
            throw new UnsupportedSSHProtocolException( protocolVersion, SSHIdentificationString.DefaultProtocolVersionString );
         }

         ClientIDStringInternal = clientIDString;
         ServerIDStringInternal = serverIDString;
      }

      /// <summary>
      /// Overload for an exchange started here: it passes null, so the server's KEXINIT is read
      /// from the stream.
      /// </summary>
      public void KeyExchange( out byte[] sharedSecret, out byte[] exchangeHash,
                               out ISSHKeyExchangeAlgorithm keyExchangeAlgorithm, out ISSHPublicKeyAlgorithm publicKeyAlgorithm,
                               out ISSHEncryptionAlgorithm encryptionAlgorithmClientToServer, out ISSHEncryptionAlgorithm encryptionAlgorithmServerToClient,
                               out ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmClientToServer, out ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmServerToClient,
                               out ISSHCompressionAlgorithm compressionAlgorithmClientToServer, out ISSHCompressionAlgorithm compressionAlgorithmServerToClient )
         {
         this.KeyExchange( null, out sharedSecret, out exchangeHash,
            out keyExchangeAlgorithm, out publicKeyAlgorithm,
            out encryptionAlgorithmClientToServer, out encryptionAlgorithmServerToClient,
            out dataIntegrityAlgorithmClientToServer, out dataIntegrityAlgorithmServerToClient,
            out compressionAlgorithmClientToServer, out compressionAlgorithmServerToClient );
         }

      /// <summary>
      /// Runs one full exchange: send our KEXINIT, obtain the server's, pick each algorithm, then
      /// let the key-exchange algorithm perform the actual exchange. Installing the keys is a
      /// separate step, UseNewKeysClientToServer, which re-adds the re-exchange handler removed
      /// here and clears PerformingKeyExchange. If any step throws, the handler stays removed and
      /// the flag stays true.
      /// </summary>
      public void KeyExchange( KeyExchangeInitializationPayload serverKeyExchangeInitialization,
                                out byte[] sharedSecret, out byte[] exchangeHash,
                                out ISSHKeyExchangeAlgorithm keyExchangeAlgorithm, out ISSHPublicKeyAlgorithm publicKeyAlgorithm,
                                out ISSHEncryptionAlgorithm encryptionAlgorithmClientToServer, out ISSHEncryptionAlgorithm encryptionAlgorithmServerToClient,
                                out ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmClientToServer, out ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmServerToClient,
                                out ISSHCompressionAlgorithm compressionAlgorithmClientToServer, out ISSHCompressionAlgorithm compressionAlgorithmServerToClient )
      {
         var connectionManager = this.ConnectionManager;
         var packetIOManager = connectionManager.PacketIOManager;

         // Temporarily remove the handler for received KeyExchangeInitializationPayload packet so that waiting on it
         // does not conflict with the OnKeyReExchangeReceived() handler
         packetIOManager.RemovePacketHandlers( this.OnKeyReExchangeReceived );

         // A non-null argument means the server's KEXINIT has already been received, so it is not
         // read again below.
         KeyExchangeInitializationPayload serverInitialization = serverKeyExchangeInitialization;
         KeyExchangeInitializationPayload clientInitialization = this.FillKeyExchangeInitializationPayload();
         byte [] keyExchangeSecret, keyExchangeHash, hostKey;
         bool lockTaken = false;
         try
         {
            // Holding StateLockInternal across the send and the flag change means a concurrent
            // WritePacket reads the flag either before KEXINIT is sent or after it is set, never
            // in between.
            System.Threading.Monitor.Enter( StateLockInternal, ref lockTaken );
            packetIOManager.SendPayload( clientInitialization );
            PerformingKeyExchangeInternal = true;
         }
         finally
         {
            if( lockTaken )
            {
               System.Threading.Monitor.Exit( StateLockInternal );
            }
         }
         if( serverInitialization == null )
         {
            serverInitialization = packetIOManager.ReceivePayload<KeyExchangeInitializationPayload>();
         }

         // Each choice takes the first name in the client's list that the server also offers. Each
         // throws SSHKeyExchangeException when the lists share no name, so a failed negotiation
         // stops here before any key material is exchanged.
         keyExchangeAlgorithm = this.ChooseKeyExchangeAlgorithm( clientInitialization, serverInitialization );
         publicKeyAlgorithm = this.ChoosePublicKeyAlgorithm( clientInitialization, serverInitialization );
         encryptionAlgorithmClientToServer = this.ChooseEncryptionAlgorithmClientToServer( clientInitialization, serverInitialization );
         encryptionAlgorithmServerToClient = this.ChooseEncryptionAlgorithmServerToClient( clientInitialization, serverInitialization );
         dataIntegrityAlgorithmClientToServer = this.ChooseDataIntegrityAlgorithmClientToServer( clientInitialization, serverInitialization );
         dataIntegrityAlgorithmServerToClient = this.ChooseDataIntegrityAlgorithmServerToClient( clientInitialization, serverInitialization );
         compressionAlgorithmClientToServer = this.ChooseCompressionAlgorithmClientToServer( clientInitialization, serverInitialization );
         compressionAlgorithmServerToClient = this.ChooseCompressionAlgorithmServerToClient( clientInitialization, serverInitialization );

         // The chosen algorithm drives the remaining key-exchange messages itself over
         // packetIOManager, with this protocol object passed in as well. The host key it returns
         // is not passed on; only the secret and the hash leave this method.
         keyExchangeAlgorithm.PerformKeyExchange( this, packetIOManager, clientInitialization, serverInitialization, publicKeyAlgorithm, out keyExchangeSecret, out keyExchangeHash, out hostKey );
         sharedSecret = keyExchangeSecret;
         exchangeHash = keyExchangeHash;
      }

      /// <summary>
      /// Switches outgoing traffic to the negotiated algorithms. NEWKEYS is sent before anything is
      /// swapped, so it still goes out under the old keys and every later packet uses the new ones.
      /// </summary>
      public void UseNewKeysClientToServer( SSHPacketIOManager packetIOManager, 
                                                 byte[] sharedSecret, byte[] exchangeHash, 
                                                 ISSHPublicKeyAlgorithm publicKeyAlgorithm, 
                                                 ISSHEncryptionAlgorithm encryptionAlgorithm, ISSHDataIntegrityAlgorithm dataIntegrityAlgorithm, ISSHCompressionAlgorithm compressionAlgorithm, 
                                                 byte[] ivClientToServer, byte[] encryptionKeyClientToServer, byte[] integrityKeyClientToServer )
      {
         this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.UseNewKeysClientToServer()" );

         var clientNewKeys = new NewKeysPayload();
         packetIOManager.SendPayload( clientNewKeys );

         // Kept for OnNewKeysPacketReceived, which fits the incoming keys with the same secret,
         // hash and public key algorithm.
         PublicKeyAlgorithmInternal = publicKeyAlgorithm;
         ExchangeHashInternal = exchangeHash;
         SharedSecretInternal = sharedSecret;

         var symmetricAlgorithm = encryptionAlgorithm.EncryptionAlgorithm;
         // FitKey treats both sizes as bits and divides them by 8; for example, a KeySize of 128
         // yields a 16-byte key.
         var keyLength = symmetricAlgorithm.KeySize;
         int ivLength = encryptionAlgorithm.IVSize;

         var iv = FitKey( publicKeyAlgorithm, sharedSecret, exchangeHash, ivClientToServer, ivLength );
         var key = FitKey( publicKeyAlgorithm, sharedSecret, exchangeHash, encryptionKeyClientToServer, keyLength );
         encryptionAlgorithm.CurrentTransform = symmetricAlgorithm.CreateEncryptor( key, iv );

         var macAlgorithm = dataIntegrityAlgorithm.DataIntegrityAlgorithm;
         // KeyLength is in bytes, so shifting left by 3 hands FitKey bits: 20 bytes become 160
         // bits, which FitKey turns back into 20 bytes.
         keyLength = dataIntegrityAlgorithm.KeyLength << 3; // bytes to bits
         var macKey = FitKey( publicKeyAlgorithm, sharedSecret, exchangeHash, integrityKeyClientToServer, keyLength );
         macAlgorithm.Key = macKey;

         // Each previous algorithm object is disposed as it is replaced, and the next WritePacket
         // reads the new ones from these fields.
         if( this.EncryptionAlgorithmClientToServerInternal != null )
            this.EncryptionAlgorithmClientToServerInternal.Dispose();
         this.EncryptionAlgorithmClientToServerInternal = encryptionAlgorithm;

         if( this.DataIntegrityAlgorithmClientToServerInternal != null )
            this.DataIntegrityAlgorithmClientToServerInternal.Dispose();
         this.DataIntegrityAlgorithmClientToServerInternal = dataIntegrityAlgorithm;

         if( this.CompressionAlgorithmClientToServerInternal != null )
            this.CompressionAlgorithmClientToServerInternal.Dispose();
         this.CompressionAlgorithmClientToServerInternal = compressionAlgorithm;

         bool lockTaken = false;
         try
         {
            // Re-adding the handler and clearing the flag together under StateLockInternal ends
            // the exchange. A server KEXINIT now triggers a re-exchange again, and
            // AcquireKeyExchangeLock stops holding back ordinary messages.
            System.Threading.Monitor.Enter( StateLockInternal, ref lockTaken );
            this.PacketIOManagerInternal.AddPacketHandler( (byte)SSHPacketPayloadID.KeyExchangeInit, this.OnKeyReExchangeReceived, 10 );
            PerformingKeyExchangeInternal = false;

         }
         finally
         {
            if( lockTaken )
            {
               System.Threading.Monitor.Exit( StateLockInternal );
            }
         }
      }
      /// <summary>
      /// Switches incoming traffic. It builds a decryptor rather than an encryptor and sends
      /// nothing, because the server's NEWKEYS has already arrived when OnNewKeysPacketReceived
      /// calls it. Sizes follow the same bit and byte rules as UseNewKeysClientToServer.
      /// </summary>
      public void UseNewKeysServerToClient( byte[] sharedSecret, byte[] exchangeHash, 
                                                 ISSHPublicKeyAlgorithm publicKeyAlgorithm, 
                                                 ISSHEncryptionAlgorithm encryptionAlgorithm, ISSHDataIntegrityAlgorithm dataIntegrityAlgorithm, ISSHCompressionAlgorithm compressionAlgorithm, 
                                                 byte[] iv, byte[] encryptionKey, byte[] integrityKey )
      {
         this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.UseNewKeysServerToClient()" );
      
         var symmetricAlgorithm = encryptionAlgorithm.EncryptionAlgorithm;
         var keyLength = symmetricAlgorithm.KeySize;
         int ivLength = encryptionAlgorithm.IVSize;

         var ivS2C = FitKey( publicKeyAlgorithm, sharedSecret, exchangeHash, iv, ivLength );
         var keyS2C = FitKey( publicKeyAlgorithm, sharedSecret, exchangeHash, encryptionKey, keyLength );
         encryptionAlgorithm.CurrentTransform = symmetricAlgorithm.CreateDecryptor( keyS2C, ivS2C );

         var macAlgorithm = dataIntegrityAlgorithm.DataIntegrityAlgorithm;
         keyLength = dataIntegrityAlgorithm.KeyLength << 3; // bytes to bits
         var macKey = FitKey( publicKeyAlgorithm, sharedSecret, exchangeHash, integrityKey, keyLength );
         macAlgorithm.Key = macKey;

         // ReadPacket reads these fields at the start of each packet, so the packet after NEWKEYS
         // is decrypted and checked with the new algorithms.
         if( this.EncryptionAlgorithmServerToClientInternal != null )
            this.EncryptionAlgorithmServerToClientInternal.Dispose();
         this.EncryptionAlgorithmServerToClientInternal = encryptionAlgorithm;

         if( this.DataIntegrityAlgorithmServerToClientInternal != null )
            this.DataIntegrityAlgorithmServerToClientInternal.Dispose();
         this.DataIntegrityAlgorithmServerToClientInternal = dataIntegrityAlgorithm;

         if( CompressionAlgorithmServerToClientInternal != null )
            this.CompressionAlgorithmServerToClientInternal.Dispose();
         this.CompressionAlgorithmServerToClientInternal = compressionAlgorithm;
      }

      /// <summary>
      /// Only keys the given algorithm's encryptor from a fitted IV and key. Unlike the two
      /// directional methods, it sets no MAC key, stores nothing in this object and sends nothing.
      /// </summary>
      public void UseNewKeys( byte[] sharedSecret, byte[] exchangeHash,
                              ISSHPublicKeyAlgorithm publicKeyAlgorithm,
                              ISSHEncryptionAlgorithm encryptionAlgorithm, ISSHDataIntegrityAlgorithm dataIntegrityAlgorithm, ISSHCompressionAlgorithm compressionAlgorithm,
                              byte[] iv, byte[] encryptionKey, byte[] integrityKey )
      {
         var symmetricAlgorithm = encryptionAlgorithm.EncryptionAlgorithm;
         var keyLength = symmetricAlgorithm.KeySize;

         var fittedIV = FitKey( publicKeyAlgorithm, sharedSecret, exchangeHash, iv, encryptionAlgorithm.IVSize );
         var fittedKey = FitKey( publicKeyAlgorithm, sharedSecret, exchangeHash, encryptionKey, keyLength );
         encryptionAlgorithm.CurrentTransform = symmetricAlgorithm.CreateEncryptor( fittedKey, fittedIV );
      }

      /// <summary>
      /// Resizes derived key material to targetSize bits. Longer input is cut to the first
      /// targetSize/8 bytes, and equal input is returned as the same array. Shorter input is
      /// extended: each new block is HASH(mpint K || H || all bytes produced so far). Example: a
      /// 20-byte digest fitted to 256 bits copies 20 bytes, hashes K, H and those 20 bytes, then
      /// appends the first 12 bytes of the new digest.
      /// </summary>
      public byte[] FitKey( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] sharedSecret, byte[] exchangeHash, byte[] key, int targetSize )
      {
         byte[] targetKey;
         int keyLength = key.Length;

         targetSize >>= 3; // convert to bytes
         // A size under 8 bits becomes 0 bytes and yields null rather than an empty array.
         if( targetSize == 0 )
         {
            return null;
         }

         if( keyLength > targetSize )
         {
            targetKey = new byte[ targetSize ];
            Buffer.BlockCopy( key, 0, targetKey, 0, targetSize );
         }
         else if( keyLength < targetSize )
         {
            int offset = 0;
            int remainingSize = targetSize;

            targetKey = new byte[ targetSize ];

            Buffer.BlockCopy( key, 0, targetKey, offset, keyLength );
            offset += keyLength;
            remainingSize -= keyLength;

            // The hash comes from the public key algorithm, the same source DeriveKey uses, so the
            // extension blocks come from the hash that produced the key.
            using( HashAlgorithm hashAlgorithm = publicKeyAlgorithm.CreateHashAlgorithm() )
            {
               byte[] K_i = key;

               while( remainingSize > 0 )
               {
                  // Initialize resets the shared hash object so each round starts fresh.
                  hashAlgorithm.Initialize();
                  // Disposing the CryptoStream completes the hash, so Hash is read only after this
                  // block closes. Writing to Stream.Null discards the bytes and keeps only the
                  // digest.
                  using( CryptoStream cryptoStream = new CryptoStream( Stream.Null, hashAlgorithm, CryptoStreamMode.Write ) )
                  {
                     SSHMPInt.Write( sharedSecret, cryptoStream );
                     cryptoStream.Write( exchangeHash, 0, exchangeHash.Length );
                     // targetKey up to offset holds every byte produced so far, the original key
                     // included, and that is exactly what the next block is hashed over.
                     cryptoStream.Write( targetKey, 0, offset );
                  }

                  key = K_i = hashAlgorithm.Hash;

                  // The last block is cut to what is still missing, so targetKey ends exactly at
                  // targetSize bytes.
                  int toAppend = Math.Min( remainingSize, key.Length );
                  Buffer.BlockCopy( K_i, 0, targetKey, offset, toAppend );
                  offset += toAppend;
                  remainingSize -= toAppend;
               }
            }
         }
         else
            targetKey = key;

         return targetKey;
      }

      // RFC 4253 7.2: each key is HASH( K || H || X || session_id ), X being "A" to "F";
      // FitKey lengthens or cuts it to what the algorithm needs.
      public void DeriveKeys( byte[] sharedSecret, byte[] exchangeHash, byte[] sessionIdentifier, ISSHPublicKeyAlgorithm publicKeyAlgorithm,
                              out byte[] initialIVClientToServer, out byte[] initialIVServerToClient,
                              out byte[] encryptionKeyClientToServer, out byte[] encryptionKeyServerToClient,
                              out byte[] integrityKeyClientToServer, out byte[] integrityKeyServerToClient )
      {
         // All six values share one secret, hash and session identifier and differ only in the
         // letter byte. Changing a letter or swapping two outputs would hand one direction's keys
         // to the other.
         initialIVClientToServer = DeriveKey( publicKeyAlgorithm, sharedSecret, exchangeHash, sessionIdentifier, ( byte )'A' );
         initialIVServerToClient = DeriveKey( publicKeyAlgorithm, sharedSecret, exchangeHash, sessionIdentifier, ( byte )'B' );
         encryptionKeyClientToServer = DeriveKey( publicKeyAlgorithm, sharedSecret, exchangeHash, sessionIdentifier, ( byte )'C' );
         encryptionKeyServerToClient = DeriveKey( publicKeyAlgorithm, sharedSecret, exchangeHash, sessionIdentifier, ( byte )'D' );
         integrityKeyClientToServer = DeriveKey( publicKeyAlgorithm, sharedSecret, exchangeHash, sessionIdentifier, ( byte )'E' );
         integrityKeyServerToClient = DeriveKey( publicKeyAlgorithm, sharedSecret, exchangeHash, sessionIdentifier, ( byte )'F' );
      }

      /// <summary>
      /// Hashes in one pass: the shared secret as an SSH mpint, the exchange hash, the letter, then
      /// the session identifier. The result has the hash's natural length, and FitKey adjusts it
      /// later.
      /// </summary>
      protected static byte[] DeriveKey( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] sharedSecret, byte[] exchangeHash, byte[] sessionIdentifier, byte letter )
      {
         using( HashAlgorithm hashAlgorithm = publicKeyAlgorithm.CreateHashAlgorithm() )
         {
            using( CryptoStream cryptoStream = new CryptoStream( Stream.Null, hashAlgorithm, CryptoStreamMode.Write ) )
            {
               // The secret is written with its mpint length prefix, so the hash covers the
               // encoded form rather than the raw bytes.
               SSHMPInt.Write( sharedSecret, cryptoStream );
               cryptoStream.Write( exchangeHash, 0, exchangeHash.Length );
               cryptoStream.WriteByte( letter );
               cryptoStream.Write( sessionIdentifier, 0, sessionIdentifier.Length );
            }

            // Hash can be read here because disposing the CryptoStream above completed it.
            return hashAlgorithm.Hash;
         }
      }

      /// <summary>
      /// Blocks until a ServiceAccept arrives. The accepted name is only traced, not compared with
      /// serviceName.
      /// </summary>
      public void RequestService( string serviceName )
      {
         var serviceRequest = new ServiceRequestPayload();
         serviceRequest.ServiceName = serviceName;

         TraceWriterInternal.WriteLine( "SSHTransportLayerProtocol.RequestService(): '{0}'", serviceName );
         PacketIOManagerInternal.SendPayload( serviceRequest );

         var serviceAccept = PacketIOManagerInternal.ReceivePayload<ServiceAcceptPayload>();

         TraceWriterInternal.WriteLine( "SSHTransportLayerProtocol.RequestService(): service '{0}' accepted", serviceAccept.ServiceName );
      }

      /// <summary>
      /// Virtual, so a subclass can advertise other lists; the default builds them from the
      /// connection manager.
      /// </summary>
      protected virtual KeyExchangeInitializationPayload FillKeyExchangeInitializationPayload()
      {
         return DefaultFillKeyExchangeInitializationPayload( this );
      }

      protected static KeyExchangeInitializationPayload DefaultFillKeyExchangeInitializationPayload( ISSHTransportLayerProtocol transportLayerProtocol )
      {
         var connectionManager = transportLayerProtocol.ConnectionManager;

         var randomNumberGenerator = connectionManager.UtilityManager.RandomNumberGenerator;

         var keyExchangeAlgorithms = connectionManager.KeyExchangeAlgorithmList;
         var publicKeyAlgorithms = connectionManager.PublicKeyAlgorithmList;
         var encryptionAlgorithmsClientToServer = connectionManager.EncryptionAlgorithmListClientToServer;
         var encryptionAlgorithmsServerToClient = connectionManager.EncryptionAlgorithmListServerToClient;
         var dataIntegrityAlgorithmsClientToServer = connectionManager.DataIntegrityAlgorithmListClientToServer;
         var dataIntegrityAlgorithmsServerToClient = connectionManager.DataIntegrityAlgorithmListServerToClient;
         var compressionAlgorithmsClientToServer = connectionManager.CompressionAlgorithmListClientToServer;
         var compressionAlgorithmsServerToClient = connectionManager.CompressionAlgorithmListServerToClient;
         var languagesClientToServer = connectionManager.LanguagesListClientToServer;
         var languagesServerToClient = connectionManager.LanguagesListServerToClient;


         // Each list comes from the connection manager in its stored order, and the Choose methods
         // treat that order as the client's preference.
         var payload = new KeyExchangeInitializationPayload( randomNumberGenerator,
            keyExchangeAlgorithms, publicKeyAlgorithms,
            encryptionAlgorithmsClientToServer, encryptionAlgorithmsServerToClient,
            dataIntegrityAlgorithmsClientToServer, dataIntegrityAlgorithmsServerToClient,
            compressionAlgorithmsClientToServer, compressionAlgorithmsServerToClient,
            languagesClientToServer, languagesServerToClient );

         return payload;
      }

      /// <summary>
      /// Wraps the static chooser, so an empty intersection, or a factory that returns null for the
      /// matched name, ends the exchange with SSHKeyExchangeException listing both sides.
      /// </summary>
      protected virtual ISSHKeyExchangeAlgorithm ChooseKeyExchangeAlgorithm( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
      {
         var algorithm = DefaultChooseKeyExchangeAlgorithm( this, client, server );

         if( algorithm == null )
         {
            throw new SSHKeyExchangeException( "ChooseKeyExchangeAlgorithm()", client.KeyExchangeAlgorithms, server.KeyExchangeAlgorithms );
         }
         return algorithm;
      }

      /// <summary>
      /// Takes the first client name, in client order, that appears anywhere in the server's list;
      /// names are compared ordinally, so case matters. Unlike DefaultChooseAlgorithm, it does not
      /// check the factory result, and a null goes on to the caller's check.
      /// </summary>
      protected static ISSHKeyExchangeAlgorithm DefaultChooseKeyExchangeAlgorithm( ISSHTransportLayerProtocol protocol, KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
      {
         ISSHKeyExchangeAlgorithm algorithm = null;

         foreach( var c in client.KeyExchangeAlgorithms )
         {
            foreach( var s in server.KeyExchangeAlgorithms )
            {
               if( StringComparer.Ordinal.Compare( c, s ) == 0 )
               {
                  algorithm = protocol.KeyExchangeAlgorithmFactory.Create( c );
                  return algorithm;
               }
            }
         }

         return algorithm;
      }

      /// <summary>
      /// Negotiates the server host key algorithm, which also supplies the hash used by DeriveKey
      /// and FitKey.
      /// </summary>
      protected virtual ISSHPublicKeyAlgorithm ChoosePublicKeyAlgorithm( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
      {
         var factory = this.PublicKeyAlgorithmFactory;
         var clientAlgorithms = client.ServerHostKeyAlgorithms;
         var serverAlgorithms = server.ServerHostKeyAlgorithms;

         var algorithm = DefaultChooseAlgorithm( factory, clientAlgorithms, serverAlgorithms );

         if( algorithm == null )
         {
            throw new SSHKeyExchangeException( "ChoosePublicKeyAlgorithm()", clientAlgorithms, serverAlgorithms );
         }

         return algorithm;
      }

      /// <summary>
      /// Encryption, MAC and compression are each chosen per direction, so the two directions may
      /// end up with different algorithms.
      /// </summary>
      protected virtual ISSHEncryptionAlgorithm ChooseEncryptionAlgorithmClientToServer( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
      {
         var factory = this.EncryptionAlgorithmFactory;
         var clientAlgorithms = client.EncryptionAlgorithmsClientToServer;
         var serverAlgorithms = server.EncryptionAlgorithmsClientToServer;

         var algorithm = DefaultChooseAlgorithm( factory, clientAlgorithms, serverAlgorithms );

         if( algorithm == null )
         {
            throw new SSHKeyExchangeException( "ChooseEncryptionAlgorithmClientToServer()", clientAlgorithms, serverAlgorithms );
         }

         return algorithm;
      }

      protected virtual ISSHEncryptionAlgorithm ChooseEncryptionAlgorithmServerToClient( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
      {
         var factory = this.EncryptionAlgorithmFactory;
         var clientAlgorithms = client.EncryptionAlgorithmsServerToClient;
         var serverAlgorithms = server.EncryptionAlgorithmsServerToClient;

         var algorithm = DefaultChooseAlgorithm( factory, clientAlgorithms, serverAlgorithms );

         if( algorithm == null )
         {
            throw new SSHKeyExchangeException( "ChooseEncryptionAlgorithmServerToClient()", clientAlgorithms, serverAlgorithms );
         }

         return algorithm;
      }

      protected virtual ISSHDataIntegrityAlgorithm ChooseDataIntegrityAlgorithmClientToServer( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
      {
         var factory = this.DataIntegrityAlgorithmFactory;
         var clientAlgorithms = client.MacAlgorithmsClientToServer;
         var serverAlgorithms = server.MacAlgorithmsClientToServer;

         var algorithm = DefaultChooseAlgorithm( factory, clientAlgorithms, serverAlgorithms );

         if( algorithm == null )
         {
            throw new SSHKeyExchangeException( "ChooseDataIntegrityAlgorithmClientToServer()", clientAlgorithms, serverAlgorithms );
         }

         return algorithm;
      }

      protected virtual ISSHDataIntegrityAlgorithm ChooseDataIntegrityAlgorithmServerToClient( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
      {
         var factory = this.DataIntegrityAlgorithmFactory;
         var clientAlgorithms = client.MacAlgorithmsServerToClient;
         var serverAlgorithms = server.MacAlgorithmsServerToClient;

         var algorithm = DefaultChooseAlgorithm( factory, clientAlgorithms, serverAlgorithms );

         if( algorithm == null )
         {
            throw new SSHKeyExchangeException( "ChooseDataIntegrityAlgorithmServerToClient()", clientAlgorithms, serverAlgorithms );
         }

         return algorithm;
      }

      protected virtual ISSHCompressionAlgorithm ChooseCompressionAlgorithmClientToServer( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
      {
         var factory = this.CompressionAlgorithmFactory;
         var clientAlgorithms = client.CompressionAlgorithmsClientToServer;
         var serverAlgorithms = server.CompressionAlgorithmsClientToServer;

         var algorithm = DefaultChooseAlgorithm( factory, clientAlgorithms, serverAlgorithms );

         if( algorithm == null )
         {
            throw new SSHKeyExchangeException( "ChooseCompressionAlgorithmClientToServer()", clientAlgorithms, serverAlgorithms );
         }

         return algorithm;
      }

      protected virtual ISSHCompressionAlgorithm ChooseCompressionAlgorithmServerToClient( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
      {
         var factory = this.CompressionAlgorithmFactory;
         var clientAlgorithms = client.CompressionAlgorithmsServerToClient;
         var serverAlgorithms = server.CompressionAlgorithmsServerToClient;

         var algorithm = DefaultChooseAlgorithm( factory, clientAlgorithms, serverAlgorithms );

         if( algorithm == null )
         {
            throw new SSHKeyExchangeException( "ChooseCompressionAlgorithmServerToClient()", clientAlgorithms, serverAlgorithms );
         }

         return algorithm;
      }

      /// <summary>
      /// Generic first-match negotiation. Example: client [aes256-ctr, aes128-ctr] and server
      /// [aes128-ctr, aes256-ctr] yield aes256-ctr, because the outer loop walks the client list.
      /// No match returns default(T), null for these interface types, which callers turn into
      /// SSHKeyExchangeException.
      /// </summary>
      protected static T DefaultChooseAlgorithm<T>( ISSHAlgorithmFactory<T> factory, IEnumerable<string> clientAlgorithms, IEnumerable<string> serverAlgorithms )
      {
         T targetAlgorithm = default( T );

         foreach( var c in clientAlgorithms )
         {
            foreach( var s in serverAlgorithms )
            {
               if( StringComparer.Ordinal.Compare( c, s ) == 0 )
               {
                  // A name both sides listed but the factory cannot build is reported right away
                  // as SSHAlgorithmFactoryException; later names are not tried.
                  targetAlgorithm = factory.Create( c );

                  if( targetAlgorithm == null )
                  {
                     throw new SSHAlgorithmFactoryException( factory.GetType(), c );
                  }

                  return targetAlgorithm;
               }
            }
         }

         return targetAlgorithm;
      }

      /// <summary>
      /// Decides whether a packet must wait for the running key exchange. The flag is read under
      /// StateLockInternal, and the wait happens only after that lock is released, so
      /// StateLockInternal is never held while waiting. Returns true only when
      /// KeyExchangeLockInternal was entered, and the caller must pass that result to
      /// ReleaseKeyExchangeLock.
      /// </summary>
      protected bool AcquireKeyExchangeLock( SSHPacket packet )
      {
         bool performingKeyExchange;
         bool lockTaken = false;

         try
         {
            System.Threading.Monitor.Enter( StateLockInternal, ref lockTaken );
            performingKeyExchange = PerformingKeyExchangeInternal;
         }
         finally
         {
            if( lockTaken )
            {
               System.Threading.Monitor.Exit( StateLockInternal );
            }
         }

         if( performingKeyExchange )
         {
            var payloadId = packet.OpaquePayload.ID;

            // Message numbers 1 to 49 are SSH transport-layer messages, key exchange included,
            // which the exchange itself needs, so they pass without waiting; a message with ID 50
            // or above waits.
            if( ( payloadId >= 1 ) && ( payloadId <= 49 ) )
            {
               return false;
            }

            // Blocks while another thread holds KeyExchangeLockInternal; this thread then holds
            // the lock until ReleaseKeyExchangeLock.
            System.Threading.Monitor.Enter( KeyExchangeLockInternal );

            return true;
         }

         return false;
      }

      /// <summary>
      /// Takes the value AcquireKeyExchangeLock returned, so the lock is exited only by the thread
      /// that entered it.
      /// </summary>
      protected void ReleaseKeyExchangeLock( bool locked )
      {
         if( locked )
         {
            System.Threading.Monitor.Exit( KeyExchangeLockInternal );
         }
      }

      /// <summary>
      /// Wraps the payload written by the next sender in the chain into one SSH binary packet:
      /// header, compressed payload, random padding, then MAC and encryption. It adds packet_length
      /// to count. The sequence number, the MAC input and the stream order must agree, so all of
      /// this happens under TransmitLockInternal.
      /// </summary>
      public virtual void WritePacket( IEnumerator<ISSHPacketSender> enumerator, Stream stream, SSHPacket packet, ref int count )
      {
         bool releaseLock = this.AcquireKeyExchangeLock( packet );

         try
         {
            // The lock is used to be certain that the sequence number associated to the packet matched the order in which packets are written.
            // It must be aquired before attributing a sequence number to the packet, otherwise the packets can be sent in a different order they are received
            bool lockTaken = false;
            try
            {
               System.Threading.Monitor.Enter( TransmitLockInternal, ref lockTaken );

               // The number tagged on the packet and the one fed into the MAC below are read under
               // the same lock, and the counter moves only at the end, so the two are equal.
               packet.SequenceNumber = SendPacketSequenceNumberInternal.Value;
               var payload = packet.OpaquePayload;

               // Five zero bytes hold the place of packet_length and padding length, which are
               // known only after the payload has been compressed.
               var memoryStream = new MemoryStream();
               memoryStream.SetLength( PayloadOffset );
               memoryStream.Seek( PayloadOffset, SeekOrigin.Begin );

               // The next sender writes through the compression stream, so its own count is
               // ignored and the real size is taken from the buffer position after Flush.
               var compressionStream = CompressionAlgorithmClientToServerInternal.GetCompressionStream( memoryStream );

               var packetSender = SSHPacketIOManager.GetNextPacketSender( enumerator );

               var written = 0;
               packetSender.WritePacket( enumerator, compressionStream, packet, ref written );
               compressionStream.Flush();
               written = ( int )( memoryStream.Position - PayloadOffset );

               byte cipherBlockSize = ( byte )EncryptionAlgorithmClientToServerInternal.CipherBlockSize;

               byte paddingLength = MinimumPaddingLength;
               uint packetLength = 0;

               #region calculate the padding length
               try
               {
                  // The 4-byte field plus packet_length must be at least 16 and a multiple of the
                  // cipher block size. Example with block size 8 and 10 payload bytes: 5+10+4 = 19
                  // and 19 % 8 = 3, so 5 more padding bytes give 9 and a 24-byte packet.
                  var checkPacketLength = checked( PayloadOffset + ( uint )written + paddingLength );

                  // Example with a 2-byte payload: 5+2+4 = 11, so 5 bytes are added, the padding
                  // becomes 9 and the total is exactly 16, already a multiple of 8.
                  if( checkPacketLength < MinimumPacketSize )
                  {
                     var calculatedPaddingLength = checked( ( byte )( MinimumPacketSize - checkPacketLength ) );
                     paddingLength = checked( ( byte )( paddingLength + calculatedPaddingLength ) );
                     checkPacketLength = checked( checkPacketLength + calculatedPaddingLength );
                  }

                  var paddingMod = checked( ( byte )( checkPacketLength % cipherBlockSize ) );
                  if( paddingMod > 0 )
                  {
                     var calculatedPaddingLength = checked( ( byte )( cipherBlockSize - paddingMod ) );
                     paddingLength = checked( ( byte )( paddingLength + calculatedPaddingLength ) );
                  }

                  this.ConnectionManagerInternal.TraceWriter.Assert( paddingLength <= MaximumPaddingLength, "paddingLength <= MaximumPaddingLength" );
                  this.ConnectionManagerInternal.TraceWriter.Assert( paddingLength >= MinimumPaddingLength, "paddingLength >= MinimumPaddingLength" );
               }
               catch( System.OverflowException )
               {
               }
               #endregion calculate the padding length

               #region add padding and finish the SSH packet

               // The padding is random bytes from the connection's generator rather than zeros.
               var randomPad = new byte[paddingLength];
               RandomNumberGenerator randomNumberGenerator = this.ConnectionManager.UtilityManager.RandomNumberGenerator;
               randomNumberGenerator.GetBytes( randomPad );
               memoryStream.Write( randomPad, 0, paddingLength );

               // packet_length counts the padding-length byte, the payload and the padding, but
               // not itself or the MAC; in the 10-byte example it is 1+10+9 = 20.
               packetLength = ( uint )( sizeof( byte ) + written + paddingLength );

               // packet_length : uint32
               memoryStream.Seek( 0, SeekOrigin.Begin );
               // Seeking back fills the 5 reserved header bytes, and the buffer is rewound
               // afterwards so the loop below reads the whole packet from its start.
               SSHUInt32.Write( ( int )packetLength, memoryStream );

               // pad_length : byte
               SSHByte.Write( paddingLength, memoryStream );

               // payload: byte[ payloadLength ] 
               // random_padding : byte[ paddingLength ]
               memoryStream.Seek( 0, SeekOrigin.Begin );

            #endregion add padding and finish the SSH packet

               // compute number of packets we can generate in the buffer without overflowing it
               var blockSize = ( int )cipherBlockSize;

               // Chunk buffer of 16 cipher blocks. With the packet total a multiple of the block
               // size, every chunk handed to the cipher holds whole blocks.
               var buffer = new byte[blockSize * MinimumPacketSize];

               byte[] mac = null;
               var sequenceNumberBuffer = new byte[SSHUInt32.Size];

               var integrityAlgorithm = DataIntegrityAlgorithmClientToServerInternal.DataIntegrityAlgorithm;

               integrityAlgorithm.Initialize();

               // The MAC covers the 4-byte sequence number first, then the unencrypted packet.
               SSHUInt32.Write( SendPacketSequenceNumberInternal.Value, sequenceNumberBuffer, 0 );
               integrityAlgorithm.TransformBlock( sequenceNumberBuffer, 0, SSHUInt32.Size, sequenceNumberBuffer, 0 );

               var encryptionAlgorithm = EncryptionAlgorithmClientToServerInternal.CurrentTransform;

               int length;

               // Each chunk goes into the MAC before it is encrypted in place, because the MAC is
               // computed over the plaintext.
               while( ( length = memoryStream.Read( buffer, 0, buffer.Length ) ) > 0 )
               {
                  integrityAlgorithm.TransformBlock( buffer, 0, length, buffer, 0 );
                  encryptionAlgorithm.TransformBlock( buffer, 0, length, buffer, 0 );
                  stream.Write( buffer, 0, length );
               }

               // add MAC
               integrityAlgorithm.TransformFinalBlock( EmptyBuffer, 0, 0 );
               mac = integrityAlgorithm.Hash;

               // Only DigestLength bytes of the hash are sent, so a hash longer than the declared
               // length is cut.
               var macSize = DataIntegrityAlgorithmClientToServerInternal.DigestLength;

               SSHByte.Write( mac, 0, macSize, stream );

               // The counter advances only after the packet is fully written; if writing throws,
               // the next packet reuses the same number.
               SendPacketSequenceNumberInternal.Increment();
               // count grows by packet_length, which leaves out the 4-byte length field and the
               // MAC.
               count = count + ( int )packetLength;
            }
            finally
            {
               if( lockTaken )
               {
                  System.Threading.Monitor.Exit( TransmitLockInternal );
               }
            }
         }
         finally
         {
            this.ReleaseKeyExchangeLock( releaseLock );
         }
      }

      /// <summary>
      /// Reverse of WritePacket: decrypt the first block to learn the length, read and decrypt the
      /// rest, check the MAC, then pass only the payload, through decompression, to the next
      /// receiver. packetLength receives the packet_length field.
      /// </summary>
      public virtual void ReadPacket( IEnumerator<ISSHPacketReceiver> enumerator, Stream stream, ref int packetLength, ref SSHPacket packet, ref int count )
      {
         var traceWriter = this.ConnectionManagerInternal.TraceWriter;
         var decryptionAlgorithm = EncryptionAlgorithmServerToClientInternal.CurrentTransform;
         var inputBlockSize = EncryptionAlgorithmServerToClientInternal.CipherBlockSize;

         var integrityAlgorithm = DataIntegrityAlgorithmServerToClientInternal.DataIntegrityAlgorithm;

         integrityAlgorithm.Initialize();
         var digestLength = DataIntegrityAlgorithmServerToClientInternal.DigestLength;

         /*
          * We are not required to pass it to the remote end - adjust for SSH packet seq# offset 
          * adjust incoming packet sequence counter
          */
         var sequenceNumberBuffer = new byte[SSHUInt32.Size];
         // The MAC input starts with the receive counter, so a packet that arrives out of sequence
         // fails the check.
         int packetSequenceNumber = ReceivePacketSequenceNumberInternal.Value;
         SSHUInt32.Write( packetSequenceNumber, sequenceNumberBuffer, 0 );
         integrityAlgorithm.TransformBlock( sequenceNumberBuffer, 0, sequenceNumberBuffer.Length, sequenceNumberBuffer, 0 );

         var inputBlockBuffer = new byte[inputBlockSize]; // 1 cipher block; 8b minimal, more of is better & efficient

         // Only one block is read first, because packet_length is encrypted and nothing else can
         // be sized until it is known.
         this.ReadFull( stream, inputBlockBuffer, 0, inputBlockSize );

         decryptionAlgorithm.TransformBlock( inputBlockBuffer, 0, inputBlockSize, inputBlockBuffer, 0 );

         // packet_length : uint32
         // read the full packet length ( calculated in the ISSHPacketIOManager )
         var unsignedPacketLength = ( uint )SSHUInt32.Read( inputBlockBuffer, 0 );

         traceWriter.WriteLine( "SSHTransportLayerProtocol.ReadPacket() starting new packet. {0} bytes (0x{2:X2}{3:X2}{4:X2}{5:X2}). Seq#{1}",
            unsignedPacketLength, ( uint )packetSequenceNumber, inputBlockBuffer[ 0 ], inputBlockBuffer[ 1 ], inputBlockBuffer[ 2 ], inputBlockBuffer[ 3 ] );

         // The bound keeps 4 + length + MAC length within int range, so the sums below cannot
         // overflow.
         if( unsignedPacketLength > ( uint )( int.MaxValue - PacketLengthSize - digestLength ) )
         {
            throw new SSHException( "Invalid packet length on packet #{0}", ( uint )packetSequenceNumber );
         }

         packetLength = ( int )unsignedPacketLength;

         var remaining = PacketLengthSize + packetLength;
         var totalSize = remaining + digestLength;

         // The packet must cover at least the first block already read and must contain its
         // padding-length byte.
         if( remaining < inputBlockSize || packetLength < PaddingLengthSize )
         {
            throw new SSHException( "Invalid packet length on packet #{0}", ( uint )packetSequenceNumber );
         }

         // the buffer grows only as the packet data actually arrives
         var plainText = new byte[ Math.Min( totalSize, inputBlockSize * MinimumPacketSize ) ];
         Buffer.BlockCopy( inputBlockBuffer, 0, plainText, 0, inputBlockSize );

         var offset = inputBlockSize;
         var toRead = remaining - offset;
         var readBytes = inputBlockSize;

         var end = offset;
         // Reads until remaining bytes are in, doubling the buffer whenever it fills, capped at
         // totalSize. Example with 16-byte blocks, packet_length 28 and a 20-byte MAC: remaining
         // is 32, totalSize 52, and the buffer starts at min(52, 256) = 52 and never grows.
         while( end < remaining )
         {
            if( end == plainText.Length )
            {
               Array.Resize( ref plainText, ( int )Math.Min( ( long )totalSize, ( long )plainText.Length * 2 ) );
            }

            end += this.ReadFull( stream, plainText, end, Math.Min( remaining - end, plainText.Length - end ) );
         }

         // Makes room for the MAC bytes read after the loop, which itself stops at remaining.
         if( plainText.Length < totalSize )
         {
            Array.Resize( ref plainText, totalSize );
         }

         readBytes += toRead;

         #region decrypt the rest of the packet
         if( toRead > 0 )
         {
            // The first block is already decrypted, so decryption resumes at offset with the bytes
            // read after it.
            decryptionAlgorithm.TransformBlock( plainText, offset, toRead, plainText, offset );
         }
         #endregion decrypt the rest of the packet

         #region calculate MAC and then read it
         // The MAC covers the decrypted packet, length field included, after the sequence number
         // fed above.
         integrityAlgorithm.TransformFinalBlock( plainText, 0, remaining );
         var calculatedMAC = integrityAlgorithm.Hash;

         // The received MAC lands right after the packet in the same buffer and is compared byte
         // by byte; any difference aborts the read before the payload is used.
         this.ReadFull( stream, plainText, remaining, digestLength );

         for( int i = 0; i < digestLength; i++ )
         {
            if( plainText[ remaining + i ] != calculatedMAC[ i ] )
            {
               throw new SSHException( "Data integrity failed on packet #{0}", ( uint )packetSequenceNumber );
            }
         }
         #endregion calculate MAC and then read it

         byte paddingLength = SSHByte.Read( plainText, PaddingLengthOffset ); // over-length, without padding length, without MAC length

         // Padding plus its length byte cannot exceed packet_length; a larger value would make
         // payloadLength below negative.
         if( paddingLength > packetLength - PaddingLengthSize )
         {
            throw new SSHException( "Invalid padding length on packet #{0}", ( uint )packetSequenceNumber );
         }

         // Example: packet_length 28 with padding 10 leaves 28 - 10 - 1 = 17 payload bytes, read
         // from offset 5.
         var payloadLength = packetLength - paddingLength - PaddingLengthSize; // leaving only payloadLength

         // A read-only view over the payload bytes alone, so the next receiver cannot see the
         // header, padding or MAC.
         var memoryStream = new MemoryStream( plainText, PacketLengthSize + PaddingLengthSize, payloadLength, false );
         var decompressionStream = CompressionAlgorithmServerToClientInternal.GetCompressionStream( memoryStream );
         var packetReceiver = SSHPacketIOManager.GetNextPacketReceiver( enumerator );

         var payloadReadCount = 0;
         var availablePayloadLength = payloadLength;

         packetReceiver.ReadPacket( enumerator, decompressionStream, ref availablePayloadLength, ref packet, ref payloadReadCount );

         // Only a packet the chain actually produced takes a sequence number and advances the
         // counter.
         if( packet != null )
         {
            packet.SequenceNumber = ReceivePacketSequenceNumberInternal.Value;
            ReceivePacketSequenceNumberInternal.Increment();
         }
      }

      #region ReadFull
      /// <summary>
      /// Throwing variant: a stream that ends early raises EndOfStreamException.
      /// </summary>
      protected int ReadFull( Stream stream, byte[] buffer, int offset, int toRead )
      {
         return this.ReadFull( stream, buffer, offset, toRead, true );
      }

      /// <summary>
      /// Loops because Stream.Read may return fewer bytes than asked for. A return of 0 or less
      /// means end of stream: the method throws EndOfStreamException, or returns the partial count
      /// when throwException is false.
      /// </summary>
      protected int ReadFull( Stream stream, byte[] buffer, int offset, int toRead, bool throwException )
      {
         int read;
         int totalRead = 0;

         while( toRead > 0 )
         {
            read = stream.Read( buffer, offset, toRead );

            if( read <= 0 )
            {
               if( throwException )
               {
                  throw new EndOfStreamException();
               }
               else
               {
                  return totalRead;
               }
            }

            offset += read;
            totalRead += read;
            toRead -= read;
         }

         return totalRead;
      }
      #endregion ReadFull

      /// <summary>
      /// Reports a Disconnect sent by the peer with remote set to true, and returns true whether or
      /// not anyone subscribed.
      /// </summary>
      protected bool OnDisconnectPacketReceived( SSHPacket _packet )
      {
         var packet = ( SSHPacket<DisconnectPayload> )_packet;
         var payload = packet.Payload;

         if( m_onDisconnected != null )
         {
            m_onDisconnected( true, payload.ReasonCode, payload.Description, payload.LanguageTag );
         }

         return true;
      }

      /// <summary>
      /// Only raises Disconnected with remote set to false and sends nothing itself; DoDisconnect
      /// sends a Disconnect message when DisconnectReasonCode is nonzero.
      /// </summary>
      protected void InitiateDisconnect( int reasonCode, string description, string languageTag )
      {
         if( m_onDisconnected != null )
         {
            m_onDisconnected( false, reasonCode, description, languageTag );
         }
      }

      /// <summary>
      /// An Ignore message carries nothing to act on; the cast only checks the packet type before
      /// returning true.
      /// </summary>
      protected bool OnIgnorePacketReceived( SSHPacket _packet )
      {
         var packet = ( SSHPacket<IgnorePayload> )_packet;

         return true;
      }

      /// <summary>
      /// Installs the staged server-to-client algorithms once the server's NEWKEYS arrives. They
      /// are staged through the New...ServerToClient properties, possibly after NEWKEYS has
      /// arrived, so the method polls until an encryption algorithm is present.
      /// </summary>
      protected bool OnNewKeysPacketReceived( SSHPacket _packet )
      {
         var packet = ( SSHPacket<NewKeysPayload> )_packet;

         ISSHEncryptionAlgorithm encryptionAlgorithm;
         ISSHDataIntegrityAlgorithm dataIntegrityAlgorithm;
         ISSHCompressionAlgorithm compressionAlgorithm;
         byte[] iv;
         byte[] encryptionKey;
         byte[] integrityKey;

         var counter = 0;

         do
         {
            // Sleep(0) gives up the rest of the time slice on each retry, and a trace line every
            // 128 retries shows the wait is still going; the loop has no timeout.
            if( counter > 0 )
            {
               if( ( counter % 128 ) == 0 )
               {
                  this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.OnNewKeysPacketReceived() is waiting for new server to client encryption, mac and compression algorithms/keys" );
               }

               // thread/timer might not be called enough with high performance CPUs.
               System.Threading.Thread.Sleep( 0 );
            }

            bool lockTaken = false;

            try
            {
               // All six values are copied under NewKeysLockInternal, so they form the same set
               // that was staged together.
               System.Threading.Monitor.Enter( NewKeysLockInternal, ref lockTaken );

               encryptionAlgorithm = NewEncryptionAlgorithmServerToClientInternal;
               dataIntegrityAlgorithm = NewDataIntegrityAlgorithmServerToClientInternal;
               compressionAlgorithm = NewCompressionAlgorithmServerToClientInternal;
               iv = NewEncryptionIVServerToClientInternal;
               encryptionKey = NewEncryptionKeyServerToClientInternal;
               integrityKey = NewIntegrityKeyServerToClientInternal;
            }
            finally
            {
               if( lockTaken )
               {
                  System.Threading.Monitor.Exit( NewKeysLockInternal );
               }
            }

            counter++;
         } 
         while( encryptionAlgorithm == null );

         this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.OnNewKeysPacketReceived() installs new server to client encryption, mac and compression algorithms/keys" );

         // Uses the secret, hash and public key algorithm stored by UseNewKeysClientToServer, so
         // that call must have completed for this exchange first.
         this.UseNewKeysServerToClient( SharedSecretInternal, ExchangeHashInternal, PublicKeyAlgorithmInternal, encryptionAlgorithm, dataIntegrityAlgorithm, compressionAlgorithm, iv, encryptionKey, integrityKey );

         bool lockTaken2 = false;

         try
         {
            // Clearing the staged values makes the next NEWKEYS wait for fresh ones instead of
            // reinstalling these.
            System.Threading.Monitor.Enter( NewKeysLockInternal, ref lockTaken2 );

            NewEncryptionAlgorithmServerToClientInternal = null;
            NewDataIntegrityAlgorithmServerToClientInternal = null;
            NewCompressionAlgorithmServerToClientInternal = null;
            NewEncryptionIVServerToClientInternal = null;
            NewEncryptionKeyServerToClientInternal = null;
            NewIntegrityKeyServerToClientInternal = null;
         }
         finally
         {
            if( lockTaken2 )
            {
               System.Threading.Monitor.Exit( NewKeysLockInternal );
            }
         }


         return true;
      }

      /// <summary>
      /// Handles a KEXINIT that the server sends while keys are in use. The handler is registered
      /// only from the end of UseNewKeysClientToServer until the next KeyExchange removes it.
      /// </summary>
      protected bool OnKeyReExchangeReceived( SSHPacket _packet )
      {
         var packet = ( SSHPacket<KeyExchangeInitializationPayload> )_packet;

         this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.OnKeyReExchangeReceived() triggers key re-exchange" );

         var keyExchangeProvider = this.ConnectionManagerInternal.KeyExchangeProvider;

         // Without a provider, no re-exchange can run, so the error is raised on the thread that
         // received the packet.
         if( keyExchangeProvider == null )
         {
            this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.OnKeyReExchangeReceived(): no key exchange provider is defined" );
            throw new SSHException( "SSHTransportLayerProtocol.OnKeyReExchangeReceived(): no key exchange provider is defined" );
         }

         // do it in seperate thread, or timer pushes keyReExchange off, and it won't reach completion in a timely manner.
         System.Threading.ThreadPool.QueueUserWorkItem(
            delegate( object state )
            {
               // Runs on a pool thread, so this handler returns at once and the receiving thread
               // can keep reading the replies the exchange depends on; the server's KEXINIT
               // payload goes along to the provider.
               keyExchangeProvider.KeyExchange( packet.OpaquePayload );
            }
         );
         return true;
      }

      /// <summary>
      /// Replies to a message of unknown type with Unimplemented, carrying the sequence number that
      /// ReadPacket gave the offending packet.
      /// </summary>
      protected bool OnUnknownPacketReceived( SSHPacket _packet )
      {
         var packet = ( SSHPacket<UnknownPayload> )_packet;

         var unimplementedPacket = new SSHPacket<UnimplementedPayload>( packet );
         unimplementedPacket.Payload.PacketSequenceNumber = packet.SequenceNumber;

         this.ConnectionManagerInternal.TraceWriter.WriteLine( "   actual ID {0}. #{1}", packet.Payload.ActualID, packet.SequenceNumber );
         PacketIOManagerInternal.SendPacket( unimplementedPacket );

         return true;
      }

      /// <summary>
      /// Returns null when no subscriber decided and true when the key was accepted; a false vote
      /// throws RejectedSSHHostKeyException, so callers never see false.
      /// </summary>
      bool? ISSHTransportLayerProtocol.HostKeyReceived( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[ ] hostKey )
      {
         bool? accept = null;

         if( m_onHostKeyReceived != null )
         {
            m_onHostKeyReceived( publicKeyAlgorithm, hostKey, ref accept );
         }

         if( ( accept != null ) && ( accept.Value == false ) )
         {
            throw new RejectedSSHHostKeyException( publicKeyAlgorithm, hostKey );
         }

         return accept;
      }

      protected SSHIOManager IOManagerInternal;
      protected SSHPacketIOManager PacketIOManagerInternal;

      protected ISSHTraceWriter TraceWriterInternal;

      protected SSHIdentificationString ClientIDStringInternal;
      protected SSHIdentificationStringByteReader ServerIDStringInternal;

      protected int DisconnectReasonCodeInternal;
      protected string DisconnectDescriptionInternal;
      protected string DisconnectLanguageTagInternal;

      protected ISSHKeyExchangeAlgorithmFactory KeyExchangeAlgorithmFactoryInternal;
      protected ISSHPublicKeyAlgorithmFactory PublicKeyAlgorithmFactoryInternal;
      protected ISSHEncryptionAlgorithmFactory EncryptionAlgorithmFactoryInternal;
      protected ISSHDataIntegrityAlgorithmFactory DataIntegrityAlgorithmFactoryInternal;
      protected ISSHCompressionAlgorithmFactory CompressionAlgorithmFactoryInternal;

      protected ISSHKeyExchangeAlgorithm KeyExchangeAlgorithmInternal;

      protected ISSHPublicKeyAlgorithm PublicKeyAlgorithmInternal;

      protected ISSHEncryptionAlgorithm EncryptionAlgorithmClientToServerInternal;
      protected ISSHEncryptionAlgorithm EncryptionAlgorithmServerToClientInternal;

      protected ISSHDataIntegrityAlgorithm DataIntegrityAlgorithmClientToServerInternal;
      protected ISSHDataIntegrityAlgorithm DataIntegrityAlgorithmServerToClientInternal;

      protected ISSHCompressionAlgorithm CompressionAlgorithmClientToServerInternal;
      protected ISSHCompressionAlgorithm CompressionAlgorithmServerToClientInternal;

      /// <summary>
      /// Guarded by StateLockInternal; see PerformingKeyExchange.
      /// </summary>
      protected bool PerformingKeyExchangeInternal = false;

      /// <summary>
      /// Guards PerformingKeyExchangeInternal, and keeps sending KEXINIT and re-adding the
      /// re-exchange handler in step with changes to the flag.
      /// </summary>
      protected object StateLockInternal = new object();
      /// <summary>
      /// Serializes WritePacket, so sequence numbers follow the order in which packets reach the
      /// stream.
      /// </summary>
      protected object TransmitLockInternal = new object();
      /// <summary>
      /// Entered by AcquireKeyExchangeLock for ordinary messages while an exchange runs.
      /// </summary>
      protected object KeyExchangeLockInternal = new object();


      // new algorithms/keys proposed by the server and accepted during a key re-exchange
      protected object NewKeysLockInternal = new object();
      protected ISSHEncryptionAlgorithm NewEncryptionAlgorithmServerToClientInternal;
      protected ISSHDataIntegrityAlgorithm NewDataIntegrityAlgorithmServerToClientInternal;
      protected ISSHCompressionAlgorithm NewCompressionAlgorithmServerToClientInternal;

      protected byte[] NewEncryptionIVServerToClientInternal;
      protected byte[] NewEncryptionKeyServerToClientInternal;
      protected byte[] NewIntegrityKeyServerToClientInternal;

      protected int MessageAuthenticationCodeLength;

      /// <summary>
      /// Shared secret and exchange hash of the last exchange, set by UseNewKeysClientToServer and
      /// read by OnNewKeysPacketReceived.
      /// </summary>
      protected byte[] SharedSecretInternal;
      protected byte[] ExchangeHashInternal;
      protected byte[] ExchangeHashSignatureInternal;

      /// <summary>
      /// Per-direction counters: WritePacket and ReadPacket put them into the MAC and advance them
      /// once per packet.
      /// </summary>
      protected SSHUInt32 SendPacketSequenceNumberInternal;
      protected SSHUInt32 ReceivePacketSequenceNumberInternal;

      HostKeyReceivedEventHandler m_onHostKeyReceived;

      DisconnectedEventHandler m_onDisconnected;
   }
}
