/*
 * Keeps the ordered list of protocol instances for a connection and ties them to the connection
 * manager. DoConnect stores the connection and I/O managers and connects the provider. GetProtocol
 * and LayerProtocol look up or insert protocols under a lock. DoDisconnect disconnects each listed
 * protocol in list order, empties the list and then disconnects the provider.
 */
using System;
using System.Collections.Generic;

namespace Xceed.SSH.Core
{
  public class SSHProtocolManager
  {
    #region Constructors

    public SSHProtocolManager(ISSHProtocolProvider protocolProvider)
      : base()
    {
      m_lock = new Object();

      this.ProtocolProviderInternal = protocolProvider;
      this.ProtocolsInternal = new List<ISSHProtocol>();
    }

    #endregion

    #region ConnectionManagerInternal Property

    protected SSHConnectionManager ConnectionManagerInternal;

    public SSHConnectionManager ConnectionManager
    {
      get
      {
        return this.ConnectionManagerInternal;
      }
    }

    #endregion

    #region ProtocolProviderInternal Property

    protected ISSHProtocolProvider ProtocolProviderInternal;

    #endregion

    #region IOManagerInternal Property

    protected SSHIOManager IOManagerInternal;

    #endregion

    #region ProtocolsInternal Property

    protected List<ISSHProtocol> ProtocolsInternal;

    #endregion

    #region Methods

    public void DoConnect(SSHConnectionManager connectionManager)
    {
      this.ConnectionManagerInternal = connectionManager;

      SSHIOManager ioManager = connectionManager.IOManager;

      this.IOManagerInternal = ioManager;

      this.ProtocolProviderInternal.DoConnect(ioManager);
    }

    public void DoDisconnect()
    {
      int i;
      int count;

      for (i = 0, count = this.ProtocolsInternal.Count; i < count; ++i)
      {
        ISSHProtocol protocol = this.ProtocolsInternal[i];
        protocol.Disconnect();
      }

      this.ProtocolsInternal.Clear();

      // The provider is disconnected only after every listed protocol has been disconnected and
      // removed.
      this.ProtocolProviderInternal.DoDisconnect();
      this.IOManagerInternal = null;
      this.ConnectionManagerInternal = null;
    }

    #endregion

    #region Protocol Features

    public T GetProtocol<T>(bool throwException) where T : ISSHProtocol
    {
      return this.GetProtocol<T>(throwException, false);
    }

    /// <summary>
    /// Returns the first listed protocol that is an instance of T, so a subclass or implementation
    /// of T also matches. With connect true, Connect is called on it every time it is found. A
    /// missing protocol yields null unless throwException is true.
    /// </summary>
    public T GetProtocol<T>(bool throwException,
                            bool connect) where T : ISSHProtocol
    {
      T protocol = default(T);

      lock (m_lock)
      {
        protocol = (T)this.ProtocolsInternal.Find(delegate (ISSHProtocol _protocol)
        {
          return typeof(T).IsInstanceOfType(_protocol);
        });
      }

      if (protocol != null)
      {
        if (connect)
        {
          protocol.Connect(this.ConnectionManagerInternal);
        }
      }
      else if (throwException == true)
      {
        throw new SSHException("SSHProtocolManager unable to find protocol " + typeof(T).ToString() + ".");
      }

      return protocol;
    }

    /// <summary>
    /// Inserts a new T just before lowerLayer; for example, list [X, Y] with lowerLayer Y becomes
    /// [X, T, Y]. If lowerLayer is not listed, the new protocol goes to the front.
    /// </summary>
    public T LayerProtocol<T>(ISSHProtocol lowerLayer,
                              bool connect) where T : ISSHProtocol, new()
    {
      lock (m_lock)
      {
        int lowerLayerIndex;
        T protocol = default(T);

        lowerLayerIndex = this.ProtocolsInternal.FindIndex(delegate (ISSHProtocol _protocol)
        {
          // Because FindIndex stops at lowerLayer, this exact-type check sees only entries up to
          // it; a T listed after lowerLayer is not found, and a second T is created.
          if (_protocol.GetType().Equals(typeof(T)))
            protocol = (T)_protocol;

          return _protocol == lowerLayer;
        });

        // Don't instantiate a new protocol of the same type.
        if (protocol != null)
          return protocol;

        protocol = new T();

        if (connect == true)
        {
          // The new protocol is connected before it is inserted, while the lock is still held.
          protocol.Connect(this.ConnectionManagerInternal);
        }

        if (lowerLayerIndex < 0)
          lowerLayerIndex = 0;

        this.ProtocolsInternal.Insert(lowerLayerIndex, protocol);

        return protocol;
      }
    }

    #endregion

    private Object m_lock;
  }

}
