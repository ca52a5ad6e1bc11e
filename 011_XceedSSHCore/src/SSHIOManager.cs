/*
 * Bridges an ISSHIOProvider to the rest of the SSH core. DoConnect connects the provider, creates
 * fresh read and write streams and starts a background thread that pulls bytes from the provider's
 * input stream. Each received chunk is queued in ReadStream and then raised through DataReceived
 * on that thread, and readers block in ReadStream.Read until a chunk is queued. Writes go to the
 * provider's output stream under the send lock. DoDisconnect flags the abort, disconnects the
 * provider, aborts and joins the thread, then closes both streams and clears the event
 * subscribers.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

namespace Xceed.SSH.Core
{
  public class SSHIOManager
  {
    public delegate void DataReceivedDelegate( byte[] data, int dataOffset, int count );
    /// <summary>
    /// Raised on the read thread after the chunk has been queued, with the same array, offset and
    /// count that were queued.
    /// </summary>
    public event DataReceivedDelegate DataReceived;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="connectionManager">SSHConnectionManager object</param>
    /// <param name="ioProvider">ISSHIOProvider object or instance of a class implementing ISSHIOProvider</param>
    /// <remarks>
    /// <para>The SSHIOManager object needs to know which object or instance of a class implementing the ISSHIOprovider interface to use.</para>
    /// </remarks>
    public SSHIOManager( SSHConnectionManager connectionManager, ISSHIOProvider ioProvider )
    {
      this.ConnectionManagerInternal = connectionManager;
      this.IOProviderInternal = ioProvider;
    }

    /// <summary>
    /// Exposes the lock that ReadStream takes while queuing and dequeuing chunks, so outside code
    /// can serialize its work with those operations.
    /// </summary>
    public object InputSynchronizingObject
    {
      get
      {
        return ( m_receiveLock );
      }
    }

    /// <summary>
    /// Exposes the lock that WriteStream.Write holds around each provider write; holding it lets a
    /// caller keep several writes from interleaving with other threads' writes.
    /// </summary>
    public object OutputSynchronizingObject
    {
      get
      {
        return ( m_sendLock );
      }
    }

    /// <summary>
    /// ConnectionManagerInternal: The backing store for the ConnectionManager property.
    /// </summary>
    protected SSHConnectionManager ConnectionManagerInternal;
    public SSHConnectionManager ConnectionManager
    {
      get
      {
        return ( this.ConnectionManagerInternal );
      }
    }

    protected ISSHIOProvider IOProviderInternal;
    /// <summary>
    /// Null until DoConnect and again after DoDisconnect; each connect creates a new instance.
    /// </summary>
    public System.IO.Stream OutputStream
    {
      get
      {
        return ( m_writeStream );
      }
    }

    public System.IO.Stream InputStream
    {
      get
      {
        return ( m_readStream );
      }
    }


    protected ISSHTraceWriter TraceWriterInternal;

    /// <summary>
    /// Queues the chunk before raising DataReceived, so a subscriber that reads from InputStream
    /// finds the data already there. The array is queued by reference, and the method returns true,
    /// which keeps the read loop running.
    /// </summary>
    public bool OnDataReceived( byte[] data, int dataOffset, int count )
    {
      m_readStream.AddBuffer( data, dataOffset, count );

      if( DataReceived != null )
      {
        DataReceived( data, dataOffset, count );
      }

      return ( true );
    }

    /// <summary>
    /// Queues a marker with a null buffer and a count of zero so that blocked readers wake and get
    /// 0 bytes; returning false ends the read loop.
    /// </summary>
    public bool OnEndOfStream()
    {
      m_readStream.AddBuffer( null, 0, 0 );

      return ( false );
    }


    /// <summary>
    /// The provider is connected before the streams are created, and the streams are created before
    /// the thread starts, so the thread finds m_readStream set. Streams are recreated on every
    /// call, but a thread is started only when none exists.
    /// </summary>
    public void DoConnect( SSHConnectionManager connectionManager )
    {
      // Captured before the thread starts because the read thread traces through this writer.
      this.TraceWriterInternal = connectionManager.TraceWriter;

      this.IOProviderInternal.DoConnect();

      m_writeStream = new WriteStream( this );
      m_readStream = new ReadStream( this );

      if( m_readThread == null )
      {
        m_readThread = new System.Threading.Thread( new System.Threading.ThreadStart( ReadThread ) );
        m_readThread.Name = "SSHIOManager";
        m_readThread.Start();
      }
    }

    public void DoDisconnect()
    {
      // Set before the provider disconnects, so an IOException that the blocked Read throws as the
      // connection drops is traced as part of the abort rather than recorded as a failure.
      m_abortingReadThread = true;

      this.IOProviderInternal.DoDisconnect();

      if( m_readThread != null )
      {
        // Join waits for the aborted thread to finish its catch handler before the streams it uses
        // are closed and cleared.
        m_readThread.Abort();
        m_readThread.Join();
        m_readThread = null;
      }

      // Dropping all subscribers means a later DoConnect starts with no DataReceived handlers.
      DataReceived = null;

      if( m_readStream != null )
      {
        m_readStream.Close();
        m_readStream = null;
      }

      if( m_writeStream != null )
      {
        m_writeStream.Close();
        m_writeStream = null;
      }
    }

    private object m_lock = new object();
    private object m_sendLock = new object();
    private object m_receiveLock = new object();
    private System.Threading.Thread m_readThread;
    private Exception m_readThreadException;
    private WriteStream m_writeStream;
    private ReadStream m_readStream;
    /// <summary>
    /// Volatile because the disconnecting thread writes it and the read thread's exception handler
    /// reads it.
    /// </summary>
    private volatile bool m_abortingReadThread = false;

    /// <summary>
    /// Runs on the background thread. It stops when OnEndOfStream returns false after a zero-byte
    /// read, on abort, or on any exception. An unexpected IOException, or any other exception, also
    /// queues the end marker so blocked readers wake up.
    /// </summary>
    private void ReadThread()
    {
      try
      {
        ISSHIOProvider ioProvider = this.IOProviderInternal;
        System.IO.Stream inputStream = ioProvider.InputStream;

        while( true )
        {
          int offset = 0;
          int bufferSize = ioProvider.InputStreamBufferSize;
          // A new array is needed on each pass because ReadStream queues the array itself, and
          // reusing one would overwrite data not yet consumed. The size is re-read from the
          // provider on each pass.
          byte[] buffer = new byte[ bufferSize ];
          int received = inputStream.Read( buffer, 0, bufferSize );
          if( received > 0 )
          {
            if( !OnDataReceived( buffer, offset, received ) )
              return;
          }
          else
          {
            if( !OnEndOfStream() )
              break;
          }
        }

        this.TraceWriterInternal.WriteLine( "SSHIOManager.ReadThread() is exiting because inputStream.Read() returned 0. End of stream has been signaled." );
      }
      catch( ThreadAbortException )
      {
        this.TraceWriterInternal.WriteLine( "SSHIOManager.ReadThread() is being aborted" );
      }
      catch( IOException ex )
      {
        if( !m_abortingReadThread )
        {
          m_readThreadException = ex;
          OnEndOfStream();
        }
        else
        {
          this.TraceWriterInternal.WriteLine( "SSHIOManager.ReadThread() caught is an IOException while being aborted" );
        }
      }
      catch( Exception ex )
      {
        m_readThreadException = ex;
        OnEndOfStream();

        // Logs the type, message and stack of the exception, then of each inner exception in turn,
        // going inward.
        string outputString = string.Format( "-->{0}: {1}\n{2}", ex.GetType().Name, ex.Message, ex.StackTrace );
        this.TraceWriterInternal.WriteLine( outputString );
        ex = ex.InnerException;

        while( ex != null )
        {
          outputString = string.Format( "-->Inner exception: {0}: {1}\n{2}", ex.GetType().Name, ex.Message, ex.StackTrace );
          this.TraceWriterInternal.WriteLine( outputString );

          ex = ex.InnerException;
        }
      }
    }

    /// <summary>
    /// Write-only stream handed out as OutputStream. Write takes the manager's send lock and passes
    /// the bytes to the provider's output stream; every other member except Flush throws
    /// NotSupportedException or reports false.
    /// </summary>
    private class WriteStream : System.IO.Stream
    {
      public WriteStream( SSHIOManager ioManager )
      {
        IOManagerInternal = ioManager;
      }
      protected SSHIOManager IOManagerInternal;

      #region Stream Members

      public override bool CanRead
      {
        get
        {
          return false;
        }
      }

      public override bool CanSeek
      {
        get
        {
          return false;
        }
      }

      public override bool CanWrite
      {
        get
        {
          return true;
        }
      }

      public override void Flush()
      {
        // The provider's stream is looked up on each call rather than cached, so a replaced
        // provider stream is picked up.
        System.IO.Stream outputStream = IOManagerInternal.IOProviderInternal.OutputStream;

        outputStream.Flush();
      }

      public override long Length
      {
        get
        {
          throw new NotSupportedException();
        }
      }

      public override long Position
      {
        get
        {
          throw new NotSupportedException();
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      public override int Read( byte[] buffer, int offset, int count )
      {
        throw new NotSupportedException();
      }

      public override long Seek( long offset, System.IO.SeekOrigin origin )
      {
        throw new NotSupportedException();
      }

      public override void SetLength( long value )
      {
        throw new NotSupportedException();
      }

      public override void Write( byte[] buffer, int offset, int count )
      {
        lock( IOManagerInternal.m_sendLock )
        {
          System.IO.Stream outputStream = IOManagerInternal.IOProviderInternal.OutputStream;

          outputStream.Write( buffer, offset, count );
        }
      }

      #endregion
    }

    /// <summary>
    /// Read-only stream that hands out chunks queued by the read thread. A manual-reset event is
    /// set when the queue goes from empty to one entry and reset when a read drains the last
    /// non-empty chunk, so Read blocks only while nothing is queued.
    /// </summary>
    private class ReadStream : System.IO.Stream
    {
      public ReadStream( SSHIOManager ioManager )
      {
        this.IOManagerInternal = ioManager;
        this.BuffersInternal = new Queue<BufferInfo>();
        m_readEvent = new ManualResetEvent( false );
      }
      protected SSHIOManager IOManagerInternal;
      protected Queue<BufferInfo> BuffersInternal;

      #region Stream Members

      public override bool CanRead
      {
        get
        {
          return true;
        }
      }

      public override bool CanSeek
      {
        get
        {
          return false;
        }
      }

      public override bool CanWrite
      {
        get
        {
          return false;
        }
      }

      public override void Flush()
      {
      }

      public override long Length
      {
        get
        {
          throw new NotSupportedException();
        }
      }

      public override long Position
      {
        get
        {
          throw new NotSupportedException();
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      public override void Write( byte[] buffer, int offset, int count )
      {
        throw new NotSupportedException();
      }

      public override long Seek( long offset, System.IO.SeekOrigin origin )
      {
        throw new NotSupportedException();
      }

      public override void SetLength( long value )
      {
        throw new NotSupportedException();
      }

      /// <summary>
      /// Returns a view into the front chunk instead of copying: buffer and offset point into it,
      /// and the return value is how many of its bytes the caller may use. If the chunk holds more
      /// than count bytes, count is returned and the chunk is shortened in place; otherwise the
      /// chunk is removed and its whole remaining length is returned. Example: a 10-byte chunk with
      /// count 4 returns 4 and leaves 6 bytes at offset+4; a following count of 8 returns those 6.
      /// </summary>
      public int Read( out byte[] buffer, out int offset, int count )
      {
        // Waits outside the lock so that AddBuffer, which needs the lock, can still signal the
        // event.
        m_readEvent.WaitOne();
        lock( IOManagerInternal.m_receiveLock )
        {
          int bufferCount = this.BuffersInternal.Count;

          if( bufferCount > 0 )
          {
            BufferInfo bufferInfo = this.BuffersInternal.Peek();

            buffer = bufferInfo.Buffer;
            offset = bufferInfo.Offset;

            int section = ( bufferInfo.Count - count );
            if( section > 0 )
            {
              // BufferInfo is a class, so this updates the entry that is still in the queue.
              bufferInfo.Count = section;
              bufferInfo.Offset = bufferInfo.Offset + count;
            }
            else
            {
              this.BuffersInternal.Dequeue();

              bufferCount = this.BuffersInternal.Count;
              count = bufferInfo.Count;
              // When the zero-length end marker is dequeued the event stays set, so every later
              // Read returns 0 at once instead of blocking.
              if(( bufferCount <= 0 ) && ( count > 0 ))
                m_readEvent.Reset();
            }
          }
          else
          {
            // Reached when the event is set but the queue is empty, as after the end marker; the
            // caller sees 0 bytes and a null buffer.
            buffer = null;
            offset = 0;
            count = 0;
          }
        }

        return ( count );
      }

      /// <summary>
      /// Copies at most count bytes from the front chunk into the caller's array. One call never
      /// spans two chunks, so it can return fewer bytes than asked even when more are queued.
      /// </summary>
      public override int Read( byte[] buffer, int offset, int count )
      {
        byte[] sourceBuffer;
        int sourceOffset;
        int copied = Read( out sourceBuffer, out sourceOffset, count );
        if( sourceBuffer != null )
        {
          System.Buffer.BlockCopy( sourceBuffer, sourceOffset, buffer, offset, copied );
        }
        return ( copied );
      }

      /// <summary>
      /// Stores a reference to the caller's array, not a copy. Only the step from empty to one
      /// entry sets the event; while more entries are queued it is already set.
      /// </summary>
      public void AddBuffer( byte[] buffer, int offset, int count )
      {
        lock( IOManagerInternal.m_receiveLock )
        {
          BufferInfo bufferInfo = new BufferInfo( buffer, offset, count );
          this.BuffersInternal.Enqueue( bufferInfo );

          if( this.BuffersInternal.Count == 1 )
            m_readEvent.Set();
        }
      }
      private ManualResetEvent m_readEvent;

      public class BufferInfo
      {
        public BufferInfo( byte[] buffer, int offset, int count )
        {
          Buffer = buffer;
          Offset = offset;
          Count = count;
        }

        public byte[] Buffer;
        public int Offset;
        public int Count;
      }
      #endregion
    }
  }
}
