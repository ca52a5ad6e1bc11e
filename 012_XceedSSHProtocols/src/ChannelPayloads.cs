using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_CHANNEL_OPEN of a "session" channel (RFC 4254 5.1, 6.1).
  /// </summary>
  public class ChannelOpenInteractiveSessionPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHPacketIdentifiers.ChannelOpen;

    public string ChannelType = "session";
    public int SenderChannel;
    public int InitialWindowSize;
    public int MaximumPacketSize;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHString.GetSize( this.ChannelType, Encoding.ASCII ) + 3 * SSHUInt32.Size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.ChannelType = SSHString.Read( stream, Encoding.ASCII, ref count );
      this.SenderChannel = SSHUInt32.Read( stream, ref count );
      this.InitialWindowSize = SSHUInt32.Read( stream, ref count );
      this.MaximumPacketSize = SSHUInt32.Read( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = SSHString.Write( this.ChannelType, Encoding.ASCII, stream );
      SSHUInt32.Write( this.SenderChannel, stream, ref count );
      SSHUInt32.Write( this.InitialWindowSize, stream, ref count );
      SSHUInt32.Write( this.MaximumPacketSize, stream, ref count );
      return count;
    }
  }

  /// <summary>
  /// SSH_MSG_CHANNEL_OPEN_CONFIRMATION: the peer's channel number, window and maximum packet.
  /// </summary>
  public class ChannelOpenConfirmationPayload : ChannelPayload
  {
    public const byte PacketID = ( byte )SSHPacketIdentifiers.ChannelOpenConfirmation;

    public int SenderChannel;
    public int InitialWindowSize;
    public int MaximumPacketSize;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return base.DoGetCurrentSize() + 3 * SSHUInt32.Size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      base.DoRead( stream, ref count );
      this.SenderChannel = SSHUInt32.Read( stream, ref count );
      this.InitialWindowSize = SSHUInt32.Read( stream, ref count );
      this.MaximumPacketSize = SSHUInt32.Read( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = base.DoWrite( stream );
      SSHUInt32.Write( this.SenderChannel, stream, ref count );
      SSHUInt32.Write( this.InitialWindowSize, stream, ref count );
      SSHUInt32.Write( this.MaximumPacketSize, stream, ref count );
      return count;
    }
  }

  /// <summary>
  /// SSH_MSG_CHANNEL_OPEN_FAILURE: reason code, description and language tag.
  /// </summary>
  public class ChannelOpenFailurePayload : ChannelPayload
  {
    public const byte PacketID = ( byte )SSHPacketIdentifiers.ChannelOpenFailure;

    public int ReasonCode;
    public string Description;
    public string LanguageTag;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return base.DoGetCurrentSize() + SSHUInt32.Size + SSHString.GetSize( this.Description, Encoding.UTF8 ) + SSHString.GetSize( this.LanguageTag, Encoding.ASCII );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      base.DoRead( stream, ref count );
      this.ReasonCode = SSHUInt32.Read( stream, ref count );
      this.Description = SSHString.Read( stream, Encoding.UTF8, ref count );
      this.LanguageTag = SSHString.Read( stream, Encoding.ASCII, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = base.DoWrite( stream );
      SSHUInt32.Write( this.ReasonCode, stream, ref count );
      SSHString.Write( this.Description, Encoding.UTF8, stream, ref count );
      SSHString.Write( this.LanguageTag, Encoding.ASCII, stream, ref count );
      return count;
    }
  }

  /// <summary>
  /// SSH_MSG_CHANNEL_WINDOW_ADJUST: bytes added to the receiver's send window (RFC 4254 5.2).
  /// </summary>
  public class ChannelWindowAdjustPayload : ChannelPayload
  {
    public const byte PacketID = ( byte )SSHPacketIdentifiers.ChannelWindowAdjust;

    public int BytesToAdd;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return base.DoGetCurrentSize() + SSHUInt32.Size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      base.DoRead( stream, ref count );
      this.BytesToAdd = SSHUInt32.Read( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = base.DoWrite( stream );
      SSHUInt32.Write( this.BytesToAdd, stream, ref count );
      return count;
    }
  }

  /// <summary>
  /// SSH_MSG_CHANNEL_DATA: "string data" (RFC 4254 5.2).
  /// </summary>
  public class ChannelDataPayload : ChannelDataPayloadBase
  {
    public byte[] Data = new byte[ 0 ];

    protected override int DoGetCurrentSize()
    {
      return base.DoGetCurrentSize() + SSHString.GetSize( this.Data );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      base.DoRead( stream, ref count );
      SSHString.Read( stream, out this.Data, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = base.DoWrite( stream );
      SSHString.Write( this.Data, stream, ref count );
      return count;
    }
  }

  /// <summary>
  /// SSH_MSG_CHANNEL_EOF: no more data from the sender (RFC 4254 5.3).
  /// </summary>
  public class ChannelEofPayload : ChannelPayload
  {
    public const byte PacketID = ( byte )SSHPacketIdentifiers.ChannelEof;

    public override byte ID
    {
      get { return PacketID; }
    }
  }

  /// <summary>
  /// SSH_MSG_CHANNEL_CLOSE (RFC 4254 5.3).
  /// </summary>
  public class ChannelClosePayload : ChannelPayload
  {
    public const byte PacketID = ( byte )SSHPacketIdentifiers.ChannelClose;

    public override byte ID
    {
      get { return PacketID; }
    }
  }

  /// <summary>
  /// SSH_MSG_CHANNEL_SUCCESS (RFC 4254 5.4).
  /// </summary>
  public class ChannelSuccessPayload : ChannelPayload
  {
    public const byte PacketID = ( byte )SSHPacketIdentifiers.ChannelSuccess;

    public override byte ID
    {
      get { return PacketID; }
    }
  }

  /// <summary>
  /// SSH_MSG_CHANNEL_FAILURE (RFC 4254 5.4).
  /// </summary>
  public class ChannelFailurePayload : ChannelPayload
  {
    public const byte PacketID = ( byte )SSHPacketIdentifiers.ChannelFailure;

    public override byte ID
    {
      get { return PacketID; }
    }
  }

  /// <summary>
  /// SSH_MSG_CHANNEL_REQUEST: request type, want reply, then the type-specific data, which a
  /// received request keeps in Data (RFC 4254 5.4).
  /// </summary>
  public class ChannelRequestPayload : ChannelPayload
  {
    public const byte PacketID = ( byte )SSHPacketIdentifiers.ChannelRequest;

    public string RequestType;
    public bool WantReply;
    public Stream Data = new MemoryStream();

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return base.DoGetCurrentSize() + SSHString.GetSize( this.RequestType, Encoding.ASCII ) + SSHBool.Size + this.GetDataSize();
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      base.DoRead( stream, ref count );
      this.RequestType = SSHString.Read( stream, Encoding.ASCII, ref count );
      this.WantReply = SSHBool.Read( stream, ref count );

      var data = new MemoryStream();
      count += ( int )Xceed.SSH.Utils.StreamCopy.Copy( stream, data );
      data.Position = 0;
      this.Data = data;
    }

    protected override int DoWrite( Stream stream )
    {
      int count = base.DoWrite( stream );
      SSHString.Write( this.RequestType, Encoding.ASCII, stream, ref count );
      count += SSHBool.Write( this.WantReply, stream );
      return count + this.WriteData( stream );
    }

    protected virtual int GetDataSize()
    {
      return ( int )this.Data.Length;
    }

    protected virtual int WriteData( Stream stream )
    {
      var data = ( ( MemoryStream )this.Data ).ToArray();
      stream.Write( data, 0, data.Length );
      return data.Length;
    }
  }

  /// <summary>
  /// The "subsystem" channel request: "string subsystem name" (RFC 4254 6.5).
  /// </summary>
  public class ChannelRequestSubsystemPayload : ChannelRequestPayload
  {
    public ChannelRequestSubsystemPayload()
    {
      this.RequestType = "subsystem";
    }

    public string SubsystemName;

    protected override int GetDataSize()
    {
      return SSHString.GetSize( this.SubsystemName, Encoding.UTF8 );
    }

    protected override int WriteData( Stream stream )
    {
      return SSHString.Write( this.SubsystemName, Encoding.UTF8, stream );
    }
  }
}
