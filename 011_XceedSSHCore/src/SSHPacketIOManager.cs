/*
 * Moves SSH packets between the I/O streams and the rest of the library. A background read thread
 * pulls each packet through the chain of registered receivers, with this manager as the final link
 * that reads the ID and builds a payload of the mapped type. Each packet then goes to the
 * PacketReceived event, then to priority-ordered internal handlers, and, if none claims it, into a
 * queue that ReceivePayload searches by payload type. Sending runs the mirror chain of senders,
 * again ending with this manager writing the payload. DoConnect must come before any send or
 * receive, and DoDisconnect stops the thread, clears all registrations and wakes blocked
 * receivers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Xceed.SSH.Core
{

  /// <summary>
  /// Serves as its own payload factory and as the terminal receiver and sender of its own
  /// processing chains.
  /// </summary>
  public class SSHPacketIOManager : ISSHPacketPayloadFactory,
                                    ISSHPacketReceiver,
                                    ISSHPacketSender
  {
    #region Events

    /// <summary>
    /// Raised on the read thread for every packet before internal handlers run; returning true
    /// stops further dispatch and keeps the packet out of the queue. With several subscribers only
    /// the last one's return value counts, as for any multicast delegate.
    /// </summary>
    public event PacketReceivedDelegate PacketReceived;
    /// <summary>
    /// Raised just before a receiving call blocks on the queue event.
    /// </summary>
    public event WaitingForPacketsDelegate WaitingForPackets;

    #endregion

    #region Constructors

    public SSHPacketIOManager()
      : base()
    {
      // m_lock guards the connection flag and the read-thread exception; m_packetReceiveLock
      // guards the receiver list, payload map, handler list and received queue; m_packetSendLock
      // guards the sender list.
      m_lock = new Object();
      m_packetReceiveLock = new Object();
      m_packetSendLock = new Object();
      
      this.PacketReceiversInternal = new List<ISSHPacketReceiver>();
      this.PacketSendersInternal = new List<ISSHPacketSender>();
      this.PacketPayloadMapInternal = new Dictionary<byte, Type>();
      this.ReceivedPacketsInternal = new List<SSHPacket>();
      // Starts unsignaled. It is set whenever a packet is queued, the read thread fails or the
      // manager disconnects. ReceivePayload resets it only while holding the receive lock and
      // after finding nothing, so a packet queued afterwards sets it again and no wake-up is lost.
      this.ReceivedPacketsEventInternal = new ManualResetEvent(false);
      this.PacketHandlersInternal = new List<SSHPacketIOManager.PacketHandler>();
      this.PacketHandlerPriorityComparerInternal = new SSHPacketIOManager.PacketHandlerPriorityComparer();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Body of the background thread: receives and dispatches packets until ReceivePacket yields
    /// null or throws.
    /// </summary>
    private void ReadThread()
    {
      string message;

      try
      {
        SSHPacket packet;

        while ((packet = this.ReceivePacket()) != null)
        {
          this.OnPacketReceived(packet);
        }
      }
      catch (ThreadAbortException)
      {
        // DoDisconnect aborts this thread, so the abort is only traced and is not stored as a read
        // failure.
        this.TraceWriterInternal.WriteLine("SSHPacketIOManager.ReadThread() is being aborted");
      }
      catch (Exception ex)
      {
        lock (m_lock)
        {
          // Stored so that the next VerifyConnection on any thread throws SSHDisconnectedException
          // wrapping this exception.
          m_readThreadException = ex;
        }

        message = String.Format("-->{0}: {1}\r\n{2}",
                                ex.GetType().Name,
                                ex.Message,
                                ex.StackTrace);

        this.TraceWriterInternal.WriteLine(message);

        // Walks the inner-exception chain so every nested cause reaches the trace.
        ex = ex.InnerException;

        while (ex != null)
        {
          message = String.Format("-->Inner exception: {0}: {1}\r\n{2}",
                                  ex.GetType().Name,
                                  ex.Message,
                                  ex.StackTrace);

          this.TraceWriterInternal.WriteLine(message);
          
          ex = ex.InnerException;
        }

        // Be sure that if we get an exception, anybody waiting for packets gets
        // unblocked, and they can verify the virtual connection state to be sure.
        this.ReceivedPacketsEventInternal.Set();
      }
    }

    /// <summary>
    /// Starts the receiver chain. The wrapper enumerator yields each registered receiver and then
    /// this manager, so with no receivers the first MoveNext already lands on this manager. Each
    /// link passes control on through the same enumerator, and the packet comes back through the
    /// ref parameter.
    /// </summary>
    protected SSHPacket ReceivePacket()
    {
      int packetLength = 0;
      PacketProcessorEnumerator<ISSHPacketReceiver> enumerator =
        new PacketProcessorEnumerator<ISSHPacketReceiver>(this.PacketReceiversInternal.GetEnumerator(),
                                                          this);

      enumerator.MoveNext();

      ISSHPacketReceiver receiver = enumerator.Current;
      Stream stream = this.IOManagerInternal.InputStream;
      SSHPacket packet = null;
      int count = 0;

      receiver.ReadPacket(enumerator,
                          stream,
                          ref count,
                          ref packet,
                          ref packetLength);

      // Stays null if no link assigns a packet, and a null result ends the read loop.
      return packet;
    }

    /// <summary>
    /// Dispatch order is the user event, then internal handlers by ascending priority value, then
    /// the queue; returns whether anything claimed the packet.
    /// </summary>
    protected bool OnPacketReceived(SSHPacket packet)
    {
      bool handled = false;
      byte packetID = packet.OpaquePayload.ID;

      this.TracePacketReceived(packet, packetID);

      // User callbacks..
      if ((handled == false)
        && (this.PacketReceived != null))
      {
        this.TraceWriterInternal.WriteLine("...given to PacketReceived event.");

        handled = this.PacketReceived(packet);
      }

      // Internal handlers...
      if (handled == false)
      {
        SSHPacketIOManager.PacketHandler[] internalPacketHandlers;
        bool match;

        lock (m_packetReceiveLock)
        {
          // Iterates over a snapshot so handlers can add or remove handlers during dispatch, and
          // the lock is not held while handler code runs.
          internalPacketHandlers = this.PacketHandlersInternal.ToArray();
        }

        foreach (SSHPacketIOManager.PacketHandler packetHandler in internalPacketHandlers)
        {
          if (packetHandler.IsMask == true)
          {
            // A mask match means every set bit of the ID is also set in the mask. For example,
            // mask 0x5F and ID 0x50 give 0x50 & 0x5F = 0x50, a match, while ID 0x60 gives 0x40, no
            // match. The constructor leaves IsMask false, so this path applies only when a caller
            // sets the field.
            match = (packetHandler.IDMask & packetID) == packetID;
          }
          else
          {
            match = (packetHandler.IDMask == packetID);
          }

          if (match == true)
          {
            this.TraceWriterInternal.WriteLine("...given to handler " + packetHandler.HandlerMethod.Method.ToString());

            // The first matching handler that returns true stops the loop; a handler returning
            // false lets later, lower-priority handlers also see the packet.
            if (handled = packetHandler.HandlerMethod(packet))
              break;
          }
        }
      }

      // Already handled?
      if (handled == false)
      {
        this.TraceWriterInternal.WriteLine("...added to received packet list");

        // Adding and signalling under the same lock that ReceivePayload uses to search and reset
        // keeps the event consistent with the queue contents.
        lock (m_packetReceiveLock)
        {
          this.ReceivedPacketsInternal.Add(packet);
          this.ReceivedPacketsEventInternal.Set();
        }
      }

      return handled;
    }

    #endregion Private Methods

    #region Internal Methods

    /// <summary>
    /// Hook for subclasses that handle the leading ID byte differently; the default reads one byte
    /// and adds one to count.
    /// </summary>
    protected virtual byte ReadActualID(Stream stream,
                                        ref int count)
    {
      byte id = SSHByte.Read(stream,
                             ref count);

      return id;
    }

    /// <summary>
    /// Wakes any ReceivePayload wait so it rescans the queue and rechecks the connection.
    /// </summary>
    public void SignalPacketReception()
    {
      this.ReceivedPacketsEventInternal.Set();
    }

    /// <summary>
    /// Lets a subclass inspect or replace each packet right after creation, before its payload is
    /// read.
    /// </summary>
    protected virtual SSHPacket OnSSHPacketCreated(SSHPacket packet)
    {
      return packet;
    }

    /// <summary>
    /// Raises WaitingForPackets; ReceivePayload calls it before each blocking wait.
    /// </summary>
    protected virtual bool OnWaitingForPackets()
    {
      bool shouldDisconnect = true;

      if (this.WaitingForPackets != null)
      {
        this.WaitingForPackets();
      }

      return shouldDisconnect;
    }

    protected virtual void TracePacketReceived(SSHPacket packet, byte id)
    {
      this.TraceWriterInternal.WriteLine("...SSHPacketIOManager: SSH Packet Received: {0}...", (SSHConstants.PacketID)id);
    }

    /// <summary>
    /// Terminal link of the receive chain. It reads the ID, maps it to a payload type through the
    /// payload map, creates the packet and lets the payload read the rest from the stream. An
    /// unmapped ID still yields a packet, with an UnknownPayload, so the read loop keeps going.
    /// After this link the wrapper enumerator is exhausted, so the closing MoveNext normally
    /// returns false.
    /// </summary>
    void ISSHPacketReceiver.ReadPacket(IEnumerator<ISSHPacketReceiver> enumerator,
                                       Stream stream,
                                       ref int packetLength,
                                       ref SSHPacket packet,
                                       ref int count)
    {
      byte actualID = this.ReadActualID(stream,
                                        ref count);

      Type payloadType = ((ISSHPacketPayloadFactory)this).Map(actualID);

      if (payloadType == null)
        payloadType = typeof(UnknownPayload);

      packet = SSHPacket.Create(payloadType);
      packet = this.OnSSHPacketCreated(packet);

      SSHPacketPayload payload = packet.OpaquePayload;

      payload.SetPacketLength(packetLength);
      payload.Read(stream, actualID, ref count);

      if (enumerator.MoveNext() == true)
      {
        ISSHPacketReceiver receiver = enumerator.Current;
        receiver.ReadPacket(enumerator, stream, ref packetLength, ref packet, ref count);
      }
    }

    /// <summary>
    /// Terminal link of the send chain: writes the payload and adds its bytes to count. A null
    /// packet or payload writes nothing but still passes control on.
    /// </summary>
    void ISSHPacketSender.WritePacket(IEnumerator<ISSHPacketSender> enumerator,
                                      Stream stream,
                                      SSHPacket packet,
                                      ref int count)
    {
      if ((packet != null) && (packet.OpaquePayload != null))
      {
        packet.OpaquePayload.Write(stream,
                                   ref count);
      }

      if (enumerator.MoveNext() == true)
      {
        ISSHPacketSender sender = enumerator.Current;
        sender.WritePacket(enumerator, stream, packet, ref count);
      }
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Throws SSHDisconnectedException if the manager is not connected or the read thread has
    /// failed; the disconnected message wins when both hold. Both values are read under one lock so
    /// they form a consistent pair.
    /// </summary>
    protected void VerifyConnection()
    {
      bool connected;
      Exception exception;

      lock (m_lock)
      {
        connected = this.ConnectedInternal;
        exception = m_readThreadException;
      }

      if (connected == false)
      {
        throw new SSHDisconnectedException("{0} is in the disconnected state.",
                                           this.GetType().Name);
      }
      else if (exception != null)
      {
        throw new SSHDisconnectedException(exception,
                                           "{0} has been disconnected from an exception in the read thread. See the inner exception for details.",
                                           this.GetType().Name);
      }
    }


    #endregion

    #region ConnectedInternal Property

    /// <summary>
    /// Volatile, and also read and written under m_lock so it changes together with the read-thread
    /// exception.
    /// </summary>
    private volatile bool ConnectedInternal;
    private Object m_lock;
    private Object m_packetReceiveLock;
    private Object m_packetSendLock;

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

    #region IOManagerInternal Property

    /// <summary>
    /// Supplies the input and output streams for the receive and send chains; null before DoConnect
    /// and after DoDisconnect.
    /// </summary>
    protected SSHIOManager IOManagerInternal;

    #endregion

    #region ProtocolManagerInternal Property

    protected SSHProtocolManager ProtocolManagerInternal;

    #endregion

    #region TraceWriterInternal Property

    protected ISSHTraceWriter TraceWriterInternal;

    #endregion

    #region PacketStreamInternal Property

    protected Stream PacketSenderStreamInternal;
    protected Stream PacketReceiverStreamInternal;

    #endregion

    #region PacketSendersInternal Property

    protected List<ISSHPacketSender> PacketSendersInternal;

    /// <summary>
    /// Senders run in the order they were added, ahead of this manager writing the payload.
    /// </summary>
    public void AddPacketSender(ISSHPacketSender sender)
    {
      lock (m_packetSendLock)
      {
        this.PacketSendersInternal.Add(sender);
      }
    }

    #endregion

    #region PacketReceiversInternal Property

    protected List<ISSHPacketReceiver> PacketReceiversInternal;

    /// <summary>
    /// Receivers run in the order they were added, ahead of this manager's own read of the payload.
    /// </summary>
    public void AddPacketReceiver(ISSHPacketReceiver receiver)
    {
      lock (m_packetReceiveLock)
      {
        this.PacketReceiversInternal.Add(receiver);
      }
    }

    #endregion

    #region BufferSizeInternal Property

    protected int BufferSizeInternal;

    #endregion

    #region PacketPayloadMapInternal Property

    protected Dictionary<byte, Type> PacketPayloadMapInternal;

    /// <summary>
    /// Maps the type with no handler, so packets with this ID go only to the event and the queue.
    /// </summary>
    public void AddPacketPayloadType<PayloadType>(byte id) where PayloadType : SSHPacketPayload
    {
      this.AddPacketPayloadType<PayloadType>(id, null, PacketHandlerPriorityNormal);
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if the ID is already mapped, and then no handler is
    /// added. The map entry and the handler are added under separate lock acquisitions, and a null
    /// handler only maps the type.
    /// </summary>
    public void AddPacketPayloadType<PayloadType>(byte id,
                                                  PacketHandlerDelegate packetHandler,
                                                  byte priority) where PayloadType : SSHPacketPayload
    {
      Type payloadType = typeof(PayloadType);

      lock (m_packetReceiveLock)
      {
        this.PacketPayloadMapInternal.Add(id, payloadType);
      }

      this.AddPacketHandler(id, packetHandler, priority);
    }

    /// <summary>
    /// Unmapped IDs are ignored. Handlers registered for these IDs stay in place, and later packets
    /// with these IDs are read as UnknownPayload.
    /// </summary>
    public void RemovePacketPayloadTypes(params byte[] ids)
    {
      lock (m_packetReceiveLock)
      {
        foreach (byte i in ids)
        {
          this.PacketPayloadMapInternal.Remove(i);
        }
      }
    }

    #endregion

    #region Packet Handler Logic

    /// <summary>
    /// Handler entry matched against packet IDs; Priority orders dispatch, with lower values first.
    /// </summary>
    public struct PacketHandler
    {
      public PacketHandler(byte idMask, byte priority, PacketHandlerDelegate handlerMethod)
      {
        this.IDMask = idMask;
        this.IsMask = false;
        this.Priority = priority;
        this.HandlerMethod = handlerMethod;
      }

      public byte IDMask;
      public bool IsMask;
      public byte Priority;
      public PacketHandlerDelegate HandlerMethod;
    }

    public class PacketHandlerPriorityComparer : IComparer<PacketHandler>
    {
      #region IComparer<PacketHandler> Members

      public int Compare(PacketHandler x, PacketHandler y)
      {
        // Bytes widen to int, so the difference lies in -255..255 and cannot overflow. For
        // example, High (1) minus Normal (5) is -4, so High sorts first.
        int result = x.Priority - y.Priority;
        return result;
      }

      #endregion
    }

    /// <summary>
    /// Lower values run earlier, so High (1) handlers see a packet before Normal (5) and Low (10)
    /// handlers.
    /// </summary>
    public const byte PacketHandlerPriorityLow = 10;
    public const byte PacketHandlerPriorityNormal = 5;
    public const byte PacketHandlerPriorityHigh = 1;

    public const byte PacketHandlerTypePreFilter = 1;
    public const byte PacketHandlerTypeHandler = 5;
    public const byte PacketHandlerTypePostFilter = 10;

    public const byte UnknownPacketID = 0;

    protected List<PacketHandler> PacketHandlersInternal;
    protected PacketHandlerPriorityComparer PacketHandlerPriorityComparerInternal;

    /// <summary>
    /// A null delegate is ignored rather than stored, so dispatch never calls a null handler.
    /// </summary>
    public void AddPacketHandler(byte idMask, PacketHandlerDelegate packetHandler, byte priority)
    {
      if (packetHandler == null)
        return;

      PacketHandler handler;

      lock (m_packetReceiveLock)
      {
        handler = new PacketHandler(idMask, priority, packetHandler);
        this.AddPacketHandler(handler);
      }
    }

    public void AddPacketHandler(PacketHandler handler)
    {
      int index;

      lock (m_packetReceiveLock)
      {
        // Keeps the list sorted by priority. A negative result is the bitwise complement of the
        // insertion point; for example, priorities [1, 10] and a new 5 give ~1, which becomes
        // index 1. When an equal priority is already present, the new handler goes before one of
        // the equals, so same-priority handlers do not necessarily run in the order they were
        // added.
        index = this.PacketHandlersInternal.BinarySearch(handler, this.PacketHandlerPriorityComparerInternal);

        if (index < 0)
          index = ~index;

        this.PacketHandlersInternal.Insert(index, handler);
      }
    }

    public void AddPacketHandlers(IEnumerable<PacketHandler> handlers)
    {
      if (handlers == null)
        return;

      // The monitor is reentrant, so each nested AddPacketHandler re-takes this lock and the whole
      // batch is inserted without interleaving.
      lock (m_packetReceiveLock)
      {
        foreach (PacketHandler handler in handlers)
        {
          this.AddPacketHandler(handler);
        }
      }
    }

    /// <summary>
    /// Removes only the first entry for each delegate, so a delegate registered twice must be
    /// passed twice; delegates not found are ignored.
    /// </summary>
    public void RemovePacketHandlers(params PacketHandlerDelegate[] packetHandlers)
    {
      int localIndex;

      lock (m_packetReceiveLock)
      {
        foreach (PacketHandlerDelegate packetHandler in packetHandlers)
        {
          localIndex = this.PacketHandlersInternal.FindIndex(delegate (PacketHandler _handler)
          {
            return _handler.HandlerMethod.Equals(packetHandler);
          });

          if (localIndex >= 0)
            this.PacketHandlersInternal.RemoveAt(localIndex);
        }
      }
    }

    #endregion

    #region ReceivedPacketInternal Property

    protected List<SSHPacket> ReceivedPacketsInternal;
    protected ManualResetEvent ReceivedPacketsEventInternal;
    private Thread m_readThread;
    private Exception m_readThreadException;

    #endregion

    #region Virtual Methods

    /// <summary>
    /// Blocking convenience form; the as-cast yields null only when no payload comes back, which
    /// happens in the non-waiting overload.
    /// </summary>
    public virtual PayloadType ReceivePayload<PayloadType>() where PayloadType : SSHPacketPayload, new()
    {
      SSHPacketPayload payload = this.ReceivePayload(null,
                                                     true,
                                                     typeof(PayloadType));

      PayloadType typedPayload = payload as PayloadType;
      return typedPayload;
    }

    public virtual PayloadType ReceivePayload<PayloadType>(bool wait) where PayloadType : SSHPacketPayload, new()
    {
      SSHPacketPayload payload = this.ReceivePayload(null,
                                                     wait,
                                                     typeof(PayloadType));

      PayloadType typedPayload = payload as PayloadType;
      return typedPayload;
    }

    public virtual SSHPacketPayload ReceivePayload(params Type[] payloadTypes)
    {
      return this.ReceivePayload(null,
                                 true,
                                 payloadTypes);
    }

    public virtual SSHPacketPayload ReceivePayload(Predicate<SSHPacketPayload> match,
                                                   params Type[] payloadTypes)
    {
      return this.ReceivePayload(match,
                                 true,
                                 payloadTypes);
    }

    /// <summary>
    /// Core receive loop. On each pass it checks the connection, then takes the first queued packet
    /// whose payload type exactly equals one of payloadTypes (subclasses do not match) and
    /// satisfies match. If none is found, it waits on the queue event. With wait false the loop
    /// runs once and returns null when nothing matches, and an empty payloadTypes never matches.
    /// </summary>
    public virtual SSHPacketPayload ReceivePayload(Predicate<SSHPacketPayload> match,
                                                   bool wait,
                                                   params Type[] payloadTypes)
    {
      SSHPacket packet = null;
      SSHPacketPayload payload = null;
      // Read once, so every wait in the loop gets the full timeout rather than sharing one
      // deadline.
      int timeout = this.ConnectionManagerInternal.ReceivePayloadTimeout;

      do
      {
        this.VerifyConnection();

        int typeCount = payloadTypes.Length;
        // The type names are built only for the trace and the timeout message.
        StringBuilder sb = new StringBuilder();

        foreach (Type payloadType in payloadTypes)
        {
          if (sb.Length > 0)
            sb.Append(", ");

          sb.Append(payloadType.Name);
        }

        string payloadTypeNames = sb.ToString();

        this.TraceWriterInternal.WriteLine("{2}.ReceivePayload() waiting for {0} packet type(s): {1}...",
                                           typeCount,
                                           payloadTypeNames,
                                           this.GetType().Name);

        lock (m_packetReceiveLock)
        {
          // The predicate stores the matching payload in the outer variable as a side effect, so
          // payload is set exactly when FindIndex returns an index.
          int localIndex =
            this.ReceivedPacketsInternal.FindIndex(delegate (SSHPacket _packet)
            {
              for (int i = 0; i < typeCount; ++i)
              {
                if (payloadTypes[i].Equals(_packet.OpaquePayload.GetType()) == true)
                {
                  bool matchResult = true;

                  if (match != null)
                    matchResult = match(_packet.OpaquePayload);

                  if (matchResult == true)
                  {
                    payload = _packet.OpaquePayload;
                    break;
                  }
                }
              }

              return payload != null;
            });

          if (localIndex >= 0)
          {
            packet = this.ReceivedPacketsInternal[localIndex] as SSHPacket;
            this.ReceivedPacketsInternal.RemoveAt(localIndex);
          }

          // Resetting only under the lock and only when nothing matched means a packet queued
          // after the scan sets the event again before the wait.
          if (packet == null)
            this.ReceivedPacketsEventInternal.Reset();
        }

        if (packet != null)
        {
          SSHPacketPayload packetPayload = packet.OpaquePayload;

          this.TraceWriterInternal.WriteLine("   ...SSHPacketIOManager.ReceivePayload() takes packet {0}",
                                             packetPayload != null ? packetPayload.GetType().Name : "**NULL PAYLOAD**");

          break;
        }

        if (wait == true)
        {
          this.OnWaitingForPackets();

          // A wake-up does not mean a matching packet arrived; the loop rescans. After a
          // disconnect or a read-thread failure, VerifyConnection on the next pass throws. If the
          // event stays unset for the whole timeout, SSHTimeoutException is thrown.
          bool signaled = this.ReceivedPacketsEventInternal.WaitOne(timeout);

          if (signaled == false)
            throw new SSHTimeoutException(timeout,
                                          "ReceivePayload()",
                                          payloadTypeNames);
        }
      } while (wait == true);

      return payload;
    }

    public virtual int SendPayload(SSHPacketPayload payload)
    {
      SSHPacket packet = SSHPacket.Create(payload);
      return this.SendPacket(packet);
    }

    /// <summary>
    /// Runs the sender chain on the output stream and returns the total bytes the links add to
    /// count. If the manager is disconnected or the read thread has failed, it throws before
    /// writing.
    /// </summary>
    public virtual int SendPacket(SSHPacket packet)
    {
      this.VerifyConnection();

      int count = 0;
      PacketProcessorEnumerator<ISSHPacketSender> enumerator =
        new PacketProcessorEnumerator<ISSHPacketSender>(this.PacketSendersInternal.GetEnumerator(),
                                                        this);

      // With no registered senders this MoveNext lands on this manager, which writes the payload
      // directly.
      enumerator.MoveNext();

      ISSHPacketSender sender = enumerator.Current;
      Stream stream = this.IOManagerInternal.OutputStream;

      this.TraceWriterInternal.WriteLine("SSHPacketIOManager.SendPacket(): {0}",
                                         (SSHConstants.PacketID)packet.OpaquePayload.ID);

      sender.WritePacket(enumerator, stream, packet, ref count);

      return count;
    }

    public virtual int SendPacket(SSHPacketPayload payload)
    {
      return this.SendPayload(payload);
    }

    #endregion

    #region Packet Construction Enumerators

    // Used to handle the null structure end.
    public class PacketProcessorEnumerator<T> : IEnumerator<T>
    {
      /// <summary>
      /// defaultReceiver is yielded as one extra item after the wrapped sequence; a null enumerator
      /// yields only that item.
      /// </summary>
      public PacketProcessorEnumerator(IEnumerator<T> enumerator, T defaultReceiver)
      {
        this.m_enumerator = enumerator;
        this.m_defaultReceiver = defaultReceiver;
      }

      #region IEnumerator<T> Members

      public T Current
      {
        get
        {
          if (this.m_useDefault == false)
            return this.m_enumerator.Current;
          else
            return this.m_defaultReceiver;
        }
      }

      #endregion

      #region IDisposable Members

      public void Dispose()
      {
        this.m_enumerator.Dispose();
      }

      #endregion
      #region IEnumerator Members

      object System.Collections.IEnumerator.Current
      {
        get { return this.Current; }
      }

      /// <summary>
      /// Trace for [A, B] with default D: true (A), true (B), then the inner sequence ends while
      /// m_useDefault is false, so it returns true with Current D; every later call returns false.
      /// </summary>
      public bool MoveNext()
      {
        bool result = (this.m_enumerator != null) && (this.m_enumerator.MoveNext());

        // m_useDefault will always wind up as true after the last call to MoveNext().
        if (result == false)
        {
          result = !this.m_useDefault;
          this.m_useDefault = true;
        }

        return result;
      }

      /// <summary>
      /// Clearing the flag lets the default item be yielded again after the inner sequence.
      /// </summary>
      public void Reset()
      {
        if (this.m_enumerator != null)
          this.m_enumerator.Reset();

        this.m_useDefault = false;
      }

      #endregion

      IEnumerator<T> m_enumerator;
      T m_defaultReceiver;
      bool m_useDefault;
    }

    public static ISSHPacketSender GetNextPacketSender(IEnumerator<ISSHPacketSender> enumerator)
    {
      return SSHPacketIOManager.GetNextPacketProcessor<ISSHPacketSender>(enumerator);
    }

    public static ISSHPacketReceiver GetNextPacketReceiver(IEnumerator<ISSHPacketReceiver> enumerator)
    {
      return SSHPacketIOManager.GetNextPacketProcessor<ISSHPacketReceiver>(enumerator);
    }

    /// <summary>
    /// Returns default(T), which is null for these interface types, once the chain is exhausted; a
    /// receiver or sender can use it to reach its successor.
    /// </summary>
    public static T GetNextPacketProcessor<T>(IEnumerator<T> enumerator)
    {
      T processor = default(T);

      if (enumerator.MoveNext() == true)
      {
        processor = enumerator.Current;
      }

      return processor;
    }

    #endregion

    #region ISSHPacketPayloadFactory Members

    /// <summary>
    /// Returns null for an unmapped ID; otherwise it creates an instance of the mapped type.
    /// </summary>
    SSHPacketPayload ISSHPacketPayloadFactory.Create(byte payloadID)
    {
      return SSHPacketIOManager.DefaultSSHPacketPayloadFactoryCreate(payloadID,
                                                                     this.PacketPayloadMapInternal,
                                                                     this.m_packetReceiveLock);
    }

    Type ISSHPacketPayloadFactory.Map(byte payloadID)
    {
      return SSHPacketIOManager.DefaultSSHPacketPayloadFactoryMap(payloadID,
                                                                  this.PacketPayloadMapInternal,
                                                                  this.m_packetReceiveLock);
    }

    #endregion

    #region DoConnect/DoDisconnect Methods

    /// <summary>
    /// Does nothing if already connected. It stores the collaborators and starts the read thread
    /// once, if an I/O manager is given and no thread exists. The connected flag is set last, so
    /// VerifyConnection keeps failing until setup is done.
    /// </summary>
    public virtual void DoConnect(SSHConnectionManager connectionManager,
                                  SSHIOManager ioManager,
                                  SSHProtocolManager protocolManager)
    {
      bool connectInternal;

      lock (m_lock)
      {
        connectInternal = !this.ConnectedInternal;
      }

      if (connectInternal == true)
      {
        this.ConnectionManagerInternal = connectionManager;
        this.IOManagerInternal = ioManager;
        this.ProtocolManagerInternal = protocolManager;
        // connectionManager must be non-null; its TraceWriter is used by every trace call,
        // including those on the read thread.
        this.TraceWriterInternal = connectionManager.TraceWriter;

        if((m_readThread == null)
          && (ioManager != null))
        {
          m_readThread = new Thread(new ThreadStart(this.ReadThread));
          m_readThread.Name = "SSHPacketIOManager";
          // Cleared before the thread starts, so a failure stored by an earlier read thread no
          // longer fails VerifyConnection.
          m_readThreadException = null;
          m_readThread.Start();
        }

        // Set this last after everything is setup...
        lock (m_lock)
        {
          this.ConnectedInternal = true;
        }
      }
    }

    /// <summary>
    /// Only the caller that flips the flag from true to false does the teardown, so repeated calls
    /// do nothing.
    /// </summary>
    public virtual void DoDisconnect()
    {
      bool disconnectInternal;

      lock (m_lock)
      {
        disconnectInternal = this.ConnectedInternal;

        if(disconnectInternal == true)
        {
          this.ConnectedInternal = false;
        }
      }

      if (disconnectInternal == true)
      {
        if (m_readThread != null)
        {
          // Abort raises ThreadAbortException in ReadThread, and Join waits for the thread to end
          // before the shared lists are cleared.
          m_readThread.Abort();
          m_readThread.Join();
          m_readThread = null;
        }

        // Drops all receivers, senders, handlers and payload types, so a later DoConnect starts
        // with none and they must be registered again.
        this.ReceivedPacketsInternal.Clear();
        this.PacketReceiversInternal.Clear();
        this.PacketSendersInternal.Clear();
        this.PacketHandlersInternal.Clear();
        this.PacketPayloadMapInternal.Clear();
        this.IOManagerInternal = null;
        this.ProtocolManagerInternal = null;
        // Releases any ReceivePayload wait; its next VerifyConnection then throws
        // SSHDisconnectedException.
        this.ReceivedPacketsEventInternal.Set();
      }
    }
    #endregion

    #region Static Methods

    /// <summary>
    /// Only the lookup is locked, and the instance is created outside the lock.
    /// Activator.CreateInstance throws if the mapped type has no public parameterless constructor.
    /// </summary>
    public static SSHPacketPayload DefaultSSHPacketPayloadFactoryCreate(byte payloadID,
                                                                        IDictionary<byte, Type> map,
                                                                        object synchronizingObject)
    {
      SSHPacketPayload payload;
      Type payloadType;
      bool found;

      lock (synchronizingObject)
      {
        found = map.TryGetValue(payloadID, out payloadType);
      }

      if (found)
      {
        payload = (SSHPacketPayload)Activator.CreateInstance(payloadType);
      }
      else
      {
        payload = null;
      }

      return payload;
    }

    /// <summary>
    /// Returns null for an unmapped ID, which ReadPacket turns into an UnknownPayload.
    /// </summary>
    public static Type DefaultSSHPacketPayloadFactoryMap(byte payloadID,
                                                         IDictionary<byte, Type> map,
                                                         object synchronizingObject)
    {
      Type payloadType = null;

      lock (synchronizingObject)
      {
        map.TryGetValue(payloadID, out payloadType);
      }

      return payloadType;
    }

    #endregion
  }

}
