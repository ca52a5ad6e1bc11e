using System;
using System.IO;
using System.Text;
using System.Threading;

using Xceed.FileSystem;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;
using Xceed.SSH.SFtp;
using Xceed.Utils.Paths;
using Path = Xceed.Utils.Paths.Path;

namespace Xceed.SSH.Client
{
  /// <summary>
  /// Represents an SFTP session with a remote SSH server.
  /// </summary>
  /// <seealso cref="System.IDisposable"/>
  public class SFtpSession : IDisposable
  {
    public const SFtpConstants.ValidAttributeFlags DefaultSFtpAttributes =
          SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_SIZE |
          SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS |
          SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME |
          SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_CREATETIME |
          SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME |
          SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_SUBSECOND_TIMES;

    public const SFtpConstants.FileAttributeBits DefaultValidFileAttributes =
            SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_ARCHIVE |
            SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_COMPRESSED |
            SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_ENCRYPTED |
            SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_HIDDEN |
            SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_READONLY |
            SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_SPARSE |
            SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_SYSTEM;



    #region private fields

    private bool m_disposed = false;

    private object m_connectionsLock;
    private int m_timeout;

    #endregion private fields

    #region protected fields

    /// <summary>
    /// <see cref="System.IO.TextWriter"/> that is used to trace the data transmitted between this library and an SFTP server.
    /// </summary>
    protected System.IO.TextWriter TraceWriterInternal = null;

    /// <summary>
    /// The <see cref="Xceed.SSH.Client.SSHClient"/> object that this session uses to communicate with its host SSH server.
    /// </summary>
    protected SSHClient SshClientInternal = null;

    /// <summary>
    /// The <see cref="Xceed.SSH.Client.SFtpClient"/> object that this session uses to communicate with its host SFTP server.
    /// </summary>
    protected SFtpClient SftpClientInternal = null;

    #endregion protected fields
    #region constructor && destructor

    /// <summary>
    /// Initializes a new instance of the SFtpSession class using the provided <see cref="Xceed.SSH.Client.SSHClient"/>
    /// object.
    /// </summary>
    /// <remarks>
    /// The SFtpSession class starts an SFTP subsystem with the defined version of the SFTP protocol.
    /// </remarks>
    /// <param name="sshClient">
    /// The <see cref="Xceed.SSH.Client.SSHClient"/> object that allows communications between this
    /// library and an SFTP server by extending a partial implementation of an SSH protocol.
    /// </param>
    public SFtpSession( SSHClient sshClient )
      : this( sshClient, 6 )
    {
    }

    /// <summary>
    /// Initializes a new instance of the SFtpSession class using the provided <see cref="Xceed.SSH.Client.SSHClient"/>
    /// object and the defined SFTP protocol version.
    /// </summary>
    /// <remarks>
    /// The SFtpSession class starts an SFTP subsystem with the defined version of the SFTP protocol.
    /// </remarks>
    /// <param name="sshClient">
    /// The <see cref="Xceed.SSH.Client.SSHClient"/> object that allows communications between this
    /// library and an SFTP server by extending a partial implementation of an SSH protocol.
    /// </param>
    /// <param name="sftpVersion">
    /// The version of the SFTP protocol to use for the SFTP subsystem.
    /// </param>
    /// <exception cref="System.ArgumentNullException"><paramref name="sshClient"/> is null.</exception>
    /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="sftpVersion"/> is outside the range
    /// of supported SFTP protocol versions.</exception>
    public SFtpSession( SSHClient sshClient, int sftpVersion )
    {
      // ensure that the connection is allowed to be executed
      Licenser.VerifyLicense();

      if( sshClient == null )
        throw new ArgumentNullException( "sshClient" );

      m_timeout = 30;
      m_connectionsLock = new object();

      SshClientInternal = sshClient;
      SftpClientInternal = new SFtpClient();
      SftpClientInternal.Connect( sshClient, sftpVersion );
    }

    /// <summary>
    /// Releases all the resources used by this connection.
    /// </summary>
    /// <remarks>
    /// <seealso cref="Xceed.SSH.Client.SFtpSession.Dispose(bool)"/>
    /// </remarks>
    /// <seealso cref="System.IDisposable"/>
    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Releases all the resources used by this connection.
    /// </summary>
    /// <remarks>
    /// <seealso cref="Xceed.SSH.Client.SFtpSession.Dispose(bool)"/>
    /// </remarks>
    /// <seealso cref="System.IDisposable"/>
    ~SFtpSession()
    {
      Dispose( false );
    }

