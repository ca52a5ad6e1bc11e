/*
 * Declares connect, disconnect and connection state over an SSHConnectionManager.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHProtocol
  {
    SSHConnectionManager ConnectionManager { get; }

    bool Connected { get; }
    void Connect( SSHConnectionManager connectionManager );
    void Disconnect();
  }
}
