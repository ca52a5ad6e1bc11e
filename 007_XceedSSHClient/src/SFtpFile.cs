/*
 * Represents one regular file on a remote server, reached through an SFTP session, with the path
 * kept in backslash form starting with "\". Attributes from the server are cached in m_info; a
 * getter fetches them again from the server only when the field it needs is null. Attribute and
 * time setters only change the cache and set bits in ForcedValidAttributeFlags. The server
 * receives these changes only when EndUpdate brings the batch counter from one to zero. While a
 * batch is open, refreshes are skipped so that the staged values are not overwritten by the
 * server's values.
 */
using System;
using System.IO;

using Xceed.FileSystem;
using Xceed.SSH.SFtp;
using Xceed.SSH.Core;
using Path = Xceed.Utils.Paths.Path;

namespace Xceed.SSH.Client
{
  /// <include file='..\doc\SFtpFile.cs.xml' path='sshdoc/class[@name="SFtpFile"]/summary/*' />
  public class SFtpFile : AbstractFile, IBatchUpdateable
  {
    private SFtpSession m_session;
    private string m_parentFolder;
    private string m_fullName;
    private string m_name;
    /// <summary>
    /// Cached attribute record for the file; it is never null after construction, because DoRefresh
    /// replaces or recreates it.
    /// </summary>
    private Attrs m_info;
    /// <summary>
    /// Nesting depth of BeginUpdate calls; while it is above zero, DoRefresh(session) does nothing,
    /// and EndUpdate sends staged changes only when it returns to zero.
    /// </summary>
    private long m_references;

    #region Constructor/Destructor

    /// <include file='..\doc\SFtpFile.cs.xml' path='sshdoc/class[@name="SFtpFile"]/initializer[@name="0"]/*' />
    public SFtpFile( SFtpSession session, string fullName )
    {
      if( session == null )
        throw new ArgumentNullException( "session" );

      if( fullName == null )
        throw new ArgumentNullException( "fullName" );

      if( fullName.Length == 0 )
        throw new ArgumentException( "Invalid filename.", "fullName" );

      m_session = session;

      SFtpClient sftp = session.SFtpClient;

      //Get the realpath for the file.
      Attrs realPathInfo;
      // The server resolves the path and returns its attributes in the same call, so the type
      // check below needs no second round trip.
      m_fullName = sftp.GetRealPath( fullName, out realPathInfo );

      // Only a regular file or an unknown type is accepted; a directory, link or other type at
      // this path throws.
      if( realPathInfo.Type != SFtpConstants.ItemType.SSH_FILEXFER_TYPE_REGULAR
        && realPathInfo.Type != SFtpConstants.ItemType.SSH_FILEXFER_TYPE_UNKNOWN )
      {
        string message =
          String.Format( @"SFtpFile: Can't represent '{0}' as a file because it already exists as a '{1}'.",
          fullName, realPathInfo.Type );

        throw new FileSystemException( message );
      }

      // An unknown type is recorded as a regular file from here on, so later attribute conversions
      // and creation treat the item as a file.
      realPathInfo.Type = SFtpConstants.ItemType.SSH_FILEXFER_TYPE_REGULAR;

      m_name = Path.GetFileNameSimple( m_fullName );

      if( string.IsNullOrEmpty( m_name ) )
        throw new ArgumentException( "Invalid filename.", "fullName" );

      m_parentFolder = Path.GetDirectoryNameSimple( m_fullName );

      // A resolved path with no directory part is placed in the root folder.
      if( string.IsNullOrEmpty( m_parentFolder ) )
        m_parentFolder = "\\";

      // Normalizes to exactly one leading backslash and no trailing one; for example "dir\a.txt\"
      // becomes "\dir\a.txt". The name and parent folder above were already taken from the
      // resolved path before this step.
      m_fullName = "\\" + m_fullName.TrimStart( '\\' ).TrimEnd( '\\' );

      DoRefresh( realPathInfo );
    }

    internal SFtpFile( SFtpSession session, string parentFolder, string name, Attrs info )
    {
      if( session == null )
        throw new ArgumentNullException( "session" );

      if( parentFolder == null )
        throw new ArgumentNullException( "parentFolder" );

      if( name == null )
        throw new ArgumentNullException( "name" );

      m_session = session;
      // For example, a parentFolder of "home\" with a name of "a.txt" gives "\home" and
      // "\home\a.txt". A parentFolder of "\" gives "\" and "\a.txt", because of the TrimEnd on the
      // next line.
      m_parentFolder = "\\" + parentFolder.TrimStart( '\\' ).TrimEnd( '\\' );
      m_name = name;
      m_fullName = m_parentFolder.TrimEnd( '\\' ) + "\\" + m_name;

      // init the info value based on the parameter.
      DoRefresh( info );
    }

