/*
 * Manages SSH connection-protocol channels over the packet IO manager it gets from the connection
 * manager. DoConnect registers the channel payload types and four callbacks, and DoDisconnect
 * unregisters them and forgets the open channels, so the other calls are made between these two.
 * Opening a channel or starting a subsystem sends a request and then blocks in
 * ReceiveChannelPayload until a reply addressed to the local channel number arrives. Incoming
 * window adjust, EOF and close packets find their channel in a shared list guarded by one lock,
 * which also guards the counter that hands out local channel numbers.
 */
using System;
using System.Collections.Generic;

using Xceed.SSH.Core;


namespace Xceed.SSH.Protocols
{
    public class SSHConnectionProtocol
        : SSHProtocol
    {
        /// <summary>
        /// Guards both ChannelListInternal and ChannelCounterInternal, since the packet callbacks
        /// can search the list while a caller opens or closes a channel.
        /// </summary>
        private object m_channelLock;
        protected ISSHTraceWriter TraceWriterInternal;
        /// <summary>
        /// Channels that have been confirmed open and not yet closed; a channel is added only after
        /// a confirmation and removed in CloseChannel.
        /// </summary>
        protected List<SSHConnectionProtocolChannel> ChannelListInternal;
        /// <summary>
        /// Last local channel number handed out; it starts at 0, so the first channel gets 1.
        /// </summary>
        protected int ChannelCounterInternal;

        public SSHConnectionProtocol()
            : base()
        {
            //-- Internal
            m_channelLock = new Object();
            ChannelListInternal = new List<SSHConnectionProtocolChannel>();
        }

        protected override void DoConnect( SSHConnectionManager connectionManager )
        {
            //-- Init internal
            ConnectionManagerInternal = connectionManager;
            // Cached here because every callback and channel method writes to it; DoDisconnect
            // sets it back to null.
            TraceWriterInternal = connectionManager.TraceWriter;

            // Add
            SSHPacketIOManager piom = connectionManager.PacketIOManager;
            piom.AddPacketPayloadType<ChannelOpenInteractiveSessionPayload>( (byte)SSHPacketIdentifiers.ChannelOpen );
            piom.AddPacketPayloadType<ChannelOpenConfirmationPayload>( (byte)SSHPacketIdentifiers.ChannelOpenConfirmation );
            piom.AddPacketPayloadType<ChannelOpenFailurePayload>( (byte)SSHPacketIdentifiers.ChannelOpenFailure );
            piom.AddPacketPayloadType<ChannelDataPayload>( (byte)SSHPacketIdentifiers.ChannelData );
            // Only EOF, close, window adjust and request get a callback; the other six types are
            // registered without one, and this class reads the open replies and the success and
            // failure replies through ReceiveChannelPayload.
            piom.AddPacketPayloadType<ChannelEofPayload>( (byte)SSHPacketIdentifiers.ChannelEof, OnChannelEofReceived, 10 );
            piom.AddPacketPayloadType<ChannelClosePayload>( (byte)SSHPacketIdentifiers.ChannelClose, OnChannelCloseReceived, 10 );
            piom.AddPacketPayloadType<ChannelSuccessPayload>( (byte)SSHPacketIdentifiers.ChannelSuccess );
            piom.AddPacketPayloadType<ChannelFailurePayload>( (byte)SSHPacketIdentifiers.ChannelFailure );
            piom.AddPacketPayloadType<ChannelWindowAdjustPayload>( (byte)SSHPacketIdentifiers.ChannelWindowAdjust, OnChannelWindowAdjustReceived, 10 );
            piom.AddPacketPayloadType<ChannelRequestPayload>( (byte)SSHPacketIdentifiers.ChannelRequest, OnChannelRequestReceived, 10 );
        }

        protected override void DoDisconnect()
        {
            SSHPacketIOManager piom = ConnectionManagerInternal.PacketIOManager;
            // Removes the same ten payload types that DoConnect registered.
            piom.RemovePacketPayloadTypes( new byte[] { (byte)SSHPacketIdentifiers.ChannelOpen,
                                                        (byte)SSHPacketIdentifiers.ChannelOpenConfirmation,
                                                        (byte)SSHPacketIdentifiers.ChannelOpenFailure,
                                                        (byte)SSHPacketIdentifiers.ChannelData,
                                                        (byte)SSHPacketIdentifiers.ChannelEof,
                                                        (byte)SSHPacketIdentifiers.ChannelClose,
                                                        (byte)SSHPacketIdentifiers.ChannelSuccess,
                                                        (byte)SSHPacketIdentifiers.ChannelFailure,
                                                        (byte)SSHPacketIdentifiers.ChannelWindowAdjust,
                                                        (byte)SSHPacketIdentifiers.ChannelRequest } );
            piom.RemovePacketHandlers( new PacketHandlerDelegate[] { OnChannelWindowAdjustReceived,
                                                                     OnChannelRequestReceived,
                                                                     OnChannelEofReceived,
                                                                     OnChannelCloseReceived } );
            // The list is emptied without sending a close for any channel still in it.
            ChannelListInternal.Clear();
            TraceWriterInternal = null;
            ConnectionManagerInternal = null;
        }

        /// <summary>
        /// Grows the window of the local channel named by the packet's recipient number by the
        /// added byte count. Example: a window of 32768 with 1024 added becomes 33792. An unknown
        /// channel is only traced, and the callback always returns true.
        /// </summary>
        protected bool OnChannelWindowAdjustReceived( SSHPacket _packet )
        {
            // Channel Window Adjust
            SSHPacket<ChannelWindowAdjustPayload> packet = (SSHPacket<ChannelWindowAdjustPayload>)_packet;
            ChannelWindowAdjustPayload payload = packet.Payload;
            SSHConnectionProtocolChannel channel;
            lock( m_channelLock )
            {
                channel = ChannelListInternal.Find( delegate( SSHConnectionProtocolChannel _channel )
                {
                    // Incoming packets carry the local number in RecipientChannel, which a listed
                    // channel holds as SenderChannel.
                    return _channel.SenderChannel == payload.RecipientChannel;
                } );
            }
            uint bytesToAdd = (uint)payload.BytesToAdd;
            if( channel != null )
            {
                // The sum is formed as an unsigned 64-bit value, so adding a 32-bit count cannot
                // wrap before the result is stored back as long.
                ulong newWindowSize = (ulong)channel.WindowSize;
                newWindowSize += bytesToAdd;
                TraceWriterInternal.WriteLine( "ChannelWindowAdjust on {0} received: {1} bytes added. Window now {2} bytes", payload.RecipientChannel, bytesToAdd, newWindowSize );
                channel.WindowSize = (long)newWindowSize;
            }
            else
            {
                TraceWriterInternal.WriteLine( "ATTENTION: ChannelWindowAdjust for {0} received but channel cannot be found. {1} bytes should have been added.", payload.RecipientChannel, bytesToAdd );
            }

            return true;
        }

        /// <summary>
        /// Only an "exit-status" request is looked at, and only to trace its status; every request
        /// returns true and no reply is sent.
        /// </summary>
        protected bool OnChannelRequestReceived( SSHPacket _packet )
        {
            // Channel Request
            SSHPacket<ChannelRequestPayload> packet = (SSHPacket<ChannelRequestPayload>)_packet;
            ChannelRequestPayload payload = packet.Payload;
            if( StringComparer.Ordinal.Compare( payload.RequestType, "exit-status" ) == 0 )
            {
                // The status is read through SSHUInt32 from the start of the request data.
                int status = SSHUInt32.Read( payload.Data );
                TraceWriterInternal.WriteLine( "ChannelRequest on {0} received: '{1}': {2}", payload.RecipientChannel, payload.RequestType, status );
            }

            return true;
        }

        /// <summary>
        /// Marks the local channel as having received EOF; nothing is sent back, and an unknown
        /// channel is only traced.
        /// </summary>
        protected bool OnChannelEofReceived( SSHPacket _packet )
        {
            SSHPacket<ChannelEofPayload> packet = (SSHPacket<ChannelEofPayload>)_packet;
            ChannelEofPayload payload = packet.Payload;
            SSHConnectionProtocolChannel channel;
            lock( m_channelLock )
            {
                channel = ChannelListInternal.Find( delegate( SSHConnectionProtocolChannel _channel )
                {
                    return _channel.SenderChannel == payload.RecipientChannel;
                } );
            }
            if( channel != null )
            {
                TraceWriterInternal.WriteLine( "ChannelEOF on {0}/{1} received", payload.RecipientChannel, channel.RecipientChannel );
                channel.State = SSHConnectionProtocolChannelState.Eof;
            }
            else
            {
                TraceWriterInternal.WriteLine( "ChannelEOF for {0} received but channel cannot be found. The channel might be closing", payload.RecipientChannel );
            }

            return true;
        }

        /// <summary>
        /// Closes the matching local channel in answer to the peer's close, passing closedRemotely
        /// so CloseChannel does not wait for another close. A channel in the Invalid state is left
        /// alone. Only this callback returns false, and only for a close whose channel is not
        /// listed.
        /// </summary>
        protected bool OnChannelCloseReceived( SSHPacket _packet )
        {
            // Channel Close
            SSHPacket<ChannelClosePayload> packet = (SSHPacket<ChannelClosePayload>)_packet;
            ChannelClosePayload payload = packet.Payload;
            SSHConnectionProtocolChannel channel;
            lock( m_channelLock )
            {
                channel = ChannelListInternal.Find( delegate( SSHConnectionProtocolChannel _channel )
                {
                    return _channel.SenderChannel == payload.RecipientChannel;
                } );
            }
            if( channel != null )
            {
                SSHConnectionProtocolChannelState state = channel.State;
                if( state != SSHConnectionProtocolChannelState.Invalid )
                {
                    TraceWriterInternal.WriteLine( "ChannelClose on {0}/{1} received. State is '{2}'. Closing channel...", payload.RecipientChannel, channel.RecipientChannel, state );
                    CloseChannel( channel, true );
                }

                return true;
            }
            else
            {
                TraceWriterInternal.WriteLine( "ChannelClose for {0} received but channel is not in the list. Handing the packet over to recipient list...", payload.RecipientChannel );
                return false;
            }
        }

        /// <summary>
        /// Asks the peer for a "session" channel and blocks until it confirms or refuses. Both
        /// reply types must carry the local number from GetNewChannelNumber; on confirmation the
        /// returned channel is listed and Opened, and a refusal throws
        /// SSHOpenChannelFailedException after tracing the reason code.
        /// </summary>
        public SSHConnectionProtocolChannel OpenInteractiveSessionChannel( int initialWindowSize, int maximumPacketSize )
        {
            SSHConnectionProtocolChannel channel = null;
            SSHConnectionManager manager = ConnectionManager;
            SSHPacketIOManager piom = manager.PacketIOManager;
            SSHProtocolManager pm = manager.ProtocolManager; // Just a peek
            ChannelOpenInteractiveSessionPayload openPayload = new ChannelOpenInteractiveSessionPayload();
            {
                openPayload.SenderChannel = GetNewChannelNumber();
                openPayload.InitialWindowSize = initialWindowSize;
                openPayload.MaximumPacketSize = maximumPacketSize;
            }
            piom.SendPayload( openPayload );
            // The reply's RecipientChannel echoes the SenderChannel sent above, which is how
            // ReceiveChannelPayload matches it.
            SSHPacketPayload reply = ReceiveChannelPayload( piom, openPayload.SenderChannel, typeof( ChannelOpenConfirmationPayload ), typeof( ChannelOpenFailurePayload ) );
            ChannelOpenConfirmationPayload confirmation;
            if( ( confirmation = reply as ChannelOpenConfirmationPayload ) != null )
            {
                TraceWriterInternal.WriteLine( "New channel opened. Type: '{2}'. Local #{0}. Remote #{1}", confirmation.RecipientChannel, confirmation.SenderChannel, "session" );
                // The confirmation's RecipientChannel is the local number and its SenderChannel is
                // the peer's; the window and packet sizes come from the confirmation, not from the
                // arguments.
                channel = new SSHConnectionProtocolChannel( this, confirmation.RecipientChannel, confirmation.SenderChannel, confirmation.InitialWindowSize, confirmation.MaximumPacketSize );
                channel.State = SSHConnectionProtocolChannelState.Opened;
                lock( m_channelLock )
                {
                    ChannelListInternal.Add( channel );
                }
            }
            else
            {
                ChannelOpenFailurePayload failure = (ChannelOpenFailurePayload)reply;
                TraceWriterInternal.WriteLine( "New channel open type '{0}' failed. Local #{1}. Reason {2}: {3}", "session", failure.RecipientChannel, failure.ReasonCode, failure.Description );
                throw new SSHOpenChannelFailedException( "session", failure );
            }

            return channel;
        }

        /// <summary>
        /// Sends a subsystem request on an open channel and blocks for the answer; a ChannelFailure
        /// reply throws SSHChannelRequestFailedException carrying the traced message.
        /// </summary>
        public void StartSubsystem( SSHConnectionProtocolChannel channel, string subsystemName )
        {
            SSHConnectionManager manager = ConnectionManager;
            SSHPacketIOManager piom = manager.PacketIOManager;
            SSHProtocolManager pm = manager.ProtocolManager;
            // Just peek first protocol and make sure we are authenticated
            pm.GetProtocol<SSHTransportLayerProtocol>( true );
            ChannelRequestSubsystemPayload subsystemRequest = new ChannelRequestSubsystemPayload()
            {
                RecipientChannel = channel.RecipientChannel,
                SubsystemName = subsystemName,
                WantReply = true,
            };
            piom.SendPayload( subsystemRequest );
            SSHPacketPayload reply = ReceiveChannelPayload( piom, channel.SenderChannel, typeof( ChannelSuccessPayload ), typeof( ChannelFailurePayload ) );
            ChannelSuccessPayload success;
            if( ( success = reply as ChannelSuccessPayload ) != null )
            {
                TraceWriterInternal.WriteLine( "Channel {0} started subsystem '{1}'", success.RecipientChannel, subsystemName );
            }
            else
            {
                ChannelFailurePayload failure = (ChannelFailurePayload)reply;
                string errorString = string.Format( "Channel {0} start subsystem '{1}' failed", failure.RecipientChannel, subsystemName );
                TraceWriterInternal.WriteLine( errorString );
                throw new SSHChannelRequestFailedException( failure, errorString );
            }
        }

        /// <summary>
        /// Blocks in the IO manager until a payload of one of the given types arrives whose
        /// RecipientChannel equals channelNumber; payloads not derived from ChannelPayload never
        /// match. Example: waiting on channel 3 for ChannelSuccess ignores a ChannelSuccess
        /// addressed to channel 5.
        /// </summary>
        public static SSHPacketPayload ReceiveChannelPayload( SSHPacketIOManager packetIOManager, int channelNumber, params Type[] payloadTypes )
        {
            return packetIOManager.ReceivePayload( delegate( SSHPacketPayload _payload )
            {
                ChannelPayload channelPayload = _payload as ChannelPayload;
                return( channelPayload != null ) && ( channelPayload.RecipientChannel == channelNumber );
            }, payloadTypes );
        }

        /// <summary>
        /// Tells the peer no more data will be sent on this channel; the local state is left
        /// unchanged and no reply is awaited.
        /// </summary>
        public void SignalChannelEof( SSHConnectionProtocolChannel channel )
        {
            SSHConnectionManager manager = ConnectionManager;
            SSHPacketIOManager piom = manager.PacketIOManager;
            SSHProtocolManager pm = manager.ProtocolManager;
            // Just peek first protocol and make sure we are authenticated
            pm.GetProtocol<SSHTransportLayerProtocol>( true );
            ChannelEofPayload eofPayload = new ChannelEofPayload()
            {
                RecipientChannel = channel.RecipientChannel,
            };

            piom.SendPayload( eofPayload );
        }

        /// <summary>
        /// Local close: sends a close and then waits for the peer's close.
        /// </summary>
        public void CloseChannel( SSHConnectionProtocolChannel channel )
        {
            CloseChannel( channel, false );
        }

        /// <summary>
        /// Marks the channel Closed, sends a close to the peer and drops the channel from the list;
        /// a null channel does nothing. When closedRemotely is false the call then blocks for the
        /// peer's close on the channel's local number, and in both cases the channel's
        /// OnChannelClosed runs last.
        /// </summary>
        public void CloseChannel( SSHConnectionProtocolChannel channel, bool closedRemotely )
        {
            if( channel == null )
                return;

            TraceWriterInternal.WriteLine( "SSHConnectionProtocol.CloseChannel() for {0}/{1}. Remote: {2}", channel.SenderChannel, channel.RecipientChannel, closedRemotely );
            channel.State = SSHConnectionProtocolChannelState.Closed;

            SSHConnectionManager manager = ConnectionManager;
            SSHPacketIOManager piom = manager.PacketIOManager;

            ChannelClosePayload closePayload = new ChannelClosePayload()
            {
                RecipientChannel = channel.RecipientChannel,
            };
            piom.SendPayload( closePayload );

            lock( m_channelLock )
            {
                // Removal happens before the wait below, so a close that arrives meanwhile is not
                // found by OnChannelCloseReceived, which then returns false instead of closing the
                // channel a second time.
                ChannelListInternal.Remove( channel );
            }

            // When the peer closed first, its close has already been handled by
            // OnChannelCloseReceived, so no wait is made.
            if( !closedRemotely )
            {
                // Receive the close response;
                closePayload = (ChannelClosePayload)ReceiveChannelPayload( piom, channel.SenderChannel, typeof( ChannelClosePayload ) );
            }
            channel.OnChannelClosed();
        }

        /// <summary>
        /// Hands out the next local channel number under the lock, so two concurrent openings never
        /// get the same number; numbers run 1, 2, 3 and are not reused after a close.
        /// </summary>
        protected int GetNewChannelNumber()
        {
            int newValue;
            lock( m_channelLock )
            {
                newValue = ++ChannelCounterInternal;
            }
            return newValue;
        }
    }
}
