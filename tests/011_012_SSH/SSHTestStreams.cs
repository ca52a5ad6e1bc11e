using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;

namespace Tests.SSH
{
  // An in-memory pipe: Read blocks until bytes are written; after Fail, Read throws IOException.
  internal class PipeStream : Stream
  {
    private readonly Queue<byte> m_bytes = new Queue<byte>();
    private bool m_failed;

    public override int Read( byte[] buffer, int offset, int count )
    {
      lock( m_bytes )
      {
        while( m_bytes.Count == 0 && !m_failed )
          Monitor.Wait( m_bytes );

        if( m_bytes.Count == 0 )
          throw new IOException( "Connection reset." );

        int read = 0;
        while( read < count && m_bytes.Count > 0 )
          buffer[ offset + read++ ] = m_bytes.Dequeue();
        return read;
      }
    }

    public override void Write( byte[] buffer, int offset, int count )
    {
      lock( m_bytes )
      {
        for( int i = 0; i < count; i++ )
          m_bytes.Enqueue( buffer[ offset + i ] );
        Monitor.PulseAll( m_bytes );
      }
    }

    public void Fail()
    {
      lock( m_bytes )
      {
        m_failed = true;
        Monitor.PulseAll( m_bytes );
      }
    }

    public override bool CanRead { get { return true; } }
    public override bool CanSeek { get { return false; } }
    public override bool CanWrite { get { return true; } }
    public override long Length { get { throw new NotSupportedException(); } }
    public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    public override void Flush() { }
    public override long Seek( long offset, SeekOrigin origin ) { throw new NotSupportedException(); }
    public override void SetLength( long value ) { throw new NotSupportedException(); }
  }

  internal class PipeIOProvider : ISSHIOProvider
  {
    public PipeIOProvider( PipeStream input, Stream output )
    {
      this.InputStream = input;
      this.OutputStream = output;
    }

    public Stream InputStream { get; private set; }
    public Stream OutputStream { get; private set; }
    public int InputStreamBufferSize { get { return 8192; } set { } }
    public void DoConnect() { }
    public void DoDisconnect() { ( ( PipeStream )this.InputStream ).Fail(); }
  }

  // A memory stream that gives at most three bytes a read, as a network stream may.
  internal class ChunkedStream : MemoryStream
  {
    public override int Read( byte[] buffer, int offset, int count )
    {
      return base.Read( buffer, offset, Math.Min( count, 3 ) );
    }
  }

  // A compression that holds what is written until Flush, then writes each byte twice.
  internal class DoublingCompression : ISSHCompressionAlgorithm
  {
    public void Dispose() { }
    public void CreateCompressionContext() { }
    public void ReleaseCompressionContext() { }
    public Stream GetCompressionStream( Stream innerStream ) { return new DoublingStream( innerStream ); }

    private class DoublingStream : MemoryStream
    {
      private readonly Stream m_inner;
      public DoublingStream( Stream inner ) { m_inner = inner; }

      public override void Flush()
      {
        foreach( byte b in this.ToArray() ) { m_inner.WriteByte( b ); m_inner.WriteByte( b ); }
        this.SetLength( 0 );
      }
    }
  }
}
