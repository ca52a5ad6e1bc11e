/*
 * Runs the SFTP subsystem over an existing SSH connection and converts paths between the local
 * directory separator and the '/' separator SFTP uses. Connect must run first: it opens a session
 * channel, starts the "sftp" subsystem on it, attaches the packet I/O manager and negotiates the
 * protocol version, and the other members depend on the state it sets. Each file and folder
 * operation converts its path to '/' form, hands it to the SFtp object, and converts any returned
 * names back. SFtpWriteStream presents an open write handle as a forward-only Stream that keeps
 * its own write offset.
 */
using System;
using System.IO;

using Xceed.SSH.Core;
using Xceed.SSH.SFtp;
using Xceed.SSH.Protocols;

using Xceed.SSH;
using Xceed.SSH.Client;

using Xceed.Utils;
using Xceed.Utils.Paths;

using RealPathControl = Xceed.SSH.SFtp.SFtpConstants.RealPathControl;
using ValidAttributeFlags = Xceed.SSH.SFtp.SFtpConstants.ValidAttributeFlags;
using ItemType = Xceed.SSH.SFtp.SFtpConstants.ItemType;
using StatusResponse = Xceed.SSH.SFtp.SFtpConstants.StatusResponse;
using RenameFlags = Xceed.SSH.SFtp.SFtpConstants.RenameFlags;

namespace Xceed.SSH.Client
{
	/// <summary>
	/// Every field except the SFTP packet I/O manager stays null until Connect, so members that
	/// touch SftpInternal need a prior Connect.
	/// </summary>
	public class SFtpClient
	{
		protected SSHClient SshClientInternal = null;
		protected Xceed.SSH.SFtp.SFtp SftpInternal = null;
		protected SSHConnectionProtocolChannel ChannelInternal = null;
		protected SSHPacketIOManager PacketIOManagerInternal = null;
		protected SSHConnectionProtocol ConnectionPrototoclInternal = null;
		protected SFtpPacketIOManager SFTPPacketIOManagerInternal = null;

		/// <summary>
		/// Absolute home directory, fetched on the first relative lookup against a server below
		/// version 6 and reused for all later lookups.
		/// </summary>
		protected string AbsoluteHomePathInternal = null;

		#region Constructors

		public SFtpClient()
		{
			// Created once per instance; Connect hands it the channel, the connection's packet I/O
			// manager and the SFtp object.
			this.SFTPPacketIOManagerInternal = new SFtpPacketIOManager();
		}

		#endregion Constructors

		#region Public Members

		public SSHClient SSHClient
		{
			get { return this.SshClientInternal; }
		}

		/// <summary>
		/// Returns -1 before Connect or when no client version has been set.
		/// </summary>
		public int SFtpClientProtocolVersion
		{
			get
			{
				int protocolVersion = -1;
				if( ( this.SftpInternal != null ) && ( this.SftpInternal.ClientVersion != null ) )
				{
					protocolVersion = this.SftpInternal.ClientVersion.Version;
				}
				return protocolVersion;
			}
		}

		/// <summary>
		/// Returns -1 before Connect, otherwise the version the SFtp object settled on with the
		/// server.
		/// </summary>
		public int SFtpServerProtocolVersion
		{
			get
			{
				int protocolVersion = -1;
				if( this.SftpInternal != null )
				{
					protocolVersion = this.SftpInternal.EffectiveServerVersion;
				}
				return protocolVersion;
			}
		}

		/// <summary>
		/// Null or empty gives an empty string; with '\' as the local separator, "/home/a" becomes
		/// "\home/a" with every '/' replaced, so "\home\a".
		/// </summary>
		public static string ToFileSystemPath( string sftpPath )
		{
			if( string.IsNullOrEmpty( sftpPath ) )
				return string.Empty;

			string fileSystemPath = sftpPath.Replace( '/', Xceed.Utils.Paths.Path.DirectorySeparatorChar );
			return fileSystemPath;
		}

		/// <summary>
		/// Always appends one separator, so empty or null input yields just the separator.
		/// </summary>
		public static string ToFileSystemDirectory( string sftpPath )
		{
			string result = ToFileSystemPath( sftpPath );
			result = result + Xceed.Utils.Paths.Path.DirectorySeparatorChar;

			return result;
		}

		public static string ToSftpPath( string fileSystemPath )
		{
			if( string.IsNullOrEmpty( fileSystemPath ) )
				return string.Empty;

			string sftpPath = fileSystemPath.Replace( Xceed.Utils.Paths.Path.DirectorySeparatorChar, '/' );
			return sftpPath;
		}