    /// <summary>
    /// Releases the unmanaged resources used by this connection and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">
    /// A <see cref="System.Boolean"/> value indicating whether or not to release the managed resources.
    /// </param>
    protected virtual void Dispose( bool disposing )
    {
      if( !m_disposed )
      {
        if( disposing )
        {
          // dispose managed resources
          SftpClientInternal.Disconnect();
        }
        m_disposed = true;
      }
    }

    private void CheckIfDisposed()
    {
      bool lockObtained = false;
      try
      {
        Monitor.Enter( m_connectionsLock, ref lockObtained );

        if( m_disposed == true )
          throw new ObjectDisposedException( "SFtpSession" );
      }
      finally
      {
        if( lockObtained )
          Monitor.Exit( m_connectionsLock );
      }
    }

    #endregion constructor && destructor

    #region public properties
    /// <summary>
    /// Gets the <see cref="Xceed.SSH.Client.SSHClient"/> that the session uses to connect with its 
    /// host SSH server.
    /// </summary>
    public SSHClient SshClient
    {
      get
      {
        return SshClientInternal;
      }
    }

    /// <summary>
    /// Gets the <see cref="Xceed.SSH.Client.SFtpClient"/> that the session uses to connect with its 
    /// host SFTP server.
    /// </summary>
    public SFtpClient SFtpClient
    {
      get
      {
        return SftpClientInternal;
      }
    }

    /// <summary>
    /// Gets or sets the amount of time allowed for an SFTP transaction to complete.
    /// </summary>
    public int Timeout
    {
      get
      {
        return m_timeout;
      }

      set
      {
        CheckIfDisposed();

        if( value < 0 )
          throw new ArgumentOutOfRangeException( "The timeout value cannot be less than zero." );

        m_timeout = value;
      }
    }