    #endregion

    #region Public Properties

    /// <include file='..\doc\SFtpFile.cs.xml' path='sshdoc/class[@name="SFtpFile"]/property[@name="HostedFullName"]/*' />
    public override string HostedFullName
    {
      get
      {
        return m_session.ComputeHostedFullName( this );
      }
    }

    public SFtpSession Session
    {
      get
      {
        return m_session;
      }
    }

    #endregion

    #region Protected Properties

    protected override FileAttributes DoAttributes
    {
      get
      {
        // Attributes are fetched from the server only when the cache lacks them. If the server
        // returns nothing, Normal is returned and the cache is left unchanged.
        if( m_info.FileAttributes == null )
        {
          SFtpClient sftp = m_session.SFtpClient;

          Attrs info = sftp.GetFileAttributes( m_fullName, SFtpSession.DefaultSFtpAttributes );

          if( info != null )
            m_info = info;
          else
            return FileAttributes.Normal;
        }

        return SFtpSession.ToFileSystemFileAttributes( m_info );
      }

      set
      {
        SFtpConstants.FileAttributeBits attributes
          = SFtpSession.ToSFtpFileAttributes( value );

        SFtpConstants.ValidAttributeFlags forcedValidAttributeFlags;

        // A change is staged only when the new bits differ from the cached ones. OR-ing the flag
        // keeps any time changes already staged in the same batch.
        if( m_info.FileAttributes != attributes )
        {
          m_info.FileAttributes = attributes;
          forcedValidAttributeFlags = m_info.ForcedValidAttributeFlags ?? 0;

          m_info.ForcedValidAttributeFlags = forcedValidAttributeFlags
            | SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_FILEATTRIBUTES;
        }
      }
    }

    protected override bool DoHasCreationDateTime
    {
      get
      {
        // Creation time is reported only when the server speaks SFTP protocol version 6 or later
        // and the base class also allows it.
        return m_session.SFtpClient.SFtpServerProtocolVersion >= 6 && base.DoHasCreationDateTime;
      }
    }

    protected override DateTime DoCreationDateTime
    {
      get
      {
        if( m_info.CreateDateTime == null )
        {
          SFtpClient sftp = m_session.SFtpClient;

          Attrs info = sftp.GetFileAttributes(
            m_fullName,
            SFtpSession.DefaultSFtpAttributes );

          if( info != null )
            m_info = info;
          else
            return DateTime.MinValue;
        }

        return m_info.CreateDateTime.Value;
      }

      set
      {
        SFtpConstants.ValidAttributeFlags forcedValidAttributeFlags;

        // The new time is only staged in the cache; subsecond precision is flagged so the server
        // keeps the fractional part when EndUpdate sends it.
        m_info.CreateDateTime = value;
        forcedValidAttributeFlags = m_info.ForcedValidAttributeFlags ?? 0;
        m_info.ForcedValidAttributeFlags = forcedValidAttributeFlags
          | SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_CREATETIME
          | SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_SUBSECOND_TIMES;
      }
    }

    protected override DateTime DoLastAccessDateTime
    {
      get
      {
        if( m_info.AccessDateTime == null )
        {
          SFtpClient sftp = m_session.SFtpClient;

          Attrs info = sftp.GetFileAttributes(
            m_fullName,
            SFtpSession.DefaultSFtpAttributes );

          if( info != null )
            m_info = info;
          else
            return DateTime.MinValue;
        }

        return m_info.AccessDateTime.Value;
      }

      set
      {
        SFtpConstants.ValidAttributeFlags forcedValidAttributeFlags;

        m_info.AccessDateTime = value;
        forcedValidAttributeFlags = m_info.ForcedValidAttributeFlags ?? 0;
        m_info.ForcedValidAttributeFlags = forcedValidAttributeFlags
          | SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME
          | SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_SUBSECOND_TIMES;
      }
    }

    protected override DateTime DoLastWriteDateTime
    {
      get
      {
        if( m_info.ModifyDateTime == null )
        {
          SFtpClient sftp = m_session.SFtpClient;

          Attrs info = sftp.GetFileAttributes(
            m_fullName,
            SFtpSession.DefaultSFtpAttributes );

          if( info != null )
            m_info = info;
          else
            return DateTime.MinValue;
        }

        return m_info.ModifyDateTime.Value;
      }
      set
      {
        SFtpConstants.ValidAttributeFlags forcedValidAttributeFlags;

        m_info.ModifyDateTime = value;
        forcedValidAttributeFlags = m_info.ForcedValidAttributeFlags ?? 0;
        m_info.ForcedValidAttributeFlags = forcedValidAttributeFlags
          | SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME
          | SFtpConstants.ValidAttributeFlags.SSH_FILEXFER_ATTR_SUBSECOND_TIMES;
      }
    }