		/// <summary>
		/// Trailing '/' are trimmed, so "\data\" gives "/data"; a non-empty input made only of
		/// separators collapses to "/" instead of empty.
		/// </summary>
		public static string ToSftpDirectory( string fileSystemPath )
		{
			string result = ToSftpPath( fileSystemPath );
			result = result.TrimEnd( '/' );
			if( result.Length == 0 && !string.IsNullOrEmpty( fileSystemPath ) )
				result = "/";

			return result;
		}

		/// <summary>
		/// Requests protocol version 6.
		/// </summary>
		public void Connect( SSHClient sshClient )
		{
			this.Connect( sshClient, 6 );
			return;
		}

		/// <summary>
		/// The channel must carry the "sftp" subsystem before DoConnect attaches to it, and the
		/// version handshake in SFtp.Connect comes last because it sends through the attached
		/// manager.
		/// </summary>
		public void Connect( SSHClient sshClient, int sftpVersion )
		{
			this.SshClientInternal = sshClient;
			this.ConnectionPrototoclInternal = this.SshClientInternal.ConnectionProtocol;
			this.PacketIOManagerInternal = this.SshClientInternal.ConnectionProtocol.ConnectionManager.PacketIOManager;

			SSHConnectionProtocol connectionProtocol = this.SshClientInternal.ConnectionProtocol;
			if( connectionProtocol == null )
			{
				throw new SSHException( "Cannot connect SFTP. SSHConnectionProtocol is null." );
			}

			// Window of Int32.MaxValue bytes and a maximum packet of 0x0100000 = 1,048,576 bytes.
			int windowMaximumSize = Int32.MaxValue;
			int maximumPacketSize = 0x0100000;
			SSHConnectionProtocolChannel sshConnectionProtocolChannel = connectionProtocol.OpenInteractiveSessionChannel( windowMaximumSize, maximumPacketSize );
			connectionProtocol.StartSubsystem( sshConnectionProtocolChannel, "sftp" );
			this.ChannelInternal = sshConnectionProtocolChannel;

			this.SftpInternal = new Xceed.SSH.SFtp.SFtp();

			this.SFTPPacketIOManagerInternal.DoConnect( sshConnectionProtocolChannel, this.PacketIOManagerInternal, this.SftpInternal );

			SSHConnectionManager sshConnectionManager =
				this.SshClientInternal.ConnectionProtocol.ConnectionManager;
			ISSHSequenceNumberGenerator sendSequenceNumberGenerator =
				sshConnectionManager.SendSequenceNumberGenerator;

			// Out-of-range values (0 or below, above 6) become 6, and 1 to 5 become 3, so a
			// request for 4 yields 3 and 9 yields 6.
			if( sftpVersion <= 0 || sftpVersion > 6 )
				sftpVersion = 6;
			else if( sftpVersion < 6 )
				sftpVersion = 3;

			// The connection manager's send sequence number generator is handed to the SFtp
			// object.
			this.SftpInternal.Connect( sftpVersion, this.SFTPPacketIOManagerInternal, sendSequenceNumberGenerator );
		}

		/// <summary>
		/// Needs a prior Connect, since SftpInternal is used without a null check; the SFTP layer
		/// is shut down before the channel gets EOF and is closed.
		/// </summary>
		public void Disconnect()
		{
			this.SftpInternal.Disconnect();

			this.SFTPPacketIOManagerInternal.DoDisconnect();

			if( this.SshClientInternal != null )
			{
				SSHConnectionProtocol sshConnectionProtocol = this.SshClientInternal.ConnectionProtocol;
				if( sshConnectionProtocol != null )
				{
					sshConnectionProtocol.SignalChannelEof( this.ChannelInternal );
					sshConnectionProtocol.CloseChannel( this.ChannelInternal );
				}
			}
			this.SftpInternal = null;

			this.SshClientInternal = null;
		}

