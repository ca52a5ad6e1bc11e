/*
 * Abstract base for channel data payloads that reports the channel data packet identifier as their
 * ID.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public abstract class ChannelDataPayloadBase : ChannelPayload
  {
    public ChannelDataPayloadBase()
    {
    }

    #region ChannelPayload.ID Property virtual override

    public const byte PacketID = ( byte )SSHPacketIdentifiers.ChannelData;

    /// <summary>
    /// Returns the constant, so ID equals PacketID unless a subclass overrides it again.
    /// </summary>
    public override byte ID
    {
      get
      {
        return PacketID;
      }
    }

    #endregion
  }
}
