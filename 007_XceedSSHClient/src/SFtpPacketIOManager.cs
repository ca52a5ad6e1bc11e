using System;
using System.IO;
using System.Threading;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;
using Xceed.SSH.SFtp;

namespace Xceed.SSH.Client
{
  /// <summary>
  /// Carries SFTP packets (uint32 length, type byte, body) over the data of a session channel running the
  /// "sftp" subsystem: outgoing packets are sent as channel data within the channel's window and maximum
  /// packet size; incoming channel data is cut into packets, each read from a stream of its own and queued
  /// for ReceivePayload(); the window is adjusted as the data is read.
  /// </summary>
  public class SFtpPacketIOManager : SSHPacketIOManager
  {
    /// <summary>
    /// Bytes read from the channel after which the server is given that much window again.
    /// </summary>
    public const int WindowAdjustThreshold = 0x40000;

    public SFtpPacketIOManager()
      : base()
    {
      m_sendLock = new object();
      m_receiveBuffer = new MemoryStream();
    }

    public void DoConnect( SSHConnectionProtocolChannel channel, SSHPacketIOManager channelPacketIOManager, Xceed.SSH.SFtp.SFtp sftp )
    {
      this.ChannelInternal = channel;
      this.ChannelPacketIOManagerInternal = channelPacketIOManager;
      this.SFtpInternal = sftp;

      m_sent = 0;
      m_consumed = 0;
      m_receiveBuffer.SetLength( 0 );

      // No read thread of its own: the data arrives through the SSH connection's packet I/O manager.
      base.DoConnect( channelPacketIOManager.ConnectionManager, null, null );

      channelPacketIOManager.AddPacketHandler( ChannelDataPayloadBase.PacketID, this.OnChannelDataReceived, PacketHandlerPriorityHigh );
    }

    public override void DoDisconnect()
    {
      SSHPacketIOManager channelPacketIOManager = this.ChannelPacketIOManagerInternal;
      if( channelPacketIOManager != null )
        channelPacketIOManager.RemovePacketHandlers( this.OnChannelDataReceived );

      this.ChannelPacketIOManagerInternal = null;
      this.SFtpInternal = null;

      base.DoDisconnect();
    }

    public override int SendPacket( SSHPacket packet )
    {
      this.VerifyConnection();

      SSHPacketPayload payload = packet.OpaquePayload;
      this.PrepareSFtpPayload( payload );

      MemoryStream stream = new MemoryStream();
      stream.Write( new byte[ 4 ], 0, 4 );

      int count = 0;
      payload.Write( stream, ref count );

      byte[] data = stream.GetBuffer();
      int length = ( int )stream.Length;
      int packetLength = length - 4;

      data[ 0 ] = ( byte )( packetLength >> 24 );
      data[ 1 ] = ( byte )( packetLength >> 16 );
      data[ 2 ] = ( byte )( packetLength >> 8 );
      data[ 3 ] = ( byte )packetLength;

      this.TraceWriterInternal.WriteLine( "SFtpPacketIOManager.SendPacket(): {0}, {1} bytes", payload.GetType().Name, packetLength );

      lock( m_sendLock )
      {
        this.SendChannelData( data, length );
      }

      return length;
    }

    protected void SendChannelData( byte[] data, int length )
    {
      SSHConnectionProtocolChannel channel = this.ChannelInternal;
      SSHPacketIOManager channelPacketIOManager = this.ChannelPacketIOManagerInternal;
      int offset = 0;

      while( offset < length )
      {
        long available = this.WaitForWindow( channel );

        int chunk = ( int )Math.Min( length - offset, available );
        if( channel.MaximumPacketSize > 0 )
          chunk = Math.Min( chunk, channel.MaximumPacketSize );

        byte[] chunkData = new byte[ chunk ];
        Buffer.BlockCopy( data, offset, chunkData, 0, chunk );

        ChannelDataPayload dataPayload = new ChannelDataPayload();
        dataPayload.RecipientChannel = channel.RecipientChannel;
        dataPayload.Data = chunkData;

        channelPacketIOManager.SendPayload( dataPayload );

        m_sent += chunk;
        offset += chunk;
      }
    }

