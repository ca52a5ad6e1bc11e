/*
 * Declares a single read-only property exposing the packet sequence number.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHSequenceNumberGenerator
  {
    int PacketSequenceNumber { get; }
  }
}