		//This returns paths seperated by the filesystem path seperator.
		public string GetRealPath( string path, out Attrs attributes, params string[] composePaths )
		{
			// Elements of composePaths are rewritten in place, so a caller-supplied array comes
			// back in '/' form.
			path = ToSftpPath( path );
			string realPath;
			for( int i = 0, length = composePaths.Length; i < length; i++ )
			{
				composePaths[ i ] = ToSftpPath( composePaths[ i ] );
			}

			int effectiveServerProtocolVersion = this.SftpInternal.EffectiveServerVersion;
			// From version 6 the server composes the paths and stats the result itself (Stat_If).
			if( effectiveServerProtocolVersion >= 6 )
			{
				//This resolves paths automatically on protocol version 6 and greater.
				realPath = this.SftpInternal.GetRealPath( path, RealPathControl.Stat_If, out attributes, composePaths );
				realPath = ToFileSystemPath( realPath );
			}
			else
			{
				//For 3 protocol version, we need to resolve that manually.
				foreach( string s in composePaths )
				{
					if( !string.IsNullOrEmpty( s ) )
					{
						if( s[ 0 ] == '/' )
							path = s;
						else
							path = path.TrimEnd( '/' ) + '/' + s;
					}
				}

				// A relative or empty path is prefixed with the home directory: home "/home/u" and
				// "x" give "/home/u/x".
				if( !( path.Length > 0 && path[ 0 ] == '/' ) )
				{
					if( this.AbsoluteHomePathInternal == null )
					{
						Attrs _attr;
						this.AbsoluteHomePathInternal = this.SftpInternal.GetRealPath( "", RealPathControl.No_Check, out _attr );
					}
					path = this.AbsoluteHomePathInternal + '/' + path;
				}

				//This resolves the canonical path.
				SSHPacketPayload responsePayload;
				// When the server returns no path, the composed path is used as the result.
				realPath = this.SftpInternal.GetRealPath( path, RealPathControl.Stat_Always, false, true, out responsePayload, out attributes );
				if( string.IsNullOrEmpty( realPath ) )
					realPath = path;
				realPath = ToFileSystemPath( realPath );

				//In case the server returns no attributes as the result
				if( attributes == null )
				{
					attributes = new Attrs();
					attributes.Version = effectiveServerProtocolVersion;
				}
			}

			return realPath;
		}

		/// <summary>
		/// Same request as GetFileAttributes; the path is only converted, not trimmed.
		/// </summary>
		public Attrs GetFolderAttributes( string path, ValidAttributeFlags desiredAttributes )
		{
			path = ToSftpPath( path );

			Attrs fileAttributes = this.SftpInternal.GetItemAttributes( path, desiredAttributes );
			return fileAttributes;
		}

		public Attrs GetFileAttributes( string path, ValidAttributeFlags desiredAttributes )
		{
			path = ToSftpPath( path );

			Attrs fileAttributes = this.SftpInternal.GetItemAttributes( path, desiredAttributes );
			return fileAttributes;
		}

		public void SetFileAttributes( string path, Attrs attributes, ValidAttributeFlags desiredAttributes )
		{
			this.SetItemAttributes( path, attributes, desiredAttributes );
		}

		public void SetFolderAttributes( string path, Attrs attributes, ValidAttributeFlags desiredAttributes )
		{
			this.SetItemAttributes( path, attributes, desiredAttributes );
		}

		/// <summary>
		/// ForcedValidAttributeFlags is set to the desired flags for the request, then the caller's
		/// previous value is put back after the request completes.
		/// </summary>
		public void SetItemAttributes( string path, Attrs attributes, ValidAttributeFlags desiredAttributes )
		{
			path = ToSftpPath( path );

			ValidAttributeFlags? prevForceValidAttrFlag = attributes.ForcedValidAttributeFlags;
			attributes.ForcedValidAttributeFlags = desiredAttributes;
			this.SftpInternal.SetItemAttributes( path, attributes );
			attributes.ForcedValidAttributeFlags = prevForceValidAttrFlag;
		}

		/// <summary>
		/// Servers below version 6 may report a missing item as a NoSuchPath or NoSuchFile status
		/// exception; that becomes false, and any other failure is rethrown.
		/// </summary>
		public bool FileExists( string path )
		{
			Attrs unused;
			bool itemExists;
			try
			{
				itemExists = this.FileExists( path, ItemType.File, out unused );
			}
			catch( SFtpStatusResponseException ex )
			{
				if( this.SftpInternal.EffectiveServerVersion < 6 && (ex.StatusResponse.Code == StatusResponse.NoSuchPath || ex.StatusResponse.Code == StatusResponse.NoSuchFile) )
				{
					itemExists = false;
					unused = new Attrs();
				}
				else
				{
					throw;
				}
			}

			return itemExists;
		}

		/// <summary>
		/// Unlike the single-argument overload, status exceptions pass through to the caller.
		/// </summary>
		public bool FileExists( string path, ItemType desiredType, out Attrs attributes )
		{
			path = ToSftpPath( path );

			bool fileExists = this.SftpInternal.ItemExists( path, desiredType, out attributes );
			return fileExists;
		}

		/// <summary>
		/// The overload called here treats the missing-item status codes as false itself.
		/// </summary>
		public bool FolderExists( string path )
		{
			Attrs unused;
			bool itemExists = this.FolderExists( path, ItemType.Directory, out unused );

			return itemExists;
		}

