/*
 * Serves one TCP connection: it reads bytes, rebuilds them into messages, applies per-user rate
 * limits, and sends batches of queued outgoing messages. Reads run either as a chain of
 * asynchronous BeginReceive calls or as a blocking loop on its own thread. Each read is copied
 * onto a per-handler input queue through SendForDefrag, and DoDefrag wraps the rebuilt messages as
 * MessageWrapper objects on the driver's shared _toMainDriverQ. Outgoing messages go onto a
 * per-handler output queue; GetMultiPackedMessage joins queued frames into one buffer for each
 * BeginSend, and BeginSendCallback keeps the send chain going while m_isSendingBytes and m_Lock
 * hold off a second chain. Teardown runs through the DestroySocket overloads or
 * ThrottlingDisconnection, which set isSocketDistroyed under lock(this), close the socket, clear
 * and remove both named queues, and unregister the handler from the driver.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RENBEMEX.ODINLite.MobileGateway.IMQueue;
using RENBEMEX.Components.Common;
using RENBEMEX.Components.Drivers;
using RENBEMEX.Components.Defines;
using RENBEMEX.Utilities;
using System.Text;

namespace RENBEMEX.Components.Handlers
{
    /// <summary>
    /// Components.Handlers.ServiceHandler
    /// </summary>
    internal class ServiceHandler
    {
        #region Declaration

        /// <summary>
        /// Set through SetDefragmentorInstance. FragmentMessage uses it to frame outgoing bytes
        /// under a lock on the object, and DoDefrag uses it to split incoming chunks.
        /// </summary>
        private Defragmentor _defragmentor;
        /// <summary>
        /// Counter shared by every handler. GetSocketCode raises it atomically, so the first
        /// handler gets 1, the next 2, and so on.
        /// </summary>
        private static int SOCKET_IDENTIFIER_VALUE = 0;
        /// <summary>
        /// Ticks of today's midnight when the type is first used. The throttling methods take
        /// (DateTime.Now.Ticks - this) / 10000 as milliseconds since then, so at 09:00 the value is
        /// 32,400,000.
        /// </summary>
        private static long _appStartDate = DateTime.Today.Ticks;
        /// <summary>
        /// Copied in CheckMessage from any outgoing message whose object1 is set. It is then
        /// attached to every inbound message and to the notices that DestroySocket(Socket, short)
        /// and ThrottlingDisconnection build.
        /// </summary>
        private object m_object1 = null;
        /// <summary>
        /// Binary Message Receiving Thread
        /// </summary>
        private Thread _receiverThread;

        /// <summary>
        /// To be connected socket
        /// </summary>
        private Socket _socket;

        /// <summary>
        /// Connection Related Informations
        /// </summary>
        private ConnectionInfo _info;

        /// <summary>
        /// Set when the handler is built. DisconnectIdleClients measures the 30-second login grace
        /// period from this time.
        /// </summary>
        private DateTime _connectionTime = DateTime.Now;

        /// <summary>
        /// Start, in milliseconds since AppStartDate, of the current one-second throttling window.
        /// A message at or after this value plus 1000 opens a new window.
        /// </summary>
        private long ThresholdTimeCount = 0;

        /// <summary>
        /// Number of messages counted in the current one-second window. A new window starts it
        /// again at 1.
        /// </summary>
        private long ThresholdMessageCount = 0;

        /// <summary>
        /// Start of the current variance interval in milliseconds. -1 means no interval has been
        /// opened yet, and ThrottlingFrMsgsAftrLogin then treats every call as inside an interval.
        /// The reset paths set it to 0, not -1.
        /// </summary>
        private long VarianceTimeCount = -1;

        /// <summary>
        /// Number of one-second windows in the current variance interval that went over the
        /// per-second limit. Reaching _info.VarianceAllowed disconnects the client.
        /// </summary>
        private long VarianceCount = 0;

        /// <summary>
        /// 0 or 1. It makes each over-limit second add to VarianceCount only once, however many
        /// messages go over in that second.
        /// </summary>
        private long SameSecondVarianceCount = 0;

        /// <summary>
        /// Variance intervals passed after login. The variance log records it when an interval
        /// rolls over or a disconnect happens.
        /// </summary>
        private long VarianceSlotNo = 0;

        /// <summary>
        /// Messages counted in the current variance interval after login. It starts at 1 and is
        /// checked against the user's ThresholdPerInterval.
        /// </summary>
        private int m_TotalMessagesinVarianceTime = 1;

        /// <summary>
        /// To indicate that if login message is sent by client with successful credentials
        /// </summary>
        private bool m_loggedIn = false;

        /// <summary>
        /// Innert Q
        /// </summary>
        internal SynchronizedFTIMQueue<MessageWrapper> _toMainDriverQ;

        /// <summary>
        /// InputQ
        /// </summary>
        private FTIMQueue _inQ;

        /// <summary>
        /// OutputQ
        /// </summary>
        private FTIMQueue _outQ;

        /// <summary>
        /// The delegates are built once in the constructor, so each thread-pool or async call
        /// reuses them instead of allocating a new one.
        /// </summary>
        private WaitCallback wcbBeginSend;

        private WaitCallback wcbBeginReceive;

        private WaitCallback wcbDoDefrag;

        /// <summary>
        /// Completion callback for every posted read. The socket is passed as its state.
        /// </summary>
        private AsyncCallback acbBeginReceive;

        private AsyncCallback acbBeginSend;
        
        /// <summary>
        /// Lets the driver see this handler's output queue, for example to check whether work is
        /// pending.
        /// </summary>
        internal FTIMQueue OutQInstance
        {
            get { return _outQ; }
        }

        private long AppStartDate
        {
            get { return _appStartDate; }
        }
        
        /// <summary>
        /// One 16384-byte buffer reused by every read. Each read's bytes are copied into a new
        /// array before the next read is posted, because the next read writes over this buffer.
        /// </summary>
        private byte[] _receivebuf = new byte[16384];

        /// <summary>
        /// Bytes of a partly received message. They are passed by ref to DefragMessage so the rest
        /// can be joined on to them when it arrives in a later chunk.
        /// </summary>
        private byte[] _globalBytes = null;

        /// <summary>
        /// Number from GetSocketCode. It names this handler's queues, tags every log line and
        /// message, and goes to onDisconnect.
        /// </summary>
        internal int _hashCode = -1;

        /// <summary>
        /// Counts messages received before login. The throttle log uses it; no limit is checked
        /// against it.
        /// </summary>
        private int msgCountbfrLogOn = 1;

        /// <summary>
        /// Set by SetUserId or by a login notice in CheckMessage. It is the key for the per-user
        /// throttling limits in ConnectionInfo.HTUsersWithTHLimit.
        /// </summary>
        private string _userId = "";

        /// <summary>
        /// Named "InQ" plus the handler id, for example "InQ7". Teardown removes the queue under
        /// this name.
        /// </summary>
        private string inQName = "";

        private string outQName = "";

        /// <summary>
        /// The after-login limits, looked up once. After a lookup finds them, later calls reuse
        /// them and do not look again.
        /// </summary>
        UserThrottlingLimits userLimit = null;

        #endregion

        #region Properties

        /// <summary>
        /// Raise the event when socket is disconnected
        /// </summary>
        public event Disconnect onDisconnect;

        /// <summary>
        /// Raise the event when socket recieve erroneous data
        /// </summary>
        public event Error onError;

        /// <summary>
        /// The owning driver. It supplies the shared main queue, the sender and defragmenter
        /// notification queues with their events, and RemoveHandler for teardown.
        /// </summary>
        private SocketDriver _driver;
        /// <summary>
        /// The first teardown sets this under lock(this), and any later teardown call returns at
        /// once. Once it is true, BeginSend drops its batch.
        /// </summary>
        private bool isSocketDistroyed;
        /// <summary>
        /// Set by BeginDoDefrag before it queues a DoAsyncDefrag work item, and cleared when that
        /// item ends. A second request while one is pending returns without queuing.
        /// </summary>
        private bool isDefragPending = false;

        /// <summary>
        /// gets if client socket is dead
        /// </summary>
        public bool IsSocketDistroyed
        {
            get
            {
                return isSocketDistroyed;
            }
        }

        #endregion


        /// <summary>
        /// Interlocked.Increment keeps the ids distinct even when several connections are accepted
        /// at once on different threads.
        /// </summary>
        private static int GetSocketCode()
        {
            return Interlocked.Increment(ref SOCKET_IDENTIFIER_VALUE);
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="info"></param>
        /// <param name="driver"></param>
        public ServiceHandler(Socket handler, ConnectionInfo info, SocketDriver driver)
        {
            // Setting TCP NoDelay turns off Nagle's algorithm, so small frames are sent at once
            // instead of waiting to be joined.
            if (info.TCPNoDelay)
            {
                handler.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 1);
            }
            _driver = driver;
            _socket = handler;
            _info = info;
            _hashCode = GetSocketCode();

            string strHashCode = _hashCode.ToString();
            inQName = "InQ" + strHashCode;
            outQName = "OutQ" + strHashCode;
            // Each handler gets its own input and output queue, keyed by name. The DestroySocket
            // overloads remove them again by the same names.
            _inQ = FTIMQueue.CreateQueue(inQName, true);
            _outQ = FTIMQueue.CreateQueue(outQName, true);

            // The WaitCallback targets take an object argument. This is why BeginSend and
            // BeginReceive have overloads with an ignored state parameter.
            wcbBeginSend = new WaitCallback(BeginSend);
            wcbBeginReceive = new WaitCallback(BeginReceive);
            wcbDoDefrag = new WaitCallback(DoAsyncDefrag);
            acbBeginReceive = new AsyncCallback(BeginReceiveCallback);
            acbBeginSend = new AsyncCallback(BeginSendCallback);

            // For a consumer, every enqueue on the input queue fires OnInQEnqueue, so DoDefrag
            // runs on the thread that called SendForDefrag. For a provider, SendForDefrag instead
            // notifies the driver's defragmenter queue. Both kinds post their results to the
            // driver's shared _toMainDriverQ.
            if (_info.DriverType == DriverType.Consumer)
            {
                _inQ.enqueueEvent += new EnqueueEvent(OnInQEnqueue);
                _toMainDriverQ = driver._toMainDriverQ;
            }
            else
            {
                _toMainDriverQ = driver._toMainDriverQ;
            }
        }

        /// <summary>
        /// To Start the Receiver 
        /// ServiceHandler Invokes this when client is connected.
        /// </summary>
        public void StartReceiving()
        {
            // With BeginReceive, the first read is posted from a thread-pool item, and each
            // completion then posts the next one. With SyncReceiver, a dedicated thread blocks on
            // Receive. Any other setting starts no reading.
            if (this._info.ReceiveMethod == ReceiveMethod.BeginReceive)
            {
                this.BeginReceive();
            }
            else if (this._info.ReceiveMethod == ReceiveMethod.SyncReceiver)
            {
                this._receiverThread = new Thread(new ThreadStart(SyncReceiver));
                _receiverThread.Name = "_receiverThread";
                this._receiverThread.Start();
            }
        }

        public void StartClientReceive()
        {
            if (this._info.ReceiveMethod == ReceiveMethod.BeginReceive)
            {
                // Unlike StartReceiving, this posts the first asynchronous read on the calling
                // thread instead of queuing it to the thread pool.
                this.BeginReceive(this);
            }
            else if (this._info.ReceiveMethod == ReceiveMethod.SyncReceiver)
            {
                this._receiverThread = new Thread(new ThreadStart(SyncReceiver));
                this._receiverThread.Name = "_receiverThread";
                this._receiverThread.Start();
            }
        }

        /// <summary>
        /// The test-and-set of m_isSendingBytes under m_Lock lets only one caller start a send
        /// chain. A caller that finds a send already running returns, and BeginSendCallback picks
        /// up the message it just queued, because the callback checks the queue count under the
        /// same lock.
        /// </summary>
        private void OnOutQEnqueue()
        {
            lock (m_Lock)
            {
                if (m_isSendingBytes)
                {
                    return;
                }
                m_isSendingBytes = true;
            }
            this.BeginSend(this._socket);
        }

        /// <summary>
        /// Fired only for consumers, through the enqueue event that the constructor subscribes, so
        /// rebuilding runs right after each chunk or notice is queued.
        /// </summary>
        private void OnInQEnqueue()
        {
            DoDefrag();
        }

        private void SyncReceiver()
        {
            // Set when the peer closes the connection or a failed read finds the socket no longer
            // connected. The loop then tears down and ends the thread.
            bool isTimeouted = false;
            while (true)
            {
                int receivedBytes = 0;
                try
                {
                    // Blocks until data arrives. A return of 0 means the peer closed its side of
                    // the connection in an orderly way.
                    receivedBytes = _socket.Receive(_receivebuf);
                    if (receivedBytes == 0)
                    {
                        LogManager.Write(new LogField("SocketID =" + _hashCode.ToString() + "| closing connection | SyncReceiver | 0 byte received", FileType.Application, false, _info.IPAddress + " : " + _info.Port.ToString()));
                        isTimeouted = true;
                    }
                }
                catch (Exception exception)
                {
                    LogManager.Write(new LogField(exception, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                    // If the socket still reports Connected, the error is passed to onError and
                    // the loop tries Receive again. Otherwise the connection counts as closed.
                    if (_socket != null && _socket.Connected)
                    {
                        if (onError != null) onError(new ErrorObject(exception));
                    }
                    else
                    {
                        isTimeouted = true;
                    }
                }

                if (isTimeouted)
                {
                    // Teardown waits until the input queue is empty before it returns. Chunks
                    // already queued are therefore rebuilt before the receiver thread ends.
                    this.DestroySocket(_socket);
                    FTIMQueue.RemoveQueue(inQName);
                    FTIMQueue.RemoveQueue(outQName);
                    break;
                }

                // The exact count is copied out of the shared buffer, because the next Receive
                // writes over _receivebuf.
                byte[] receivedData = new byte[receivedBytes];
                Buffer.BlockCopy(_receivebuf, 0, receivedData, 0, receivedBytes);
                this.SendForDefrag(receivedData);
            }
        }

        private void BeginReceive()
        {
            // Queues the parameterised overload on the thread pool through the cached delegate, so
            // a read is never posted on the caller's stack.
            ThreadPool.QueueUserWorkItem(wcbBeginReceive);
        }

        private void BeginReceive(object state)
        {
            try
            {
                // Posts one read into the whole buffer. BeginReceiveCallback finishes it and posts
                // the next one, so only one read is outstanding at a time.
                _socket.BeginReceive(_receivebuf, 0, _receivebuf.Length, 0, acbBeginReceive, _socket);
            }
            catch (Exception exception)
            {
                LogManager.Write(new LogField(exception, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                // A failure while the socket is still connected is reported and the post is
                // retried through the thread pool. Otherwise the handler is torn down.
                if (_socket != null && _socket.Connected)
                {
                    if (onError != null) onError(new ErrorObject(exception));
                    this.BeginReceive();
                }
                else
                {
                    DestroySocket(_socket);
                }                
            }
        }

        /// <summary>
        /// Teardown used when a read fails or the peer closes. With an onDisconnect handler set, it
        /// raises that with the id. Otherwise it sends a SocketDisconnect wrapper through the input
        /// queue, so the notice reaches the main queue after any data already received. It then
        /// closes the socket, clears the output queue, waits for the input queue to drain,
        /// unregisters the handler and removes both queues.
        /// </summary>
        private void DestroySocket(Socket socket)
        {
            try
            {
                // Only the first caller gets past this check. Receive failures, send failures and
                // throttling can all reach teardown on different threads.
                lock (this)
                {
                    if (isSocketDistroyed == true)
                    {
                        return;
                    }
                    isSocketDistroyed = true;
                }
                if (socket == null)
                {
                    return;
                }
                if (onDisconnect != null)
                    onDisconnect(_hashCode);
                else
                {
                    MessageWrapper message = new MessageWrapper();
                    message.messageType = FlagDefine.SocketDisconnect;
                    message.notifierCode = -1;
                    message.hashCode = _hashCode;
                    if (_socket != null)
                    {
                        message.IpEndPoint = ((IPEndPoint)_socket.RemoteEndPoint);
                    }
                    // DoDefrag passes MessageWrapper items on unchanged, so the notice keeps its
                    // place behind the earlier data chunks.
                    this.SendForDefrag(message);
                }
                // Shutdown is only called while the socket is connected. Close alone then releases
                // an already broken socket.
                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                socket.Close();
                socket = null;
                // The output queue is cleared under m_Lock, so GetMultiPackedMessage can never be
                // halfway through a batch when the queue is emptied.
                lock (m_Lock)
                {
                    _outQ.Clear();
                }
                // Yields until the defragmenter has taken every queued item, including the
                // disconnect notice, before the queues are removed.
                while (_inQ.Count > 0)
                {
                    Thread.Sleep(0);
                }
                _driver.RemoveHandler(this);
                FTIMQueue.RemoveQueue(inQName);
                FTIMQueue.RemoveQueue(outQName);
            }
            catch (Exception exception)
            {
                LogManager.Write(new LogField(exception, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                if (onError != null)
                {
                    ErrorObject errorObject = new ErrorObject(new Exception("DestroySocket()", exception));
                    onError(errorObject);
                }
            }
        }

        /// <summary>
        /// Teardown whose notice depends on ToSendStopMsg. The value 1 raises onDisconnect, or
        /// queues a SocketDisconnect wrapper with m_object1 straight onto the main queue. Other
        /// values close the socket without notice: StopMessage passes 0 and Stop passes 3. Unlike
        /// the one-argument overload, it does not wait for the input queue and only logs failures.
        /// </summary>
        private void DestroySocket(Socket socket, short ToSendStopMsg)
        {
            try
            {
                lock (this)
                {
                    if (isSocketDistroyed == true)
                    {
                        return;
                    }
                    isSocketDistroyed = true;
                }
                if (socket == null)
                {
                    return;
                }

                if (onDisconnect != null && ToSendStopMsg == 1)
                    onDisconnect(_hashCode);
                else if (ToSendStopMsg == 1)
                {
                    MessageWrapper message = new MessageWrapper();
                    message.messageType = FlagDefine.SocketDisconnect;
                    message.notifierCode = -1;
                    message.hashCode = _hashCode;
                    message.object1 = m_object1;
                    // Reading RemoteEndPoint can throw once the socket is closed or disposed. The
                    // notice is then sent without an endpoint.
                    try
                    {
                        if (_socket != null)
                        {
                            message.IpEndPoint = ((IPEndPoint)_socket.RemoteEndPoint);
                        }
                    }
                    catch
                    {
                    }
                    _toMainDriverQ.Enqueue(message);
                }

                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                socket.Close();
                socket = null;
                lock (m_Lock)
                {
                    _outQ.Clear();
                }
                FTIMQueue.RemoveQueue(inQName);
                FTIMQueue.RemoveQueue(outQName);
                _driver.RemoveHandler(this);
            }
            catch (Exception exception)
            {
                LogManager.Write(new LogField(exception, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
            }
        }

        /// <summary>
        /// Teardown used for idle clients, defragmentation errors and throttling before login. With
        /// toFireEvent true and a handler set, it raises onDisconnect. Otherwise it queues a
        /// LoggedOffEvent notice, with no message type, straight onto the main queue. It then
        /// clears both queues without waiting for them to drain.
        /// </summary>
        private void DestroySocket(Socket socket, bool toFireEvent)
        {
            try
            {
                lock (this)
                {
                    if (isSocketDistroyed == true)
                    {
                        return;
                    }
                    isSocketDistroyed = true;
                }
                if (socket == null)
                {
                    return;
                }

                if (toFireEvent && onDisconnect != null)
                    onDisconnect(_hashCode);
                else
                {
                    MessageWrapper message = new MessageWrapper();
                    message.notifierCode = FlagDefine.LoggedOffEvent;
                    message.hashCode = _hashCode;
                    try
                    {
                        if (_socket != null)
                        {
                            message.IpEndPoint = ((IPEndPoint)_socket.RemoteEndPoint);
                        }
                    }
                    catch
                    {
                    }
                    _toMainDriverQ.Enqueue(message);
                }

                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                socket.Close();
                socket = null;
                lock (m_Lock)
                    _outQ.Clear();
                // Data not yet rebuilt is thrown away here, while the one-argument overload waits
                // for it to be processed.
                _inQ.Clear();
                FTIMQueue.RemoveQueue(inQName);
                FTIMQueue.RemoveQueue(outQName);
                _driver.RemoveHandler(this);
            }
            catch (Exception exception)
            {
                LogManager.Write(new LogField(exception, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                if (onError != null)
                {
                    ErrorObject errorObject = new ErrorObject(new Exception("DestroySocket()", exception));
                    onError(errorObject);
                }
            }
        }

        /// <summary>
        /// Teardown for throttling after login. It never raises onDisconnect. It always queues a
        /// LoggedOffEvent notice carrying the given message type (ThrottlingException or
        /// DuplicateSocket) and m_object1, so the main driver can tell why the client was dropped.
        /// It then closes the socket and discards both queues.
        /// </summary>
        private void ThrottlingDisconnection(Socket socket, short msgType)
        {
            try
            {
                lock (this)
                {
                    if (isSocketDistroyed == true)
                    {
                        return;
                    }
                    isSocketDistroyed = true;
                }
                if (socket == null)
                {
                    return;
                }
                MessageWrapper message = new MessageWrapper();
                message.notifierCode = FlagDefine.LoggedOffEvent;
                message.hashCode = _hashCode;
                message.messageType = msgType;
                message.object1 = m_object1;
                try
                {
                    if (_socket != null)
                    {
                        message.IpEndPoint = ((IPEndPoint)_socket.RemoteEndPoint);
                    }
                }
                catch
                {
                }
                _toMainDriverQ.Enqueue(message);

                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                socket.Close();
                socket = null;
                lock (m_Lock)
                    _outQ.Clear();
                _inQ.Clear();
                FTIMQueue.RemoveQueue(inQName);
                FTIMQueue.RemoveQueue(outQName);
                _driver.RemoveHandler(this);
            }
            catch (Exception exception)
            {
                LogManager.Write(new LogField(exception, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                if (onError != null)
                {
                    ErrorObject errorObject = new ErrorObject(new Exception("DestroySocket()", exception));
                    onError(errorObject);
                }
            }
        }

        ~ServiceHandler()
        {
        }

        /// <summary>
        /// Applies only to connections that have never seen a login notice in CheckMessage. For
        /// example, a client connected 31 seconds ago without logging in is closed through the
        /// event path, while one at 29 seconds is left open.
        /// </summary>
        public void DisconnectIdleClients()
        {
            if (m_loggedIn) return;
            TimeSpan timeSpan = DateTime.Now.Subtract(_connectionTime);
            if (timeSpan.TotalMilliseconds > 30000)
            {
                DestroySocket(_socket, true);
            }
        }

        /// <summary>
        /// Assignment replaces any handlers already subscribed to onDisconnect; it does not add to
        /// them.
        /// </summary>
        internal void SetDisconnectEvent(Disconnect disConnect)
        {
            onDisconnect = disConnect;
        }

        internal void SetDefragmentorInstance(Defragmentor defragmentor)
        {
            _defragmentor = defragmentor;
        }

        /// <summary>
        /// Like SetDisconnectEvent, this replaces the whole onError invocation list.
        /// </summary>
        internal void SetErrorEvent(Error error)
        {
            this.onError = error;
        }

        private void BeginReceiveCallback(IAsyncResult iAsyncResult)
        {
            // Works on the field's current socket; the async state passed to BeginReceive is not
            // used.
            Socket socket = _socket;
            int receivedBytes = 0;
            try
            {
                receivedBytes = socket.EndReceive(iAsyncResult);
                // A completed read of zero bytes means the peer closed the connection, so the
                // handler is torn down and no new read is posted.
                if (receivedBytes <= 0)
                {
                    LogManager.Write(new LogField("SocketID =" + _hashCode.ToString() + "| closing connection | BeginReceiveCallback | 0 byte received", FileType.Application, false, _info.IPAddress + " : " + _info.Port.ToString()));
                    this.DestroySocket(_socket);
                    return;
                }
            }
            catch (SocketException SEx)
            {
                LogManager.Write(new LogField(SEx, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                // If the socket still reports Connected, the error is reported and another read is
                // posted. The connection stays up.
                if (_socket != null && _socket.Connected)
                {
                    if (onError != null) onError(new ErrorObject(SEx));
                    this.BeginReceive();
                    return;
                }

                // On Windows, socket error 995 is an I/O operation aborted by a thread exit or an
                // application request. Here it triggers a new read instead of teardown. If the
                // socket is gone, that read fails, and BeginReceive(object) then tears down.
                if (SEx.ErrorCode == 995)
                {
                    BeginReceive();
                    return;
                }
                this.DestroySocket(_socket);
                return;
            }
            catch (ObjectDisposedException Odex)
            {
                LogManager.Write(new LogField(Odex, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                // A disposed socket that still reports Connected is handled like other errors:
                // reported, then another read is posted.
                if (_socket != null && _socket.Connected)
                {
                    if (onError != null) onError(new ErrorObject(new Exception("Socket Disconnected SocketID = : " + _hashCode.ToString(), Odex)));
                    this.BeginReceive();
                }
                else
                {
                    DestroySocket(_socket);
                }
                return;
            }
            catch (Exception exception)
            {
                LogManager.Write(new LogField(exception, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                if (_socket != null && _socket.Connected)
                {
                    if (onError != null) onError(new ErrorObject(exception));
                    this.BeginReceive();
                }
                else
                {
                    DestroySocket(_socket);
                }
                return;
            }
            // The bytes are copied out before the next read is posted, because that read reuses
            // _receivebuf.
            byte[] receivedData = new byte[receivedBytes];
            Buffer.BlockCopy(_receivebuf, 0, receivedData, 0, receivedBytes);
            if (_info.ToLogBytes || _info.ToLogBytesReceive)
            {
                // LogFileType is a bit mask. Bit 2 writes a hex log and bit 1 a binary log, so a
                // value of 3 writes both.
                if ((_info.LogFileType & 2) == 2)
                {
                    LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(receivedData, _hashCode, FileType.HEX, _info.DriverType, "R", _info.LogFilePath));
                }

                if ((_info.LogFileType & 1) == 1)
                {
                    LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(receivedData, _hashCode, FileType.Binary, _info.DriverType, "R", _info.LogFilePath));
                }
            }

            // The chunk is queued before the next read is posted. Chunks therefore enter the input
            // queue in the order they arrived on the wire.
            SendForDefrag(receivedData);
            BeginReceive();
        }

        internal void BeginDoDefrag()
        {
            // Keeps one pending work item at most. Chunks queued while it runs are picked up
            // because DoDefrag reads the queue count again.
            if (isDefragPending) return;
            isDefragPending = true;
            ThreadPool.QueueUserWorkItem(wcbDoDefrag);
        }

        internal void DoAsyncDefrag(object state)
        {
            try
            {
                // Exceptions are swallowed, so isDefragPending is always cleared afterwards and
                // later BeginDoDefrag calls are not blocked.
                DoDefrag();
            }
            catch (Exception)
            {
            }
            this.isDefragPending = false;
        }

        internal void Enqueue(object message)
        {
            // The message is queued before any send is started, so a send chain that is already
            // running, or the one started here, finds it in the queue.
            _outQ.Enqueue(message);
            if (_info.DriverType == DriverType.Consumer)
            {
                // A consumer starts or joins the send chain itself, possibly sending on the
                // calling thread.
                OnOutQEnqueue();
                return;
            }

            // A provider asks the driver's sender thread to send, unless a send from this handler
            // is already in flight.
            if (m_isSendingBytes)
                return;
            EnqueSenderNotification();
        }

        internal void EnqueSenderNotification()
        {
            // Only providers are served by the driver's sender thread. For other driver types this
            // does nothing.
            if (_info.DriverType == DriverType.Provider)
            {
                _driver.m_SenderQueue.Enqueue(new Notification(this));
                _driver.m_SenderThreadEvent.Set();
            }
        }

        private void ShiftPriority(object msg)
        {
            MessageWrapper message = (MessageWrapper)msg;
            if (message == null && message.notifierCode == 0) return;
            switch (message.notifierCode)
            {
                case 1001:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A stop message sends its own payload synchronously, if one is set and the socket is
        /// connected, and does not join the batch. The handler then closes without a disconnect
        /// notice, because it passes 0. Returning true tells GetMultiPackedMessage to stop and
        /// return no batch.
        /// </summary>
        private bool StopMessage(MessageWrapper message)
        {
            if (message.messageType == FlagDefine.StopMessage)
            {
                if(message.message != null && _socket != null && _socket.Connected)
                {
                    byte[] fragmentMessage = FragmentMessage(message.message);
                    _socket.Send(fragmentMessage);
                }
                LogManager.Write(new LogField("SocketID =" + message.hashCode.ToString() + "|connection closed by Application", FileType.Application,false, _info.IPAddress + " : " + _info.Port.ToString()));
                this.DestroySocket(_socket, 0);
                ThresholdTimeCount = 0;
                ThresholdMessageCount = 0;
                VarianceTimeCount = 0;
                VarianceCount = 0;
                SameSecondVarianceCount = 0;
                VarianceSlotNo = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// With fragmentation off, the bytes are sent as they are. A provider with multi-pack on
        /// frames them with FragmentServerMessage. Every other case uses FragmentClientMessage.
        /// Each call holds a lock on the defragmentor object, so framing calls on it do not
        /// overlap.
        /// </summary>
        private byte[] FragmentMessage(byte[] message)
        {
            if (!_info.EnableFragmentation)
            {
                return message;
            }
            else
            {
                if (_info.DriverType == DriverType.Provider)
                {
                    if (_info.EnableMultiPack)
                    {
                        lock (_defragmentor)
                        {
                            return _defragmentor.FragmentServerMessage(message);
                        }
                    }
                    else
                    {
                        lock (_defragmentor)
                        {
                            return _defragmentor.FragmentClientMessage(message);
                        }
                    }
                }
                else
                {
                    lock (_defragmentor)
                    {
                        return _defragmentor.FragmentClientMessage(message);
                    }
                }
            }
        }
        internal class SocketObj
        {
            internal byte[] _SendBytes;

            internal SocketObj(byte[] Message)
            {
                this._SendBytes = Message;
            }
        }

        /// <summary>
        /// Guards the output queue while a batch is built, the test-and-set of m_isSendingBytes in
        /// OnOutQEnqueue and BeginSendCallback, and the clearing of the queue in teardown.
        /// </summary>
        private object m_Lock = new object();
        private void BeginSend(object state)
        {
            // The flag is set here too, so a send started through SendAsync or the driver's sender
            // thread is seen by Enqueue.
            m_isSendingBytes = true;
            byte[] packedBytes = GetMultiPackedMessage();
            // A null batch means the queue was empty or a stop message was handled. The flag is
            // cleared so the next Enqueue can start a send.
            if (packedBytes == null)
            {
                m_isSendingBytes = false;
                return;
            }
            // After teardown, the batch that was built is dropped and not written to the closed
            // socket.
            if (isSocketDistroyed)
            {
                return;
            }
            try
            {
                // BeginSendCallback receives the socket as state. It decides whether to keep the
                // chain going, so each BeginSend has exactly one callback that continues the
                // chain.
                _socket.BeginSend(packedBytes, 0, packedBytes.Length, 0, acbBeginSend, _socket);
                if (_info.ToLogBytes || _info.ToLogBytesSend)
                {
                    if ((_info.LogFileType & 2) == 2)
                    {
                        LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(packedBytes, _hashCode, FileType.HEX, _info.DriverType, "S", _info.LogFilePath));
                    }

                    if ((_info.LogFileType & 1) == 1)
                    {
                        LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(packedBytes, _hashCode, FileType.Binary, _info.DriverType, "S", _info.LogFilePath));
                    }
                }
            }
            catch (Exception exception)
            {
                LogManager.Write(new LogField(exception, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                // If the socket is still connected, a new batch is built from what remains in the
                // queue. Otherwise the handler is torn down.
                if (_socket != null && _socket.Connected)
                {
                    BeginSend(_socket);
                }
                else
                {
                    DestroySocket(_socket);
                }
            }
        }
        /// <summary>
        /// Joins queued frames into one buffer of at most Constants.MAX_BUFFER_SIZE bytes. For
        /// example, with a limit of 1000 and frames of 400, 500 and 300 bytes, 400 and 500 are
        /// joined. The 300-byte frame would bring the total to 1200, so it stays queued and a
        /// 900-byte array is returned. It returns null for an empty queue or when the first message
        /// is a stop message.
        /// </summary>
        internal byte[] GetMultiPackedMessage()
        {
            lock (m_Lock)
            {
                // The count is read under m_Lock, so it matches the queue for as long as the batch
                // is being built.
                msgCount = _outQ.Count;
                if (msgCount <= 0)
                {
                    return null;
                }

                byte[] tmpBuf = new byte[Constants.MAX_BUFFER_SIZE];

                int nTotal = 0;
                MessageWrapper messageObj = (MessageWrapper)_outQ.Dequeue();
                // CheckMessage runs before framing, so a login notice passing out through this
                // queue switches the handler to after-login throttling.
                CheckMessage(messageObj);
                if (StopMessage(messageObj))
                {
                    m_isSendingBytes = false;
                    return null;
                }
                byte[] framedMessage = FragmentMessage(messageObj.message);
                msgCount--;
                nTotal = framedMessage.Length;
                // A single frame that already fills the buffer, or the only queued message, is
                // returned as it is without copying.
                if (framedMessage.Length >= Constants.MAX_BUFFER_SIZE)
                {
                    return framedMessage;
                }
                else if (msgCount == 0)
                {
                    return framedMessage;
                }
                else
                {
                    Buffer.BlockCopy(framedMessage, 0, tmpBuf, 0, nTotal);
                    while (msgCount > 0)
                    {
                        // Peek leaves the message queued until it is known to fit, and a stop
                        // message ends the batch so the next call handles it on its own. A frame
                        // that does not fit has already been checked and framed here, and it is
                        // framed again on the next call.
                        messageObj = (MessageWrapper)_outQ.Peek();
                        if (messageObj.messageType == FlagDefine.StopMessage)
                        {
                            break;
                        }
                        else
                        {
                            CheckMessage(messageObj);
                            framedMessage = FragmentMessage(messageObj.message);
                            if (nTotal + framedMessage.Length > Constants.MAX_BUFFER_SIZE)
                            {
                                break;
                            }
                            Buffer.BlockCopy(framedMessage, 0, tmpBuf, nTotal, framedMessage.Length);
                            nTotal += framedMessage.Length;
                            _outQ.Dequeue();
                            msgCount--;
                        }
                    }
                    // The frames are copied into an array of exactly nTotal bytes, because
                    // BeginSend is given the array's full length.
                    byte[] actualMessageSent = new byte[nTotal];
                    Buffer.BlockCopy(tmpBuf, 0, actualMessageSent, 0, nTotal);
                    return actualMessageSent;
                }
            }
        }

        private void BeginSendCallback(IAsyncResult iAsyncResult)
        {
            // The socket comes from the async state, which is the socket that was current when the
            // send was posted.
            Socket socket = (Socket)iAsyncResult.AsyncState;
            if (socket.Connected)
            {
                try
                {
                    // EndSend is only called while the socket reports Connected. A send that ends
                    // on a disconnected socket is not finished here.
                    socket.EndSend(iAsyncResult);
                }
                catch (Exception exception)
                {
                    LogManager.Write(new LogField(exception, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));             
                    // The flag is cleared before the retry. BeginSend sets it again, and teardown
                    // does not need it.
                    m_isSendingBytes = false;
                    if (_socket != null && _socket.Connected)
                    {
                        BeginSend(_socket);
                    }
                    else
                    {
                        DestroySocket(_socket);
                    }
                    return;
                }
            }

            // On a server driver, the chain ends after each batch. If more messages are queued,
            // the driver's sender thread is asked to send again.
            if (_driver._isServerDriver)
            {
                m_isSendingBytes = false;
                if (_outQ.Count > 0)
                {
                    EnqueSenderNotification();
                }
            }
            else
            {
                // On a client, the empty check and the flag reset happen together under m_Lock. An
                // Enqueue that runs at the same moment either sees the flag still set and leaves
                // its message for this chain, or sees it cleared and starts a new chain. A queued
                // message is therefore picked up by a chain either way.
                lock (m_Lock)
                {
                    if (_outQ.Count == 0)
                    {
                        m_isSendingBytes = false;
                        return;
                    }
                }
                BeginSend(_socket);
            }
        }

        /// <summary>
        /// Closes the connection without a disconnect notice (3 is not 1) and resets all throttling
        /// counters.
        /// </summary>
        internal void Stop()
        {
            this.DestroySocket(_socket, 3);
            ThresholdTimeCount = 0;
            ThresholdMessageCount = 0;
            VarianceTimeCount = 0;
            VarianceCount = 0;
            SameSecondVarianceCount = 0;
            VarianceSlotNo = 0;
        }
        /// <summary>
        /// Set while a batch is being sent. Enqueue and SendAsync read it to avoid starting a
        /// second send.
        /// </summary>
        public bool m_isSendingBytes = false;
        /// <summary>
        /// Only meaningful inside GetMultiPackedMessage while m_Lock is held.
        /// </summary>
        int msgCount = 0;
        bool IsDefragInProcess = false;




        /// <summary>
        /// To defragmenting the bytes received
        /// </summary>
        internal void DoDefrag()
        {
            // Declared once for the whole call and passed by ref to every DefragMessage call.
            string errorString = "";
            // Only the items queued at the start are handled at first. When they run out, the
            // count is read again, so chunks that arrive while this runs are handled in the same
            // call.
            int nCnt = _inQ.Count;
            while (nCnt > 0)
            {
                object defragQMessage = _inQ.Dequeue();
                nCnt -= 1;

                // Null items are skipped, and they still count toward nCnt.
                if (defragQMessage == null)
                    continue;
                // Wrapped notices, such as the disconnect notice from DestroySocket, are forwarded
                // unchanged and in their queue order.
                if (defragQMessage is MessageWrapper)
                {
                    _toMainDriverQ.Enqueue(defragQMessage as MessageWrapper);
                    continue;
                }

                byte[] receivedChunk = (byte[])defragQMessage;
                // With fragmentation off, each received chunk becomes one message, however the
                // sender framed its data.
                if (!this._info.EnableFragmentation)
                {
                    MessageWrapper message = new MessageWrapper();
                    message.message = receivedChunk;
                    message.hashCode = this._hashCode;
                    message.userId = this._userId;
                    message.object1 = this.m_object1;
                    try
                    {
                        // RemoteEndPoint can throw on a closed socket. The message is then
                        // forwarded without an endpoint.
                        message.IpEndPoint = this._socket.RemoteEndPoint as IPEndPoint;
                    }
                    catch (Exception)
                    {
                    }
                    _toMainDriverQ.Enqueue(message);
                    continue;
                }
                
                // _globalBytes carries leftover bytes across calls, so a message split over
                // several reads is joined. errorString is declared outside the loop, so text set for
                // an earlier chunk stays in it.
                ArrayList defragmentedMessages = null;
                try
                {
                    defragmentedMessages = _defragmentor.DefragMessage(receivedChunk, ref this._globalBytes, ref errorString, this._info.EnableMultiPack);
                }
                catch (DriverException dex)
                {
                    dex.BytesMessage = receivedChunk;
                    dex.HashCode = this._hashCode;
                    LogManager.Write(new LogField(dex, FileType.Application, this._hashCode, receivedChunk, this._info.IPAddress + " : " + this._info.Port.ToString()));
                    if (onError != null)
                    {
                        onError(new ErrorObject(dex));
                    }
                    if (_info.ToDisconnectOnDefragError)
                    {
                        this.DestroySocket(this._socket, true);
                        break;
                    }
                    continue;
                }
                catch (Exception exception)
                {
                    LogManager.Write(new LogField(exception, FileType.Application, this._hashCode, receivedChunk, this._info.IPAddress + " : " + this._info.Port.ToString()));
                    if (onError != null)
                    {
                        onError(new ErrorObject(exception));
                    }
                    if (_info.ToDisconnectOnDefragError)
                    {
                        this.DestroySocket(this._socket, true);
                        break;
                    }
                    continue;
                }
                // An empty result with text in errorString disconnects the client. An empty result
                // without it only writes the bytes out and continues.
                if ((defragmentedMessages == null) || (defragmentedMessages.Count == 0))
                {
                    // The raw chunk is written out whenever no message could be taken from it.
                    DriverMethods.WriteBytes(receivedChunk, _hashCode);
                    if (errorString.Length > 0)
                    {
                        LogManager.Write(new LogField(new Exception(errorString), FileType.Application, this._hashCode, this._info.IPAddress + " : " + this._info.Port.ToString()));
                        if (onError != null) onError(new ErrorObject(new Exception(errorString)));
                        DestroySocket(this._socket, true);
                        return;
                    }
                }
                else
                {
                    // Logs the packet's message count only when before-login throttling type 1 and
                    // throttle logging are both on.
                    if (_info.ThrottlingType != -1 && _info.ThrottlingType == 1 && _info.Throttlinglog)
                    {
                        string strMsgCount = "";
                        strMsgCount = "Total No Of Messages in Packet: " + defragmentedMessages.Count.ToString() + " For SocketId: " + this._hashCode.ToString();
                        LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(strMsgCount, FileType.ThrottleLog, _info.IPAddress + " : " + _info.Port.ToString()));
                    }
                    // Each rebuilt message gets the handler id, current user id, m_object1 and
                    // endpoint, so the main driver can route it and reply.
                    foreach (byte[] singleMessage in defragmentedMessages)
                    {

                        MessageWrapper msg = new MessageWrapper();
                        msg.message = singleMessage;
                        msg.hashCode = this._hashCode;
                        msg.userId = this._userId;
                        msg.object1 = this.m_object1;
                        try
                        {
                            msg.IpEndPoint = this._socket.RemoteEndPoint as IPEndPoint;
                        }
                        catch (Exception)
                        {
                        }
                        bool IsThreshLimitExceeded = false;
                        // The throttling check runs once per message in the packet, and each run
                        // counts as one message. After login, it applies when
                        // ThrottlingTypeAfterLogin is 1. Before login, any ThrottlingType other
                        // than -1 logs a running count, and type 1 also applies the before-login
                        // check.
                        if (m_loggedIn)
                        {
                            if (_info.ThrottlingTypeAfterLogin != -1 && _info.ThrottlingTypeAfterLogin == 1)
                            {
                                if (defragmentedMessages.Count > 0)
                                    IsThreshLimitExceeded = ThrottlingFrMsgsAftrLogin(defragmentedMessages);
                            }
                        }
                        else
                        {
                            if (_info.ThrottlingType != -1)
                            {
                                string strThrotlingLog = "Messages received before LogOn :" + msgCountbfrLogOn + ", SocketId = " + this._hashCode;
                                LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(strThrotlingLog, FileType.ThrottleLog, _info.IPAddress + " : " + _info.Port.ToString()));
                                msgCountbfrLogOn += 1;
                                if (_info.ThrottlingType == 1 && defragmentedMessages.Count > 0)
                                    IsThreshLimitExceeded = ThrottlingFrMsgsBfrLogin(defragmentedMessages);
                            }
                        }
                        // A message that goes over the limit is not forwarded, and the check has
                        // already closed the connection. Messages in the packet that do not go
                        // over are still forwarded.
                        if (!IsThreshLimitExceeded)
                        {
                            _toMainDriverQ.Enqueue(msg);
                        }
                    }
                    // Chunks queued during this pass are handled before returning.
                    if (nCnt == 0)
                    {
                        nCnt = _inQ.Count;
                    }
                }

            }
        }

        internal void SendAsync()
        {
            // Unlike OnOutQEnqueue, this test-and-set is not under m_Lock. The send then runs on
            // the calling thread.
            if (m_isSendingBytes)
                return;
            m_isSendingBytes = true;
            this.BeginSend(_socket);
        }

        internal void BeginSendAsync()
        {
            // Runs BeginSend on the thread pool with the socket as state, which BeginSend ignores.
            // It does not check or set m_isSendingBytes first.
            ThreadPool.QueueUserWorkItem(wcbBeginSend, _socket);
        }

        private bool ThrottlingFrMsgsBfrLogin(ArrayList messages)
        {
            string strLog = "";
            // If the user already has an entry in the limits table, that user's per-second
            // threshold, cast to short, is written into _info.MaxNoOfMsgsAllowed before the check.
            // A missing key gives null from the indexer, and that null is only used after Contains
            // confirms the key.
            if (this._userId != String.Empty)
            {
                UserThrottlingLimits IndvUser = ConnectionInfo.HTUsersWithTHLimit[_userId] as UserThrottlingLimits;
                if (ConnectionInfo.HTUsersWithTHLimit.Contains(this._userId))
                {
                    this._info.MaxNoOfMsgsAllowed = (short)IndvUser.ThresholdPerSecond;
                }
            }
            if (this._info.ThrottlingType == 1)
            {
                // Milliseconds since AppStartDate. For example, 32,400,500 at half a second past
                // 09:00.
                long milliSeconds = (DateTime.Now.Ticks - AppStartDate) / 10000;
                long NewVarianceTimeCount = milliSeconds;
                // Inside the variance interval, which is VarianceTimeValue seconds long. For
                // example, with VarianceTimeValue 60 and VarianceTimeCount 32,400,000, any message
                // before 32,460,000 is inside it. From the initial -1, the first message is
                // normally outside, which opens the first interval.
                if (NewVarianceTimeCount < this.VarianceTimeCount + (this._info.VarianceTimeValue * 1000L))
                {
                    // Still inside the current second. With MaxNoOfMsgsAllowed 10, the 11th
                    // message of the second goes over. Only the first message over the limit in
                    // that second adds to VarianceCount.
                    if (milliSeconds < ThresholdTimeCount + 1000)
                    {
                        ThresholdMessageCount += 1;
                        if (ThresholdMessageCount > this._info.MaxNoOfMsgsAllowed)
                        {
                            if (SameSecondVarianceCount == 0)
                            {
                                VarianceCount += 1;
                                SameSecondVarianceCount = 1;
                            }
                            // Once VarianceAllowed seconds in this interval have gone over the
                            // limit, onError is raised, the client is dropped with a logged-off
                            // notice, and every counter is reset.
                            if (VarianceCount >= this._info.VarianceAllowed)
                            {
                                strLog = "ThrottlingExceptionMsgsBfrLogon- ThresholdTimeCount: " + this.ThresholdTimeCount.ToString() + " ThresholdMessageCount: " + this.ThresholdMessageCount.ToString() + ",Threshold Limit for user: " + this._info.MaxNoOfMsgsAllowed.ToString() +
                                  ",VarianceTimeCount: " + this.VarianceTimeCount.ToString() + ",VarianceCount: " + this.VarianceCount.ToString() + ",SameSecondVarianceCount: " + this.SameSecondVarianceCount.ToString() + ",NewThresholdTimeCount: " + milliSeconds.ToString() + ",For SocketId: " + this._hashCode.ToString();

                                if (onError != null)
                                {
                                    Exception exception = new Exception(strLog);
                                    onError(new ErrorObject(exception));
                                }
                                this.DestroySocket(this._socket, false);
                                if (_info.Throttlinglog)
                                {
                                    LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(strLog, FileType.ThrottleLog, _info.IPAddress + " : " + _info.Port.ToString()));
                                }
                                ThresholdTimeCount = 0;
                                ThresholdMessageCount = 0;
                                VarianceTimeCount = 0;
                                VarianceCount = 0;
                                SameSecondVarianceCount = 0;
                                VarianceSlotNo = 0;
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // A new one-second window starts with this message counted as 1, and the
                        // new second may add to VarianceCount again.
                        this.ThresholdTimeCount = milliSeconds;
                        this.ThresholdMessageCount = 1;
                        SameSecondVarianceCount = 0;
                    }

                }
                else
                {
                    // A new variance interval opens at this message, and the per-second and
                    // variance counters start again.
                    this.ThresholdTimeCount = milliSeconds;
                    this.ThresholdMessageCount = 1;
                    VarianceTimeCount = NewVarianceTimeCount;
                    VarianceCount = 0;
                    SameSecondVarianceCount = 0;

                    // Both counters were just set to 1, so this only fires when the allowed count
                    // is below 1.
                    if (ThresholdMessageCount > this._info.MaxNoOfMsgsAllowed)
                    {
                        strLog = "ThrottlingExceptionMsgsBfrLogon- ThresholdTimeCount: " + this.ThresholdTimeCount.ToString() + " ThresholdMessageCount: " + this.ThresholdMessageCount.ToString() + ",Threshold Limit for user: " + this._info.MaxNoOfMsgsAllowed.ToString() +
                                 ",VarianceTimeCount: " + this.VarianceTimeCount.ToString() + ",VarianceCount: " + this.VarianceCount.ToString() + ",SameSecondVarianceCount: " + this.SameSecondVarianceCount.ToString() + ",NewThresholdTimeCount: " + milliSeconds.ToString() + ",For SocketId: " + this._hashCode.ToString();

                        if (onError != null)
                        {
                            Exception exception = new Exception(strLog);
                            onError(new ErrorObject(exception));
                        }
                        this.DestroySocket(this._socket, false);
                        if (_info.Throttlinglog)
                        {
                            LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(strLog, FileType.ThrottleLog, _info.IPAddress + " : " + _info.Port.ToString()));
                        }
                        ThresholdTimeCount = 0;
                        ThresholdMessageCount = 0;
                        VarianceTimeCount = 0;
                        VarianceCount = 0;
                        SameSecondVarianceCount = 0;
                        VarianceSlotNo = 0;
                        return true;
                    }
                }
            }
            return false;
        }

        
        private bool ThrottlingFrMsgsAftrLogin(ArrayList messages)
        {
            int MaxMessageCount = 0;
            // Looked up only once, the first time a user id is set. A user with no entry in the
            // table is not throttled after login.
            if (userLimit == null)
            {
                userLimit = ConnectionInfo.HTUsersWithTHLimit[this._userId] as UserThrottlingLimits;
            }
            if (userLimit != null)
            {
                MaxMessageCount = userLimit.ThresholdPerSecond;
            }
            else
            {
                return false;
            }

            string strLog = "";
            long milliSeconds = (DateTime.Now.Ticks - AppStartDate) / 10000;
            long NewVarianceTimeCount = milliSeconds;
            // While VarianceTimeCount is -1, every call takes this branch, and the interval does
            // not roll over until a value is set.
            if (NewVarianceTimeCount < this.VarianceTimeCount + (this._info.VarianceTimeValue * 1000L) || VarianceTimeCount == -1)
            {
                m_TotalMessagesinVarianceTime++;
                if (milliSeconds < ThresholdTimeCount + 1000)
                {
                    ThresholdMessageCount += 1;
                    // Each message over the per-second limit is logged, not just the first. Only
                    // the first in each second adds to VarianceCount.
                    if (ThresholdMessageCount > MaxMessageCount)
                    {
                        if (SameSecondVarianceCount == 0)
                        {
                            VarianceCount += 1;
                            SameSecondVarianceCount = 1;
                        }
                        strLog = "ThrottlingLogAftrLogon- MiliSec: " + milliSeconds.ToString() + "ThresholdTimeCount: " + this.ThresholdTimeCount.ToString() + " ThresholdMessageCount: " + this.ThresholdMessageCount.ToString() + ",Threshold Limit for user: " + MaxMessageCount.ToString() +
                                    ",VarianceTimeCount: " + this.VarianceTimeCount.ToString() + ",VarianceCount: " + this.VarianceCount.ToString() + ",SameSecondVarianceCount: " + this.SameSecondVarianceCount.ToString() + ",NewThresholdTimeCount: " + milliSeconds.ToString() + ",For SocketId: " + this._hashCode.ToString() + ",For DealerId: " + this._userId;

                        if (_info.Throttlinglog)
                        {
                            LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(strLog, FileType.ThrottleLog, _info.IPAddress + " : " + _info.Port.ToString()));
                        }

                        // Enough over-limit seconds in the interval drops the client, with
                        // ThrottlingException as the notice type. The throttle log and the
                        // variance log then get the final counts before the counters are reset.
                        if (VarianceCount >= this._info.VarianceAllowed)
                        {
                            strLog = "ThrottlingExceptionMsgsAftrLogon- MiliSec: " + milliSeconds.ToString() + " ThresholdTimeCount: " + this.ThresholdTimeCount.ToString() + " ThresholdMessageCount: " + this.ThresholdMessageCount.ToString() + ",Threshold Limit for user: " + MaxMessageCount.ToString() +
                                  ",VarianceTimeCount: " + this.VarianceTimeCount.ToString() + ",VarianceCount: " + this.VarianceCount.ToString() + ",SameSecondVarianceCount: " + this.SameSecondVarianceCount.ToString() + ",NewThresholdTimeCount: " + milliSeconds.ToString() + ",For SocketId: " + this._hashCode.ToString() + ",For DealerId: " + this._userId;

                            if (onError != null)
                            {
                                Exception exception = new Exception(strLog);
                                onError(new ErrorObject(exception));
                            }
                            this.ThrottlingDisconnection(this._socket, FlagDefine.ThrottlingException);

                            if (_info.Throttlinglog)
                            {
                                LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(strLog, FileType.ThrottleLog, _info.IPAddress + " : " + _info.Port.ToString()));
                            }

                            if (_info.Throttlinglog)
                            {
                                strLog = VarianceSlotNo.ToString() + "," + VarianceCount.ToString() + "," + this._userId;
                                LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(strLog, FileType.VarianceLog, _info.IPAddress + " : " + _info.Port.ToString()));
                            }
                            ThresholdTimeCount = 0;
                            ThresholdMessageCount = 0;
                            VarianceTimeCount = 0;
                            m_TotalMessagesinVarianceTime = 1;
                            VarianceCount = 0;
                            SameSecondVarianceCount = 0;
                            VarianceSlotNo = 0;
                            return true;
                        }
                    }
                }
                else
                {
                    this.ThresholdTimeCount = milliSeconds;
                    this.ThresholdMessageCount = 1;
                    SameSecondVarianceCount = 0;
                }
                // This checks the total for the interval as well as the per-second rate. The
                // counter starts at 1 and rises with each message, so with ThresholdPerInterval
                // 500 the check fires once it reaches 501. The notice type is DuplicateSocket.
                if (m_TotalMessagesinVarianceTime > userLimit.ThresholdPerInterval)
                {
                    StringBuilder logStr = new StringBuilder(200);
                    logStr.Append("ThrottlingExceptionMsgsAftrLogon-  Reason - Messages Exceed ThresholdPerInterval MiliSec: ");
                    logStr.Append(milliSeconds.ToString());
                    logStr.Append(" ThresholdTimeCount: ");
                    logStr.Append(this.ThresholdTimeCount.ToString());
                    logStr.Append(" ThresholdMessageCount: " + this.ThresholdMessageCount.ToString());
                    logStr.Append(",Threshold Limit for user: " + MaxMessageCount.ToString());
                    logStr.Append(",VarianceTimeCount: ");
                    logStr.Append(this.VarianceTimeCount.ToString());
                    logStr.Append(",VarianceCount: ");
                    logStr.Append(this.VarianceCount.ToString());
                    logStr.Append(",SameSecondVarianceCount: ");
                    logStr.Append(this.SameSecondVarianceCount.ToString());
                    logStr.Append(",NewThresholdTimeCount: ");
                    logStr.Append(milliSeconds.ToString());
                    logStr.Append(",TotalMessagesInVarianceTime:");
                    logStr.Append(this.m_TotalMessagesinVarianceTime.ToString());
                    logStr.Append(",ThresholdPerInterval:");
                    logStr.Append(userLimit.ThresholdPerInterval);
                    logStr.Append(",For SocketId: ");
                    logStr.Append(this._hashCode.ToString());
                    logStr.Append(",For DealerId: ");
                    logStr.Append(this._userId);

                    strLog = logStr.ToString();
                    if (onError != null)
                    {
                        Exception exception = new Exception(strLog);
                        onError(new ErrorObject(exception));
                    }
                    this.ThrottlingDisconnection(this._socket, FlagDefine.DuplicateSocket);

                    if (_info.Throttlinglog)
                    {
                        LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(strLog, FileType.ThrottleLog, _info.IPAddress + " : " + _info.Port.ToString()));
                    }

                    ThresholdTimeCount = 0;
                    ThresholdMessageCount = 0;
                    VarianceTimeCount = 0;
                    m_TotalMessagesinVarianceTime = 1;
                    VarianceCount = 0;
                    SameSecondVarianceCount = 0;
                    VarianceSlotNo = 0;
                    return true;
                }
            }
            else
            {
                // The interval has ended. The slot number goes up, and the previous interval's
                // variance count is logged before the counters restart with this message.
                VarianceSlotNo += 1;
                if (_info.Throttlinglog)
                {
                    strLog = VarianceSlotNo.ToString() + "," + VarianceCount.ToString() + "," + this._userId;
                    LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(strLog, FileType.VarianceLog, _info.IPAddress + " : " + _info.Port.ToString()));
                }
                this.ThresholdTimeCount = milliSeconds;
                this.ThresholdMessageCount = 1;
                VarianceTimeCount = NewVarianceTimeCount;
                VarianceCount = 0;
                SameSecondVarianceCount = 0;
                m_TotalMessagesinVarianceTime = 1;
                // Counters were just reset to 1, so this only fires when the user's per-second
                // limit is below 1.
                if (ThresholdMessageCount > MaxMessageCount)
                {
                    strLog = "ThrottlingExceptionMsgsAftrLogon- MiliSec: " + milliSeconds.ToString() + " ThresholdTimeCount: " + this.ThresholdTimeCount.ToString() + " ThresholdMessageCount: " + this.ThresholdMessageCount.ToString() + ",Threshold Limit for user: " + MaxMessageCount.ToString() +
                                 ",VarianceTimeCount: " + this.VarianceTimeCount.ToString() + ",VarianceCount: " + this.VarianceCount.ToString() + ",SameSecondVarianceCount: " + this.SameSecondVarianceCount.ToString() + ",NewThresholdTimeCount: " + milliSeconds.ToString() + ",For SocketId: " + this._hashCode.ToString() + ",For DealerId: " + this._userId;

                    if (onError != null)
                    {
                        Exception exception = new Exception(strLog );
                        onError(new ErrorObject(exception));
                    }
                    this.ThrottlingDisconnection(this._socket, FlagDefine.ThrottlingException);

                    if (_info.Throttlinglog)
                    {
                        LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(strLog, FileType.ThrottleLog, _info.IPAddress + " : " + _info.Port.ToString()));
                    }
                    ThresholdTimeCount = 0;
                    ThresholdMessageCount = 0;
                    VarianceTimeCount = 0;
                    VarianceCount = 0;
                    SameSecondVarianceCount = 0;
                    VarianceSlotNo = 0;
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Sends every queued message one after another, on the calling thread. The first null
        /// wrapper or null payload ends the loop, and that item has already been taken off the
        /// queue. Failures are reported, but the connection is not closed.
        /// </summary>
        internal void SendSync()
        {
            try
            {
                while (_outQ.Count > 0)
                {
                    MessageWrapper message = (MessageWrapper)_outQ.Dequeue();
                    if (message == null)
                    {
                        return;
                    }
                    if (message.message == null)
                    {
                        return;
                    }
                    byte[] framedMessage = this.FragmentMessage(message.message);
                    _socket.Send(framedMessage);
                }
            }
            catch (Exception exception)
            {
                LogManager.Write(new LogField(exception, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                if (onError != null)
                {
                    ErrorObject errorObject = new ErrorObject(exception);
                    onError(errorObject);
                }
            }
        }

        /// <summary>
        /// Frames one message and sends it at once, without using the output queue or
        /// m_isSendingBytes. Only socket errors are caught here; other exceptions go to the caller.
        /// </summary>
        internal void SendSync(MessageWrapper message)
        {
            try
            {
                if (message == null || message.message == null)
                {
                    return;
                }
                byte[] framedMessage = this.FragmentMessage(message.message);
                _socket.Send(framedMessage);

                if (_info.ToLogBytes || _info.ToLogBytesSend)
                {
                    if ((_info.LogFileType & 2) == 2)
                    {
                        LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(framedMessage, _hashCode, FileType.HEX, _info.DriverType, "S", _info.LogFilePath));
                    }

                    if ((_info.LogFileType & 1) == 1)
                    {
                        LogManager.SocDriverToLogManagerQueue.Enqueue(new LogField(framedMessage, _hashCode, FileType.Binary, _info.DriverType, "S", _info.LogFilePath));
                    }
                }
            }
            catch (SocketException sockException)
            {
                LogManager.Write(new LogField(sockException, FileType.Application, _hashCode, _info.IPAddress + " : " + _info.Port.ToString()));
                // A send failure on a socket that still reports Connected is only reported. On a
                // disconnected socket, the handler is also torn down.
                if (_socket != null && _socket.Connected)
                { 
                     if (onError != null)
                        onError(new ErrorObject(sockException));
                }
                else
                {
                    if (onError != null)
                    {
                        onError(new ErrorObject(new Exception("Destroy Called in SendSync")));
                        onError(new ErrorObject(sockException));
                    }
                    DestroySocket(_socket);
                }               
            }
        }

        /// <summary>
        /// Sets the key for looking up per-user throttling limits. CheckMessage also changes it
        /// when a login notice is sent.
        /// </summary>
        public void SetUserId(string dealerId)
        {
            _userId = dealerId;
        }

        /// <summary>
        /// Runs on each outgoing message before framing, so outgoing traffic decides the login
        /// state. A login notice turns on after-login throttling, stops idle disconnection, and
        /// takes the message's user id.
        /// </summary>
        internal void CheckMessage(MessageWrapper message)
        {
            if (message.object1 != null)
            {
                m_object1 = message.object1;
            }
            if (message.notifierCode == Constants.CONST_LOGGEDIN_NOTIFIERCODE)
            {
                m_loggedIn = true;
                this._userId = message.userId;
            }
        }

        internal void SendForDefrag(object dataToSend)
        {
            // A consumer's enqueue event runs DoDefrag right away on this thread. A provider
            // instead posts a notification to the driver's defragmenter queue and signals its
            // event, and DoDefrag then runs on the driver's thread.
            _inQ.Enqueue(dataToSend);
            if (_info.DriverType == DriverType.Provider)
            {
                _driver.m_DfragmenterQueue.Enqueue(new Notification(this));
                _driver.m_DefragEvent.Set();
            }
        }
    }
}