    // The channel's WindowSize is the window the server granted, grown by each window adjust the connection
    // protocol receives on the read thread; what this manager sent is counted against it rather than written
    // back to it, which could lose an adjust arriving meanwhile.
    protected long WaitForWindow( SSHConnectionProtocolChannel channel )
    {
      int timeout = this.ConnectionManagerInternal.ReceivePayloadTimeout;
      DateTime start = DateTime.UtcNow;
      long available;

      while( ( available = channel.WindowSize - m_sent ) <= 0 )
      {
        this.VerifyConnection();

        if( ( timeout >= 0 ) && ( ( DateTime.UtcNow - start ).TotalMilliseconds > timeout ) )
          throw new SSHTimeoutException( timeout, "SFtpPacketIOManager.SendPacket()", "a channel window adjust" );

        Thread.Sleep( 5 );
      }

      return available;
    }

    protected bool OnChannelDataReceived( SSHPacket packet )
    {
      ChannelDataPayload dataPayload = packet.OpaquePayload as ChannelDataPayload;
      SSHConnectionProtocolChannel channel = this.ChannelInternal;

      if( ( dataPayload == null ) || ( channel == null ) || ( dataPayload.RecipientChannel != channel.SenderChannel ) )
        return false;

      byte[] data = dataPayload.Data;

      lock( m_receiveBuffer )
      {
        m_receiveBuffer.Seek( 0, SeekOrigin.End );
        m_receiveBuffer.Write( data, 0, data.Length );

        byte[] buffer = m_receiveBuffer.GetBuffer();
        int length = ( int )m_receiveBuffer.Length;
        int position = 0;

        while( length - position >= 4 )
        {
          int packetLength = ( buffer[ position ] << 24 ) | ( buffer[ position + 1 ] << 16 )
                             | ( buffer[ position + 2 ] << 8 ) | buffer[ position + 3 ];

          if( length - position - 4 < packetLength )
            break;

          using( MemoryStream packetStream = new MemoryStream( buffer, position + 4, packetLength, false ) )
          {
            this.ReadSFtpPacket( packetStream, packetLength );
          }

          position += 4 + packetLength;
        }

        int remaining = length - position;
        Buffer.BlockCopy( buffer, position, buffer, 0, remaining );
        m_receiveBuffer.SetLength( remaining );

        m_consumed += data.Length;
        if( m_consumed >= WindowAdjustThreshold )
        {
          ChannelWindowAdjustPayload adjustPayload = new ChannelWindowAdjustPayload();
          adjustPayload.RecipientChannel = channel.RecipientChannel;
          adjustPayload.BytesToAdd = m_consumed;
          m_consumed = 0;

          this.ChannelPacketIOManagerInternal.SendPayload( adjustPayload );
        }
      }

      return true;
    }

    protected void ReadSFtpPacket( Stream stream, int packetLength )
    {
      int count = 0;
      byte id = SSHByte.Read( stream, ref count );

      Type payloadType = ( ( ISSHPacketPayloadFactory )this ).Map( id );
      if( payloadType == null )
        payloadType = typeof( UnknownPayload );

      SSHPacket packet = SSHPacket.Create( payloadType );
      SSHPacketPayload payload = packet.OpaquePayload;

      this.PrepareSFtpPayload( payload );
      payload.SetPacketLength( packetLength );
      payload.Read( stream, id, ref count );

      this.OnPacketReceived( packet );
    }

    // Gives the payloads that depend on it the SFTP engine, and so the negotiated version.
    protected void PrepareSFtpPayload( SSHPacketPayload payload )
    {
      IRequiresSFtp requiresSFtp = payload as IRequiresSFtp;

      if( ( requiresSFtp != null ) && ( this.SFtpInternal != null ) )
        requiresSFtp.SFtp = this.SFtpInternal;
    }

    protected override void TracePacketReceived( SSHPacket packet, byte id )
    {
      this.TraceWriterInternal.WriteLine( "...SFtpPacketIOManager: SFTP Packet Received: {0} ({1})...", packet.OpaquePayload.GetType().Name, id );
    }

    protected SSHConnectionProtocolChannel ChannelInternal;
    protected SSHPacketIOManager ChannelPacketIOManagerInternal;
    protected Xceed.SSH.SFtp.SFtp SFtpInternal;

    private object m_sendLock;
    private MemoryStream m_receiveBuffer;
    private long m_sent;
    private int m_consumed;
  }
}
