using System;
using System.Collections.Generic;

using Xceed.SSH.Core;


namespace Xceed.SSH.Protocols
{
    public class SSHConnectionProtocol
        : SSHProtocol
    {
        private object m_channelLock;
        protected ISSHTraceWriter TraceWriterInternal;
        protected List<SSHConnectionProtocolChannel> ChannelListInternal;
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
            TraceWriterInternal = connectionManager.TraceWriter;

            // Add
            SSHPacketIOManager piom = connectionManager.PacketIOManager;
            piom.AddPacketPayloadType<ChannelOpenInteractiveSessionPayload>( (byte)SSHPacketIdentifiers.ChannelOpen );
            piom.AddPacketPayloadType<ChannelOpenConfirmationPayload>( (byte)SSHPacketIdentifiers.ChannelOpenConfirmation );
            piom.AddPacketPayloadType<ChannelOpenFailurePayload>( (byte)SSHPacketIdentifiers.ChannelOpenFailure );
            piom.AddPacketPayloadType<ChannelDataPayload>( (byte)SSHPacketIdentifiers.ChannelData );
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
            ChannelListInternal.Clear();
            TraceWriterInternal = null;
            ConnectionManagerInternal = null;
        }

        protected bool OnChannelWindowAdjustReceived( SSHPacket _packet )
        {
            // Channel Window Adjust
            SSHPacket<ChannelWindowAdjustPayload> wapac = (SSHPacket<ChannelWindowAdjustPayload>)_packet;
            ChannelWindowAdjustPayload wap = wapac.Payload;
            SSHConnectionProtocolChannel channel;
            lock( m_channelLock )
            {
                channel = ChannelListInternal.Find( delegate( SSHConnectionProtocolChannel _channel )
                {
                    return _channel.SenderChannel == wap.RecipientChannel;
                } );
            }
            uint receivedexBytesToAdd = (uint)wap.BytesToAdd;
            if( channel != null )
            {
                ulong newWindowSize = (ulong)channel.WindowSize;
                newWindowSize += receivedexBytesToAdd;
                TraceWriterInternal.WriteLine( "ChannelWindowAdjust on {0} received: {1} bytes added. Window now {2} bytes", wap.RecipientChannel, receivedexBytesToAdd, newWindowSize );
                channel.WindowSize = (long)newWindowSize;
            }
            else
            {
                TraceWriterInternal.WriteLine( "ATTENTION: ChannelWindowAdjust for {0} received but channel cannot be found. {1} bytes should have been added.", wap.RecipientChannel, receivedexBytesToAdd );
            }

            return true;
        }

        protected bool OnChannelRequestReceived( SSHPacket _packet )
        {
            // Channel Request
            SSHPacket<ChannelRequestPayload> rqpac = (SSHPacket<ChannelRequestPayload>)_packet;
            ChannelRequestPayload rqp = rqpac.Payload;
            if( StringComparer.Ordinal.Compare( rqp.RequestType, "exit-status" ) == 0 )
            {
                int status = SSHUInt32.Read( rqp.Data );
                TraceWriterInternal.WriteLine( "ChannelRequest on {0} received: '{1}': {2}", rqp.RecipientChannel, rqp.RequestType, status );
            }

            return true;
        }

        protected bool OnChannelEofReceived( SSHPacket _packet )
        {
            SSHPacket<ChannelEofPayload> eopac = (SSHPacket<ChannelEofPayload>)_packet;
            ChannelEofPayload eop = eopac.Payload;
            SSHConnectionProtocolChannel channel;
            lock( m_channelLock )
            {
                channel = ChannelListInternal.Find( delegate( SSHConnectionProtocolChannel _channel )
                {
                    return _channel.SenderChannel == eop.RecipientChannel;
                } );
            }
            if( channel != null )
            {
                TraceWriterInternal.WriteLine( "ChannelEOF on {0}/{1} received", eop.RecipientChannel, channel.RecipientChannel );
                channel.State = SSHConnectionProtocolChannelState.Eof;
            }
            else
            {
                TraceWriterInternal.WriteLine( "ChannelEOF for {0} received but channel cannot be found. The channel might be closing", eop.RecipientChannel );
            }

            return true;
        }

        protected bool OnChannelCloseReceived( SSHPacket _packet )
        {
            // Channel Close
            SSHPacket<ChannelClosePayload> copac = (SSHPacket<ChannelClosePayload>)_packet;
            ChannelClosePayload cop = copac.Payload;
            SSHConnectionProtocolChannel channel;
            lock( m_channelLock )
            {
                channel = ChannelListInternal.Find( delegate( SSHConnectionProtocolChannel _channel )
                {
                    return _channel.SenderChannel == cop.RecipientChannel;
                } );
            }
            if( channel != null )
            {
                SSHConnectionProtocolChannelState state = channel.State;
                if( state != SSHConnectionProtocolChannelState.Invalid )
                {
                    TraceWriterInternal.WriteLine( "ChannelClose on {0}/{1} received. State is '{2}'. Closing channel...", cop.RecipientChannel, channel.RecipientChannel, state );
                    CloseChannel( channel, true );
                }

                return true;
            }
            else
            {
                TraceWriterInternal.WriteLine( "ChannelClose for {0} received but channel is not in the list. Handing the packet over to recipient list...", cop.RecipientChannel );
                return false;
            }
        }