		public bool FolderExists( string path, ItemType desiredType, out Attrs attributes )
		{
			// Remove the trailing directory separator chars from the path.
			path = ToSftpDirectory( path );

			bool folderExists;
			try
			{
				folderExists = this.SftpInternal.ItemExists( path, desiredType, out attributes );
			}
			catch( SFtpStatusResponseException ex )
			{
				int effectiveServerProtocolVersion = this.SftpInternal.EffectiveServerVersion;
				if( effectiveServerProtocolVersion < 6 && (ex.StatusResponse.Code == StatusResponse.NoSuchPath || ex.StatusResponse.Code == StatusResponse.NoSuchFile) )
				{
					folderExists = false;
					// Returned attributes are never null in this case and carry the server
					// version.
					attributes = new Attrs();
					attributes.Version = effectiveServerProtocolVersion;
				}
				else
				{
					throw;
				}
			}

			return folderExists;
		}

		/// <summary>
		/// Defaults to overwriting an existing target.
		/// </summary>
		public void RenameItem( string oldPath, string newPath )
		{
			this.RenameItem( oldPath, newPath, RenameFlags.Overwrite );
		}

		public void RenameItem( string oldPath, string newPath, RenameFlags flags )
		{
			oldPath = ToSftpPath( oldPath );
			newPath = ToSftpPath( newPath );

			this.SftpInternal.RenameItem( oldPath, newPath, flags );
		}

		public void CreateFile( string path, Attrs attributes )
		{
			path = ToSftpPath( path );

			this.SftpInternal.CreateFile( path, attributes );
		}

		public void RemoveFile( string path )
		{
			path = ToSftpPath( path );

			this.SftpInternal.RemoveFile( path );
		}

		public void CreateDirectory( string path, Attrs attributes )
		{
			path = ToSftpPath( path );

			this.SftpInternal.CreateDirectory( path, attributes );
		}

		public void RemoveDirectory( string path )
		{
			path = ToSftpPath( path );

			this.SftpInternal.RemoveDirectory( path );
		}

		public NameResponsePayload[] ReadDirectory( string path )
		{
			// Trailing separators are trimmed so a directory such as "logs\" is requested as
			// "logs".
			path = ToSftpDirectory( path );

			NameResponsePayload[] nameResponsePayloads = this.SftpInternal.ReadDirectory( path );
			foreach( NameResponsePayload nameResponsePayload in nameResponsePayloads )
			{
				foreach( FilenameAttributesPair filenameAttributesPair in nameResponsePayload.FilenameAttributesPairs )
				{
					// Names are converted in the returned payloads themselves, so callers see
					// local separators.
					filenameAttributesPair.Filename = ToFileSystemPath( filenameAttributesPair.Filename );
				}
			}
			return nameResponsePayloads;
		}

		/// <summary>
		/// Returns the server handle for WriteFile and CloseHandle; access always includes Write
		/// and Truncate.
		/// </summary>
		public byte[] OpenWrite( string path, bool overwrite, FileShare share )
		{
			path = ToSftpPath( path );

			Attrs fileAttributes = new Attrs();
			fileAttributes.Type = ItemType.File;

			SFtpConstants.AccessFlags accessFlags = SFtpConstants.AccessFlags.Write | SFtpConstants.AccessFlags.Truncate;
			SFtpConstants.OpenFileFlags openFileFlags = 0;

			if( overwrite == true )
			{
				openFileFlags |= SFtpConstants.OpenFileFlags.Create;
			}
			else
			{
				// Without overwrite, Exclusive is added to Create and the Create access flag is
				// requested too.
				openFileFlags |= SFtpConstants.OpenFileFlags.Create | SFtpConstants.OpenFileFlags.Exclusive;
				accessFlags |= SFtpConstants.AccessFlags.Create;
			}

			// Only FileShare.None changes the request; every other share value adds no blocking
			// flag.
			if( share == FileShare.None )
			{
				//Use FileShare.None
				openFileFlags |= SFtpConstants.OpenFileFlags.BlockWrite;
			}

			byte[] handle = this.SftpInternal.OpenFile( path, fileAttributes, accessFlags, openFileFlags );

			return handle;
		}