    protected override bool DoExists
    {
      get
      {
        try
        {
          // An SSHException is wrapped as a FileSystemIOException for this item, while any other
          // exception is treated as the file being absent.
          return m_session.SFtpClient.FileExists( m_fullName );
        }
        catch( SSHException sshException )
        {
          throw new FileSystemIOException( this, sshException );
        }
        catch
        {
          return false;
        }
      }
    }

    protected override string DoFullName
    {
      get
      {
        return m_fullName;
      }
    }

    protected override string DoName
    {
      get
      {
        return m_name;
      }

      set
      {
        try
        {
          SFtpClient sftp = m_session.SFtpClient;
          string newfullname = m_parentFolder.TrimEnd( '\\' ) + "\\" + value;

          // The rename is applied on the server first, and the cached name and path change only if
          // it succeeds, so a failure leaves this object pointing at the old path.
          sftp.RenameItem( m_fullName, newfullname );
          m_name = value;
          m_fullName = newfullname;
        }
        catch( SSHException sshException )
        {
          throw new FileSystemIOException( "An error occurred while renaming a folder.", this, sshException );
        }
      }
    }

    protected override long DoSize
    {
      get
      {
        if( m_info.Size == null )
        {
          SFtpClient sftp = m_session.SFtpClient;

          Attrs info = sftp.GetFileAttributes(
            m_fullName,
            SFtpSession.DefaultSFtpAttributes );

          if( info != null )
            m_info = info;
          else
            return -1;
        }

        return m_info.Size.Value;
      }
    }

    protected override AbstractFolder DoParentFolder
    {
      get
      {
        // A new folder object is built on each call; it is not cached.
        return new SFtpFolder( m_session, m_parentFolder );
      }
    }

    protected override AbstractFolder DoRootFolder
    {
      get
      {
        SFtpFolder folder
          = new SFtpFolder( m_session, "\\" );

        return folder;
      }
    }

    protected override IBatchUpdateable BatchUpdateable
    {
      get
      {
        return this;
      }
    }

    #endregion

    #region Protected Methods

    protected override void DoRefresh( FileSystemEventsSession session )
    {
      // Inside a batch update the server's attributes are not read, so staged, unsent values stay
      // in m_info.
      if( m_references > 0 )
        return;

      SFtpClient sftp = m_session.SFtpClient;

      Attrs info = sftp.GetFileAttributes(
        m_fullName,
        SFtpSession.DefaultSFtpAttributes );

      DoRefresh( info );
    }

    /// <summary>
    /// A non-null record replaces the cache and drops every staged change. A null record resets the
    /// cache to an empty regular-file record, so the lazy getters will query the server on their
    /// next read.
    /// </summary>
    protected void DoRefresh( Attrs info )
    {
      if( info != null )
      {
        m_info = info;
        m_info.ForcedValidAttributeFlags = null;
      }
      else
      {
        if( m_info == null )
          m_info = new Attrs();
        else
          m_info.Clear();

        m_info.Type = SFtpConstants.ItemType.SSH_FILEXFER_TYPE_REGULAR;
      }
    }

    protected override void DoCreate( FileSystemEventsSession session )
    {
      try
      {
        // The cached record, including any staged attributes or times, is sent as the initial
        // attributes of the new file.
        m_info.Type = SFtpConstants.ItemType.SSH_FILEXFER_TYPE_REGULAR;
        SFtpClient sftp = m_session.SFtpClient;

        sftp.CreateFile( m_fullName, m_info );
      }
      catch( SSHException sshException )
      {
        throw new FileSystemIOException( "An error occurred while creating a file.", this, sshException );
      }
    }

    protected override void DoDelete( FileSystemEventsSession session )
    {
      try
      {
        SFtpClient sftp = m_session.SFtpClient;

        sftp.RemoveFile( m_fullName );
        // Emptying the cache makes later getters ask the server again rather than report the
        // deleted file's values.
        m_info.Clear();
      }
      catch( SSHException sshException )
      {
        throw new FileSystemIOException( "An error occurred while deleting a file.", this, sshException );
      }
    }