        public SSHConnectionProtocolChannel OpenInteractiveSessionChannel( int initialWindowSize, int maximumPacketSize )
        {
            SSHConnectionProtocolChannel channel = null;
            SSHConnectionManager manager = ConnectionManager;
            SSHPacketIOManager piom = manager.PacketIOManager;
            SSHProtocolManager pm = manager.ProtocolManager; // Just a peek
            ChannelOpenInteractiveSessionPayload copp = new ChannelOpenInteractiveSessionPayload();
            {
                copp.SenderChannel = GetNewChannelNumber();
                copp.InitialWindowSize = initialWindowSize;
                copp.MaximumPacketSize = maximumPacketSize;
            }
            piom.SendPayload( copp );
            SSHPacketPayload rcp = ReceiveChannelPayload( piom, copp.SenderChannel, typeof( ChannelOpenConfirmationPayload ), typeof( ChannelOpenFailurePayload ) );
            ChannelOpenConfirmationPayload c;
            if( ( c = rcp as ChannelOpenConfirmationPayload ) != null )
            {
                TraceWriterInternal.WriteLine( "New channel opened. Type: '{2}'. Local #{0}. Remote #{1}", c.RecipientChannel, c.SenderChannel, "session" );
                channel = new SSHConnectionProtocolChannel( this, c.RecipientChannel, c.SenderChannel, c.InitialWindowSize, c.MaximumPacketSize );
                channel.State = SSHConnectionProtocolChannelState.Opened;
                lock( m_channelLock )
                {
                    ChannelListInternal.Add( channel );
                }
            }
            else
            {
                ChannelOpenFailurePayload f = (ChannelOpenFailurePayload)rcp;
                TraceWriterInternal.WriteLine( "New channel open type '{0}' failed. Local #{1}. Reason {2}: {3}", "session", f.RecipientChannel, f.ReasonCode, f.Description );
                throw new SSHOpenChannelFailedException( "session", f );
            }

            return channel;
        }

        public void StartSubsystem( SSHConnectionProtocolChannel channel, string subsystemName )
        {
            SSHConnectionManager manager = ConnectionManager;
            SSHPacketIOManager piom = manager.PacketIOManager;
            SSHProtocolManager pm = manager.ProtocolManager;
            // Just peek first protocol and make sure we are authenticated
            pm.GetProtocol<SSHTransportLayerProtocol>( true );
            ChannelRequestSubsystemPayload srp = new ChannelRequestSubsystemPayload()
            {
                RecipientChannel = channel.RecipientChannel,
                SubsystemName = subsystemName,
                WantReply = true,
            };
            piom.SendPayload( srp );
            SSHPacketPayload rp = ReceiveChannelPayload( piom, channel.SenderChannel, typeof( ChannelSuccessPayload ), typeof( ChannelFailurePayload ) );
            ChannelSuccessPayload sp;
            if( ( sp = rp as ChannelSuccessPayload ) != null )
            {
                TraceWriterInternal.WriteLine( "Channel {0} started subsystem '{1}'", sp.RecipientChannel, subsystemName );
            }
            else
            {
                ChannelFailurePayload fp = (ChannelFailurePayload)rp;
                string errorString = string.Format( "Channel {0} start subsystem '{1}' failed", fp.RecipientChannel, subsystemName );
                TraceWriterInternal.WriteLine( errorString );
                throw new SSHChannelRequestFailedException( fp, errorString );
            }
        }

        public static SSHPacketPayload ReceiveChannelPayload( SSHPacketIOManager packetIOManager, int channelNumber, params Type[] payloadTypes )
        {
            SSHPacketPayload p = packetIOManager.ReceivePayload( delegate( SSHPacketPayload _payload )
            {
                ChannelPayload channelPayload = _payload as ChannelPayload;
                return( channelPayload != null ) && ( channelPayload.RecipientChannel == channelNumber );
            }, payloadTypes );

            return p;
        }

        public void SignalChannelEof( SSHConnectionProtocolChannel channel )
        {
            SSHConnectionManager manager = ConnectionManager;
            SSHPacketIOManager piom = manager.PacketIOManager;
            SSHProtocolManager pm = manager.ProtocolManager;
            // Just peek first protocol and make sure we are authenticated
            pm.GetProtocol<SSHTransportLayerProtocol>( true );
            ChannelEofPayload eop = new ChannelEofPayload()
            {
                RecipientChannel = channel.RecipientChannel,
            };

            piom.SendPayload( eop );
        }

        public void CloseChannel( SSHConnectionProtocolChannel channel )
        {
            CloseChannel( channel, false );
        }

        public void CloseChannel( SSHConnectionProtocolChannel channel, bool closedRemotely )
        {
            if( channel == null )
                return;

            TraceWriterInternal.WriteLine( "SSHConnectionProtocol.CloseChannel() for {0}/{1}. Remote: {2}", channel.SenderChannel, channel.RecipientChannel, closedRemotely );
            channel.State = SSHConnectionProtocolChannelState.Closed;

            SSHConnectionManager manager = ConnectionManager;
            SSHPacketIOManager piom = manager.PacketIOManager;

            ChannelClosePayload cop = new ChannelClosePayload()
            {
                RecipientChannel = channel.RecipientChannel,
            };
            piom.SendPayload( cop );

            lock( m_channelLock )
            {
                ChannelListInternal.Remove( channel );
            }

            if( !closedRemotely )
            {
                // Receive the close response;
                cop = (ChannelClosePayload)ReceiveChannelPayload( piom, channel.SenderChannel, typeof( ChannelClosePayload ) );
            }
            channel.OnChannelClosed();
        }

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