    /// <summary>
    /// Gets or sets the writer that is used to trace the data transmitted between this library and an SFTP server.
    /// </summary>
    public System.IO.TextWriter TraceWriter
    {
      get
      {
        return TraceWriterInternal;
      }

      set
      {
        CheckIfDisposed();

        TraceWriterInternal = value;
      }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Converts a path used in an SFTP session to the one used for file system operations.
    /// </summary>
    /// <param name="sftpPath">The path to convert.</param>
    /// <returns>The converted path.</returns>
    public static string ToFileSystemPath( string sftpPath )
    {
      if( string.IsNullOrEmpty( sftpPath ) )
        return string.Empty;

      //replace directory separator;
      string fileSystemPath = sftpPath.Replace( '/', Path.DirectorySeparatorChar );

      return fileSystemPath;
    }

    /// <summary>
    /// Converts a path used in for file system operations to the one used in an SFTP session.
    /// </summary>
    /// <param name="fileSystemPath">The path to convert.</param>
    /// <returns>The converted path.</returns>
    public static string ToSftpPath( string fileSystemPath )
    {
      if( string.IsNullOrEmpty( fileSystemPath ) )
        return string.Empty;

      //replace directory separator;
      string sftpPath = fileSystemPath.Replace( Path.DirectorySeparatorChar, '/' );

      return sftpPath;
    }

    /// <summary>
    /// Converts SFTP attributes to .NET file attributes.
    /// </summary>
    /// <param name="attributes">The SFTP attributes.</param>
    /// <returns>A <see cref="System.IO.FileAttributes"/> instance.</returns>
    public static System.IO.FileAttributes ToFileSystemFileAttributes( Attrs attributes )
    {
      FileAttributes sysAttributes = (FileAttributes) 0;
      SFtpConstants.FileAttributeBits sftpAttributes = (SFtpConstants.FileAttributeBits) 0;

      // Without the attribute bits (as in version 3) only the type and the Normal default apply.
      if( ( attributes.ValidAttributeFlags &
        SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_FILEATTRIBUTES ) != 0 )
      {
        SFtpConstants.FileAttributeBits validAttributes = attributes.ValidFileAttributes.Value;

        sftpAttributes = attributes.FileAttributes.Value;
        sftpAttributes &= validAttributes;
      }

      if( ( sftpAttributes & SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_READONLY ) != 0 )
        sysAttributes |= FileAttributes.ReadOnly;

      if( ( sftpAttributes & SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_HIDDEN ) != 0 )
        sysAttributes |= FileAttributes.Hidden;

      if( ( sftpAttributes & SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_SYSTEM ) != 0 )
        sysAttributes |= FileAttributes.System;

      if( attributes.Type == SFtpConstants.ItemType.SSH_FILEXFER_TYPE_DIRECTORY )
        sysAttributes |= FileAttributes.Directory;

      if( ( sftpAttributes & SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_ARCHIVE ) != 0 )
        sysAttributes |= FileAttributes.Archive;

      if( ( sftpAttributes & SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_SPARSE ) != 0 )
        sysAttributes |= FileAttributes.SparseFile;

      if( ( sftpAttributes & SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_COMPRESSED ) != 0 )
        sysAttributes |= FileAttributes.Compressed;

      if( ( sftpAttributes & SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_ENCRYPTED ) != 0 )
        sysAttributes |= FileAttributes.Encrypted;

      if( (int) sysAttributes == 0 )
        sysAttributes = FileAttributes.Normal;

      return sysAttributes;
    }

    /// <summary>
    /// Converts .NET file attributes to SFTP file attributes.
    /// </summary>
    /// <param name="attributes">
    /// The .NET file attributes.
    /// </param>
    /// <returns>
    /// The corresponding SFTP file attribute bits.
    /// </returns>
    public static SFtpConstants.FileAttributeBits ToSFtpFileAttributes( System.IO.FileAttributes attributes )
    {
      SFtpConstants.FileAttributeBits sftpAttributes
        = (SFtpConstants.FileAttributeBits) 0;

      if( ( attributes & System.IO.FileAttributes.ReadOnly ) != 0 )
        sftpAttributes |= SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_READONLY;

      if( ( attributes & System.IO.FileAttributes.Hidden ) != 0 )
        sftpAttributes |= SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_HIDDEN;

      if( ( attributes & System.IO.FileAttributes.System ) != 0 )
        sftpAttributes |= SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_SYSTEM;

      if( ( attributes & System.IO.FileAttributes.Archive ) != 0 )
        sftpAttributes |= SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_ARCHIVE;

      if( ( attributes & System.IO.FileAttributes.SparseFile ) != 0 )
        sftpAttributes |= SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_SPARSE;

      if( ( attributes & System.IO.FileAttributes.Compressed ) != 0 )
        sftpAttributes |= SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_COMPRESSED;

      if( ( attributes & System.IO.FileAttributes.Encrypted ) != 0 )
        sftpAttributes |= SFtpConstants.FileAttributeBits.SSH_FILEXFER_ATTR_ENCRYPTED;

      return sftpAttributes;
    }

    #endregion public methods

    #region helper methods

    /// <summary>
    /// Returns the fullname of the file or folder on the server qualified with the protocol
    /// and host name of the server.
    /// </summary>
    /// <param name="item">
    /// A <see cref="Xceed.FileSystem.FileSystemItem"/> instance that refers to the file
    /// or folder.
    /// </param>
    /// <returns>
    /// The file name or folder name that can be used to refer to the file or folder directly
    /// as if it existed on the local filesystem.
    /// </returns>
    public string ComputeHostedFullName( FileSystemItem item )
    {
      StringBuilder fullName = new StringBuilder( @"sftp://" );
      SSHClient sshClient = SshClientInternal;

      //hostname
      fullName.Append( sshClient.HostName );
      if( sshClient.Port != SSHConstants.SSH_PORT )
      {
        fullName.Append( ":" );
        fullName.Append( sshClient.Port.ToString() );
      }

      //pathname
      fullName.Append( item.FullName );
      return fullName.ToString();
    }

    #endregion helper methods
  }

  /// <summary>
  /// Obsolete. Please use the equivalent SFtpSession class instead.
  /// </summary>
  [Obsolete( "The SFtpConnection class has been renamed to SFtpSession. Please change the name in your code. The class functionality is the same. Only the class name has changed." )]
  public class SFtpConnection : SFtpSession
  {
    /// <summary>
    /// Initializes a new instance of the SFtpConnection class using the provided SSHClient object.
    /// </summary>
    /// <param name="sshClient">The SSHClient object that allows communications between this library and an SSH server.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="sshClient"/> is null.</exception>
    public SFtpConnection( SSHClient sshClient )
      : base( sshClient )
    {
    }

    /// <summary>
    /// Initializes a new instance of the SFtpConnection class using the provided SSHClient object and the defined SFTP protocol version.
    /// </summary>
    /// <param name="sshClient">The SSHClient object that allows communications between this library and an SSH server.</param>
    /// <param name="sftpVersion">The version of the SFTP protocol to use for the SFTP subsystem.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="sshClient"/> is null.</exception>
    /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="sftpVersion"/> is outside the range of supported SFTP protocol versions.</exception>
    public SFtpConnection( SSHClient sshClient, int sftpVersion )
      : base( sshClient, sftpVersion )
    {
    }
  }
}