    protected override Stream DoOpenRead( FileSystemEventsSession session, FileShare share )
    {
      SFtpReadStream stream = null;

      try
      {
        SFtpClient sftp = m_session.SFtpClient;
        // The handle returned by the server is owned by the stream from here on. Only status
        // responses are turned into ItemAccessDeniedException; other exceptions pass through
        // unchanged.
        byte[] handle = sftp.OpenRead( m_fullName, share );
        stream = new SFtpReadStream( sftp, handle );
      }
      catch( SFtpStatusResponseException ssre )
      {
        throw new ItemAccessDeniedException( "Cannot open item on SFtp server for reading. See inner exception for details.", this, ssre );
      }

      return stream;
    }

    protected override Stream DoOpenWrite( FileSystemEventsSession session, bool overwrite, FileShare share )
    {
      SFtpWriteStream stream = null;

      try
      {
        SFtpClient sftp = m_session.SFtpClient;
        byte[] handle = sftp.OpenWrite( m_fullName, overwrite, share );
        stream = new SFtpWriteStream( sftp, handle );
      }
      catch( SFtpStatusResponseException ssre )
      {
        throw new ItemAccessDeniedException( "Cannot open item on SFtp server for writing. See inner exception for details.", this, ssre );
      }

      return stream;
    }

    protected override Stream DoCreateWrite( FileSystemEventsSession session, FileShare share )
    {
      // Creating for writing is opening for writing with overwrite forced on.
      return this.DoOpenWrite( session, true, share );
    }

    #endregion

    #region Public Methods

    /// <include file='..\doc\SFtpFile.cs.xml' path='sshdoc/class[@name="SFtpFile"]/method[@name="IsSameAs"]/*' />
    public override bool IsSameAs( FileSystemItem target )
    {
      SFtpFile sftpTarget = target as SFtpFile;
      if( sftpTarget == null )
        return ( false );

      // Two items are the same only when they share the same session object and have equal full
      // names.
      return ( ( sftpTarget.m_session == this.m_session )
        && ( sftpTarget.FullName == this.m_fullName ) );
    }

    #endregion

    #region Helper methods

    protected override bool IsPathRooted( string path )
    {
      // Paths in this class are rooted when they start with a backslash, matching the form the
      // constructors store.
      return path.StartsWith( "\\" );
    }

    #endregion

    #region IBatchUpdateable Members

    /// <include file='..\doc\SFtpFile.cs.xml' path='sshdoc/class[@name="SFtpFile"]/method[@name="BeginUpdate()"]/*' />
    public void BeginUpdate()
    {
      BeginUpdate( null, null );
    }

    /// <include file='..\doc\SFtpFile.cs.xml' path='sshdoc/class[@name="SFtpFile"]/method[@name="BeginUpdate(FileSystemEvents,Object)"]/*' />
    public void BeginUpdate( FileSystemEvents events, Object userData )
    {
      // The events and userData arguments are not used; only the counter changes.
      m_references++;
    }

    /// <include file='..\doc\SFtpFile.cs.xml' path='sshdoc/class[@name="SFtpFile"]/method[@name="EndUpdate()"]/*' />
    public void EndUpdate()
    {
      EndUpdate( null, null );
    }

    /// <include file='..\doc\SFtpFile.cs.xml' path='sshdoc/class[@name="SFtpFile"]/method[@name="EndUpdate(FileSystemEvents,Object)"]/*' />
    public void EndUpdate( FileSystemEvents events, Object userData )
    {
      bool doUpdate = false;

      // The first check keeps the counter from going below zero, so an extra EndUpdate does
      // nothing. For example, Begin, Begin, End leaves 1 with nothing sent; the next End reaches 0
      // and sends the staged changes.
      if( ( m_references > 0 ) && ( ( --m_references ) == 0 ) )
      {
        doUpdate = true;
        m_references = 0;
      }

      if( doUpdate && m_info.ForcedValidAttributeFlags != null )
      {
        try
        {
          SFtpClient sftp = m_session.SFtpClient;
          // Only the attribute groups flagged by the setters are sent. If an exception other than
          // a status response is thrown, the staged flags are not cleared.
          sftp.SetFileAttributes( m_fullName, m_info, m_info.ForcedValidAttributeFlags.Value );
        }
        catch( SFtpStatusResponseException )
        {
          // Ignore errors - The server does not support some
          // operation even if it says it respects a specific
          // protocol (ex. last modification date change)
        }

        // Clearing the flags means the next batch starts with no staged changes.
        m_info.ForcedValidAttributeFlags = null;
      }
    }

    protected override int GetStreamBufferSize( FileSystemEventsSession session, Stream sourceStream, Stream destinationStream, FileSystemItem destinationFile )
    {
      // Copies to or from this file use a fixed buffer of 31744 bytes (31 × 1024), whatever the
      // streams or destination are.
      return 31744;
    }
    #endregion IBatchUpdateable Members
  }
}
