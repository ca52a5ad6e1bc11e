using System;
using System.IO;

namespace Xceed.SSH.Client
{
  /// <summary>
  /// Reads a remote file opened with <see cref="Xceed.SSH.Client.SFtpClient.OpenRead"/>, from its start,
  /// the read twin of <see cref="Xceed.SSH.Client.SFtpWriteStream"/>.
  /// </summary>
  public class SFtpReadStream : Stream
  {
    protected SFtpClient SFtpClientInternal = null;
    protected byte[] HandleInternal = null;
    protected long CurrentOffsetInternal = 0;

    public SFtpReadStream( SFtpClient sftpClient, byte[] handle )
    {
      this.SFtpClientInternal = sftpClient;
      this.HandleInternal = handle;

      this.CurrentOffsetInternal = 0;
    }

    public override void Close()
    {
      this.SFtpClientInternal.CloseHandle( this.HandleInternal );
      this.HandleInternal = null;
      base.Close();
    }

    public override bool CanRead
    {
      get { return true; }
    }

    public override bool CanSeek
    {
      get { return false; }
    }

    public override bool CanWrite
    {
      get { return false; }
    }

    public override void Flush()
    {
    }

    public override long Length
    {
      get
      {
        return -1;
      }
    }

    public override long Position
    {
      get
      {
        return -1;
      }
      set
      {
      }
    }

    public override int Read( byte[] buffer, int offset, int count )
    {
      int read = this.SFtpClientInternal.ReadFile( this.HandleInternal, this.CurrentOffsetInternal, buffer, offset, count );
      this.CurrentOffsetInternal += read;
      return read;
    }

    public override long Seek( long offset, SeekOrigin origin )
    {
      throw new NotSupportedException();
    }

    public override void SetLength( long value )
    {
      throw new NotSupportedException();
    }

    public override void Write( byte[] buffer, int offset, int count )
    {
      throw new NotSupportedException();
    }
  }
}
