using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RENBEMEX.ODINLite.MobileGateway.IMQueue;
using RENBEMEX.Components.Common;
using RENBEMEX.Components.Defines;
using RENBEMEX.Components.Handlers;
using RENBEMEX.Components.Interfaces;
using RENBEMEX.Utilities;

namespace RENBEMEX.Components.Drivers
{
    /// <summary>
    /// Hands a ServiceHandler to the driver's defragmenter or sender thread.
    /// </summary>
    internal class Notification
    {
        internal ServiceHandler Handler;

        internal Notification(ServiceHandler handler)
        {
            Handler = handler;
        }
    }

    /// <summary>
    /// Message driver over TCP. As server (DriverType 1) it listens on IPAddress:Port and keeps one ServiceHandler
    /// per accepted connection, keyed by its hashCode; as client (DriverType 2) it connects and keeps one.
    /// Received messages and notices are raised through onReceive as MessageWrapper, from the main-queue thread.
    /// </summary>
    public class SocketDriver : IDriver
    {
        private const short COMPRESSOR_NONE = 0;
        private const int IDLE_CHECK_INTERVAL = 1000;

        /// <summary>
        /// Messages and notices of every handler, drained by the main-queue thread.
        /// </summary>
        internal SynchronizedFTIMQueue<MessageWrapper> _toMainDriverQ = new SynchronizedFTIMQueue<MessageWrapper>();
        /// <summary>
        /// Server handlers with received bytes waiting, drained by the defragmenter thread.
        /// </summary>
        internal SynchronizedFTIMQueue<Notification> m_DfragmenterQueue = new SynchronizedFTIMQueue<Notification>();
        internal AutoResetEvent m_DefragEvent = new AutoResetEvent(false);
        /// <summary>
        /// Server handlers with messages waiting to be sent, drained by the sender thread.
        /// </summary>
        internal SynchronizedFTIMQueue<Notification> m_SenderQueue = new SynchronizedFTIMQueue<Notification>();
        internal AutoResetEvent m_SenderThreadEvent = new AutoResetEvent(false);
        internal bool _isServerDriver;

        private AutoResetEvent m_MainQEvent = new AutoResetEvent(false);
        private ConnectionInfo _info;
        private Defragmentor _defragmentor;
        private Socket _listener;
        private ServiceHandler _clientHandler;
        private Hashtable _handlers = Hashtable.Synchronized(new Hashtable());
        private Timer m_IdleTimer;
        private volatile bool m_Running;
        private ErrorObject m_LastError;

        public event Disconnect onDisconnect;
        public event Connect onConnect;
        public event Receive onReceive;
        public event Error onError;

        public SocketDriver(ConnectionInfo info)
        {
            _info = info;
            _isServerDriver = (info.DriverType == DriverType.Provider);
            _toMainDriverQ.enqueueEvent += new EnqueueEvent(OnMainQEnqueue);
        }

        /// <summary>
        /// Server: listens on IPAddress:Port. Client: connects to it. Returns false, with GetLastError set, on failure.
        /// </summary>
        public bool Start()
        {
            try
            {
                LogManager.Initialize(_info);
                if (DriverMethods.twMessageNo == null)
                {
                    DriverMethods.Initialize();
                }
                if (ConnectionInfo.HTUsersWithTHLimit == null)
                {
                    ConnectionInfo.HTUsersWithTHLimit = Hashtable.Synchronized(new Hashtable());
                }
                _defragmentor = new Defragmentor(_info.CompressionEnabled ? _info.CompressionType : COMPRESSOR_NONE, _info.DriverType);
                m_Running = true;
                // onReceive with each message and notice the handlers put in the main queue
                StartThread(() => Drain(m_MainQEvent, _toMainDriverQ, RaiseReceive), "SocketDriverMainQ");
                if (_isServerDriver)
                {
                    // reassembly of the received bytes, and sending, of each notified server handler
                    StartThread(() => Drain(m_DefragEvent, m_DfragmenterQueue, n => n.Handler.DoDefrag()), "SocketDriverDefrag");
                    StartThread(() => Drain(m_SenderThreadEvent, m_SenderQueue, n => n.Handler.SendAsync()), "SocketDriverSender");
                    _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    _listener.Bind(new IPEndPoint(IPAddress.Parse(_info.IPAddress), _info.Port));
                    _listener.Listen(Constants.CONST_SERVER_BACKLOG);
                    _listener.BeginAccept(new AsyncCallback(AcceptCallback), null);
                    if (_info.DisconnectIdleClients)
                    {
                        m_IdleTimer = new Timer(new TimerCallback(DisconnectIdleClients), null, IDLE_CHECK_INTERVAL, IDLE_CHECK_INTERVAL);
                    }
                }
                else
                {
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        socket.Connect(IPAddress.Parse(_info.IPAddress), _info.Port);
                    }
                    catch
                    {
                        socket.Close();
                        throw;
                    }
                    _clientHandler = CreateHandler(socket);
                    _clientHandler.StartClientReceive();
                }
                return true;
            }
            catch (Exception exception)
            {
                ReportError(new ErrorObject(exception));
                Stop();
                return false;
            }
        }

