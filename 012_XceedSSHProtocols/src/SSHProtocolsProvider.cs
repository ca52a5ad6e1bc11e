/*
 * Keeps the IO manager handed to DoConnect until DoDisconnect clears it. Both interface properties
 * return null, so this provider supplies neither a transport layer protocol nor a connection
 * manager, whatever its connection state.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    /// <summary>
    /// This class provides the protocols used by the SSH protocol
    /// </summary>
    public class SSHProtocolsProvider
        : ISSHProtocolProvider
    {
        private object m_lock;
        protected SSHIOManager IOManagerInternal;
        protected SSHTransportLayerProtocol TransportLayerProtocolInternal;

        public SSHProtocolsProvider()
        {
            this.m_lock = new object();
        }

        #region ISSHProtocolProvider Members

        public ISSHTransportLayerProtocol TransportLayerProtocol
        {
            get
            {
                return null;
            }
        }

        public SSHConnectionManager ConnectionManager
        {
            get
            {
                return null;
            }
        }

        public void DoConnect( SSHIOManager ioManager )
        {
            IOManagerInternal = ioManager;
        }

        public void DoDisconnect()
        {
            IOManagerInternal = null;
        }

        #endregion
    }
}
