namespace Xceed.SSH.Core
{
  public interface ISSHPacket
  {
  }
}
