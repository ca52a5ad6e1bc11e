/*
 * Declares connecting over an SSHIOManager, disconnecting, and the connection manager.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHProtocolProvider
  {
    SSHConnectionManager ConnectionManager { get; }

    void DoConnect( SSHIOManager ioManager );
    void DoDisconnect();
  }
}