        /// <summary>
        /// Stops the listener, every handler (closing silently) and the driver's threads.
        /// </summary>
        public bool Stop()
        {
            m_Running = false;
            if (m_IdleTimer != null)
            {
                m_IdleTimer.Dispose();
                m_IdleTimer = null;
            }
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
            foreach (ServiceHandler handler in GetHandlers())
            {
                handler.Stop();
            }
            m_DefragEvent.Set();
            m_SenderThreadEvent.Set();
            m_MainQEvent.Set();
            return true;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Sends a MessageWrapper: a server to the handler of its hashCode, or to all for CONST_BROADCASTING_HASHCODE;
        /// a client to its one connection. Synchronous when SendMethod is CONST_METHOD_SYNC.
        /// </summary>
        public void Send(object message)
        {
            try
            {
                MessageWrapper wrapper = (MessageWrapper)message;
                if (!_isServerDriver)
                {
                    SendTo(_clientHandler, wrapper);
                }
                else if (wrapper.hashCode == Constants.CONST_BROADCASTING_HASHCODE)
                {
                    foreach (ServiceHandler handler in GetHandlers())
                    {
                        SendTo(handler, wrapper);
                    }
                }
                else
                {
                    SendTo((ServiceHandler)_handlers[wrapper.hashCode], wrapper);
                }
            }
            catch (Exception exception)
            {
                ReportError(new ErrorObject(exception));
            }
        }

        public ErrorObject GetLastError()
        {
            return m_LastError;
        }

        public void SetDealerId(string userId, int SocketId)
        {
            ServiceHandler handler = _isServerDriver ? (ServiceHandler)_handlers[SocketId] : _clientHandler;
            if (handler != null)
            {
                handler.SetUserId(userId);
            }
        }

        /// <summary>
        /// Called by a handler when its connection is torn down.
        /// </summary>
        internal void RemoveHandler(ServiceHandler handler)
        {
            _handlers.Remove(handler._hashCode);
        }

        private void SendTo(ServiceHandler handler, MessageWrapper message)
        {
            if (handler == null)
            {
                return;
            }
            if (_info.SendMethod == Constants.CONST_METHOD_SYNC)
            {
                handler.SendSync(message);
            }
            else
            {
                handler.Enqueue(message);
            }
        }

        private ServiceHandler CreateHandler(Socket socket)
        {
            ServiceHandler handler = new ServiceHandler(socket, _info, this);
            handler.SetDefragmentorInstance(_defragmentor);
            handler.SetErrorEvent(new Error(ReportError));
            handler.SetDisconnectEvent(onDisconnect);
            _handlers[handler._hashCode] = handler;
            return handler;
        }

        private void AcceptCallback(IAsyncResult result)
        {
            Socket listener = _listener;
            if (!m_Running || listener == null)
            {
                return;
            }
            Socket socket = null;
            try
            {
                socket = listener.EndAccept(result);
                listener.BeginAccept(new AsyncCallback(AcceptCallback), null);
                ServiceHandler handler = CreateHandler(socket);
                Connect connect = onConnect;
                if (connect != null)
                {
                    connect(handler._hashCode);
                }
                handler.StartReceiving();
            }
            catch (Exception exception)
            {
                if (m_Running)
                {
                    ReportError(new ErrorObject(exception));
                }
            }
        }

        private void DisconnectIdleClients(object state)
        {
            try
            {
                foreach (ServiceHandler handler in GetHandlers())
                {
                    handler.DisconnectIdleClients();
                }
            }
            catch (Exception exception)
            {
                ReportError(new ErrorObject(exception));
            }
        }

        private ServiceHandler[] GetHandlers()
        {
            lock (_handlers.SyncRoot)
            {
                ServiceHandler[] handlers = new ServiceHandler[_handlers.Count];
                _handlers.Values.CopyTo(handlers, 0);
                return handlers;
            }
        }

        private void ReportError(ErrorObject error)
        {
            m_LastError = error;
            Error handler = onError;
            if (handler != null)
            {
                handler(error);
            }
        }

        private void OnMainQEnqueue()
        {
            m_MainQEvent.Set();
        }

        private static void StartThread(ThreadStart start, string name)
        {
            Thread thread = new Thread(start);
            thread.Name = name;
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Until Stop: at each signal, hands every item the queue holds to work, reporting what it throws.
        /// </summary>
        private void Drain<T>(WaitHandle signal, SynchronizedFTIMQueue<T> queue, Action<T> work) where T : class
        {
            while (m_Running)
            {
                signal.WaitOne();
                T item;
                while (m_Running && (item = queue.Dequeue()) != null)
                {
                    try
                    {
                        work(item);
                    }
                    catch (Exception exception)
                    {
                        ReportError(new ErrorObject(exception));
                    }
                }
            }
        }

        private void RaiseReceive(MessageWrapper message)
        {
            Receive receive = onReceive;
            if (receive != null)
            {
                receive(message);
            }
        }
    }
}