		/// <summary>
		/// Opens with Read and Links access; FileShare.None adds BlockRead and other share values
		/// add nothing.
		/// </summary>
		public byte[] OpenRead( string path, FileShare share )
		{
			path = ToSftpPath( path );

			Attrs fileAttributes = new Attrs();

			SFtpConstants.AccessFlags accessFlags = SFtpConstants.AccessFlags.Read | SFtpConstants.AccessFlags.Links;
			SFtpConstants.OpenFileFlags openFileFlags = SFtpConstants.OpenFileFlags.Read;

			if( share == FileShare.None )
			{
				//Use FileShare.None
				openFileFlags |= SFtpConstants.OpenFileFlags.BlockRead;
			}

			byte[] handle = this.SftpInternal.OpenFile( path, fileAttributes, accessFlags, openFileFlags );

			return handle;
		}

		/// <summary>
		/// The offset is an absolute position in the remote file, so the caller tracks where each
		/// write goes.
		/// </summary>
		public void WriteFile( byte[] handle, long offset, byte[] buffer, int bufferOffset, int count )
		{
			this.SftpInternal.WriteFile( handle, offset, buffer, bufferOffset, count );
		}

		/// <summary>
		/// Returns the number of bytes the server delivered, which can be below count.
		/// </summary>
		public int ReadFile( byte[] handle, long offset, byte[] buffer, int bufferOffset, int count )
		{
			int totalbytesRead = this.SftpInternal.ReadFile( handle, offset, buffer, bufferOffset, count );
			return totalbytesRead;
		}

		public void CloseHandle( byte[] handle )
		{
			// A null handle is ignored, which lets SFtpWriteStream be closed more than once.
			if( handle == null )
				return;

			this.SftpInternal.CloseHandle( handle );
		}

		/// <summary>
		/// Blocks on the connection's packet I/O manager until a payload arrives that is an
		/// SFtpPayload whose RequestID matches and whose type is PayloadType.
		/// </summary>
		protected PayloadType ReceiveRequestPayload<PayloadType>( int requestID )
			where PayloadType : SSHPacketPayload
		{
			SSHPacketPayload payload =
				this.PacketIOManagerInternal.ReceivePayload
				(
					delegate( SSHPacketPayload __payload )
					{
						SFtpPayload receivedSFtpPayload = __payload as SFtpPayload;
						return ( receivedSFtpPayload != null && receivedSFtpPayload.RequestID == requestID );
					},
					typeof( PayloadType )
				);

			PayloadType requestResponsePayload = ( PayloadType ) payload;

			return requestResponsePayload;
		}

		/// <summary>
		/// Same matching as the generic form, but any of the listed types is accepted and the
		/// payload is returned untyped.
		/// </summary>
		public SSHPacketPayload ReceiveRequestPayload( int requestID, params Type[] payloadTypes )
		{
			SSHPacketPayload payload =
				this.PacketIOManagerInternal.ReceivePayload
				(
					delegate( SSHPacketPayload _payload )
					{
						SFtpPayload receivedSFtpPayload = _payload as SFtpPayload;
						return ( receivedSFtpPayload != null && receivedSFtpPayload.RequestID == requestID );
					},
					payloadTypes
				);

			return payload;
		}
		#endregion Private Members
	}

	/// <summary>
	/// Forward-only: the write offset starts at 0 and advances by each Write's count, and Length
	/// and Position report -1.
	/// </summary>
	public class SFtpWriteStream : Stream
	{
		protected SFtpClient SFtpClientInternal = null;
		protected byte[] HandleInternal = null;
		protected long CurrentOffsetInternal = 0;

		public SFtpWriteStream( SFtpClient sftpClient, byte[] handle )
		{
			this.SFtpClientInternal = sftpClient;
			this.HandleInternal = handle;

			this.CurrentOffsetInternal = 0;
		}

		/// <summary>
		/// The handle is cleared after closing, so a second Close passes null, which CloseHandle
		/// ignores.
		/// </summary>
		public override void Close()
		{
			this.SFtpClientInternal.CloseHandle( this.HandleInternal );
			this.HandleInternal = null;
			base.Close();
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		/// <summary>
		/// Nothing is buffered, because each Write sends its data straight away.
		/// </summary>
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
			// Assignments are ignored; the write offset moves only through Write.
			set
			{
			}
		}

		public override int Read( byte[] buffer, int offset, int count )
		{
			throw new NotSupportedException();
		}

		public override long Seek( long offset, SeekOrigin origin )
		{
			throw new NotSupportedException();
		}

		public override void SetLength( long value )
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Writes of 100 and then 50 bytes go to offsets 0 and 100, leaving the next write at 150.
		/// </summary>
		public override void Write( byte[] buffer, int offset, int count )
		{
			this.SFtpClientInternal.WriteFile( this.HandleInternal, this.CurrentOffsetInternal, buffer, offset, count );
			this.CurrentOffsetInternal += count;
		}
	}
}
