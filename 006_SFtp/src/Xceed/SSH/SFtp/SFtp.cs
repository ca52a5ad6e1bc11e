/*
 * Runs an SFTP client session over an SSHPacketIOManager. Connect registers the reply payload
 * types and exchanges INIT and VERSION, and it has to run before any request method. Each request
 * takes a fresh ID from the sequence generator, fills a payload, sends it and blocks in
 * ReceiveRequestPayload until a reply arrives with that RequestID and one of the expected types.
 * Most methods turn a status reply other than OK into an SFtpStatusResponseException. Missing
 * items give null attributes, and EOF ends directory and file reads. The effective server version
 * (3 or 6 behaviour) decides how attributes and existence are queried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	public class SFtp
	{
		protected SSHPacketIOManager PacketIOManagerInternal;
		protected ISSHTraceWriter TraceWriterInternal;

		// Initialization properties
		protected InitPayload ClientVersionInternal;
		protected VersionPayload ServerVersionInternal;
		/// <summary>
		/// -1 means the effective version is not known yet; the EffectiveServerVersion getter fills
		/// it from ServerVersionInternal on first use.
		/// </summary>
		protected int EffectiveServerVersionInternal;

		/// <summary>
		/// Supplies the RequestID for every request; replies are matched to requests only by this
		/// ID.
		/// </summary>
		protected ISSHSequenceNumberGenerator  RequestIDGeneratorInternal;

		public SFtp( )
		{
			this.EffectiveServerVersionInternal = -1;
		}

		public SSHPacketIOManager PacketIOManager
		{
			get
			{
				return this.PacketIOManagerInternal;
			}
		}

		public InitPayload ClientVersion
		{
			get
			{
				return this.ClientVersionInternal;
			}
		}

		public VersionPayload ServerVersion
		{
			get
			{
				return this.ServerVersionInternal;
			}
		}

		public int EffectiveServerVersion
		{
			get
			{
				// The value is cached only once a VERSION reply exists; before Connect the getter
				// keeps returning -1.
				if( ( this.EffectiveServerVersionInternal < 0 )
					&& ( this.ServerVersionInternal != null ) )
					this.EffectiveServerVersionInternal = this.ServerVersionInternal.Version;

				return this.EffectiveServerVersionInternal;
			}
		}

		/// <summary>
		/// Sends INIT with sftpVersion and waits for the VERSION reply. If the server's version
		/// equals the requested one it is accepted; otherwise only 3 or 6 are accepted. Example:
		/// asking for 6 and getting 4 throws UnsupportedSFtpVersionException, while asking for 5
		/// and getting 5 is accepted.
		/// </summary>
		public void Connect( int sftpVersion, SSHPacketIOManager packetIOManager, ISSHSequenceNumberGenerator sequenceNumberGenerator )
		{
			this.PacketIOManagerInternal = packetIOManager;
			this.RequestIDGeneratorInternal = sequenceNumberGenerator;
			this.TraceWriterInternal = packetIOManager.ConnectionManager.TraceWriter;

			// These registrations let the packet manager map the incoming SFTP packet IDs to the
			// reply classes that the request methods wait for.
			packetIOManager.AddPacketPayloadType<InitPayload>( InitPayload.PacketType );
			packetIOManager.AddPacketPayloadType<VersionPayload>( VersionPayload.PacketType );
			packetIOManager.AddPacketPayloadType<StatusResponsePayload>( StatusResponsePayload.PacketType );
			packetIOManager.AddPacketPayloadType<HandleResponsePayload>( HandleResponsePayload.PacketType );
			packetIOManager.AddPacketPayloadType<DataResponsePayload>( DataResponsePayload.PacketType );
			packetIOManager.AddPacketPayloadType<NameResponsePayload>( NameResponsePayload.PacketType );
			packetIOManager.AddPacketPayloadType<AttrsResponsePayload>( AttrsResponsePayload.PacketType );

			// Send Init
			this.ClientVersionInternal = new InitPayload( ) { Version = sftpVersion };
			packetIOManager.SendPayload( this.ClientVersionInternal );

			// Blocks until the server's VERSION packet arrives; its extension list is only traced
			// here.
			VersionPayload versionPayload = packetIOManager.ReceivePayload<VersionPayload>( );

			this.ServerVersionInternal = versionPayload;

			// The placeholders are swapped: {1} takes the client's version and {0} the server's.
			this.TraceWriterInternal.WriteLine( "SFtp.Connect(): Client requested version '{1}'. SFtp server specified version '{0}' of the SFtp protocol. Server extensions:",
				versionPayload.Version, this.ClientVersionInternal.Version );

			for( int i = 0, count = versionPayload.Extensions.Count; i < count; i++ )
				this.TraceWriterInternal.WriteLine( "  - {0}", versionPayload.Extensions[ i ] );

			int effectiveVersion = versionPayload.Version;

			if( effectiveVersion == this.ClientVersionInternal.Version )
				this.TraceWriterInternal.WriteLine( "SFtp.Connect(): Client and server agree on using version '{0}' of the SFtp protocol.", effectiveVersion );
			// Check that the version sent by the server is supported by Xceed.SSH.SFtp.
			else if( effectiveVersion == 3 || effectiveVersion == 6 )
				this.TraceWriterInternal.WriteLine( "SFtp.Connect(): Client agrees to use version '{0}' of the SFtp protocol.", effectiveVersion );
			else
				throw new UnsupportedSFtpVersionException( this.ClientVersionInternal.Version, effectiveVersion );
		}

		/// <summary>
		/// Sends nothing to the server and only drops the packet manager reference, so Connect must
		/// run again before further requests.
		/// </summary>
		public void Disconnect( )
		{
			//SFtp does not have a packet for disconnecting... 
			//since this is a TCP connection it will automatically be closed by the port forwarding or the session

			this.PacketIOManagerInternal = null;
		}

		/// <summary>
		/// The raw form: it returns the reply as received, either a NameResponsePayload or a
		/// StatusResponsePayload, and leaves interpreting it to the caller.
		/// </summary>
		public SSHPacketPayload GetRealPath( string path, SFtpConstants.RealPathControl? realPathControl, params string[] composePath )
		{
			RealPathPayload realPath = new RealPathPayload( );

			realPath.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			realPath.OriginalPath = path;
			realPath.ControlByte = realPathControl;
			realPath.ComposePaths.AddRange( composePath );

			this.PacketIOManagerInternal.SendPayload( realPath );

			return this.ReceiveRequestPayload( realPath.RequestID, typeof( NameResponsePayload ), typeof( StatusResponsePayload ) );
		}

		/// <summary>
		/// Convenience form with throwException and getAttributes both true, so a status reply
		/// throws and, below version 6, attributes are fetched separately.
		/// </summary>
		public string GetRealPath( string path, SFtpConstants.RealPathControl? realPathControl, out Attrs attributes, params string[] composePath )
		{
			SSHPacketPayload reply;

			return this.GetRealPath( path, realPathControl, true, true, out reply, out attributes, composePath );
		}

		/// <summary>
		/// Returns the first resolved name and its attributes. When the reply is a status and
		/// throwException is false, it returns null with null attributes and leaves the status in
		/// reply.
		/// </summary>
		public string GetRealPath( string path, SFtpConstants.RealPathControl? realPathControl,
			bool throwException, bool getAttributes, out SSHPacketPayload reply, out Attrs attributes, params string[] composePath )
		{
			reply = this.GetRealPath( path, realPathControl, composePath );

			NameResponsePayload nameResponse = reply as NameResponsePayload;

			if( nameResponse != null )
			{
				string outputPath = string.Empty;
				int count = nameResponse.FilenameAttributesPairs.Length;

				// We don't support recurring SSH2_FXP_NAME/SSH2_FXF_LONGNAME replies. There must be only 1.
				if( count > 0 )
				{
					// Only the first name/attributes pair is used; any further pairs in the reply
					// are ignored.
					outputPath = nameResponse.FilenameAttributesPairs[ 0 ].Filename;
					attributes = nameResponse.FilenameAttributesPairs[ 0 ].Attributes;

					// This reads the backing field rather than the property, so while it is still
					// -1 (the property not read yet) the test passes as well. The attributes from
					// the name reply are then replaced by a separate stat request made with no
					// flags.
					if( getAttributes && this.EffectiveServerVersionInternal < 6 )
						attributes = this.GetItemAttributes( outputPath, SFtpConstants.ValidAttributeFlags.None );
				}
				else
				{
					// An empty name list throws whatever throwException says, because there is no
					// path to return.
					throw new SFtpException( "GetRealPath()'s reply did not contain any filenames." );
				}

				return outputPath;
			}
			else if( throwException )
			{
				// The reply can only be a name or a status payload, so once the name case fails
				// this cast holds.
				StatusResponsePayload status = ( StatusResponsePayload )reply;
				throw new SFtpStatusResponseException( status, "SFtp.GetRealPath( {0} ) got a status: {1}: {2}.", path, status.Code, status.Message );
			}

			attributes = null;
			return null;
		}

		/// <summary>
		/// Stats a path. It returns the server's attributes, returns null when the status is
		/// NO_SUCH_FILE or NO_SUCH_PATH, and throws for every other status.
		/// </summary>
		public Attrs GetItemAttributes( string path, SFtpConstants.ValidAttributeFlags desiredAttributes )
		{
			GetFileAttributesPayload payload = new GetFileAttributesPayload( );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.Path = path;
			payload.Flags = desiredAttributes;

			this.PacketIOManagerInternal.SendPayload( payload );

			SSHPacketPayload reply = this.ReceiveRequestPayload( payload.RequestID, typeof( AttrsResponsePayload ), typeof( StatusResponsePayload ) );

			AttrsResponsePayload attrsPayload = reply as AttrsResponsePayload;

			if( attrsPayload != null )
			{
				return attrsPayload.Attributes;
			}
			else
			{
				StatusResponsePayload status = ( StatusResponsePayload )reply;

				// If the item doesn't exist, just return null instead of a StatusResponsePayload.
				if( ( status.Code == SFtpConstants.StatusResponse.SSH_FX_NO_SUCH_FILE )
					|| ( status.Code == SFtpConstants.StatusResponse.SSH_FX_NO_SUCH_PATH ) )
				{
					return null;
				}
				else
				{
					throw new SFtpStatusResponseException( status, "SFtp.GetItemAttributes( \"{0}\" ) got a status: {1}: {2}.", path, status.Code, status.Message );
				}
			}
		}

		/// <summary>
		/// The payload keeps the given Attrs object as is; any status other than OK throws.
		/// </summary>
		public void SetItemAttributes( string path, Attrs attributes )
		{
			SetFileAttributesPayload payload = new SetFileAttributesPayload( attributes );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.Path = path;

			this.PacketIOManagerInternal.SendPayload( payload );

			// The typed receive expects only a status reply to a set-attributes request.
			StatusResponsePayload reply = this.ReceiveRequestPayload<StatusResponsePayload>( payload.RequestID );

			if( reply.Code != SFtpConstants.StatusResponse.SSH_FX_OK )
			{
				throw new SFtpStatusResponseException( reply, "SFtp.SetItemAttributes( {0} ) got a status: {1}: {2}.", path, reply.Code, reply.Message );
			}
		}

		/// <summary>
		/// True only if the item exists and its type equals desiredType. Below version 6 a stat is
		/// used: a missing item gives null attributes, and any other status error is caught and
		/// also counts as not existing. From version 6 one realpath request with STAT_IF control
		/// resolves and stats the path, and its status errors are not caught.
		/// </summary>
		public bool ItemExists( string path, SFtpConstants.ItemType desiredType, out Attrs attributes )
		{
			bool exists;

			if( this.EffectiveServerVersion < 6 )
			{
				attributes = null;

				try
				{
					attributes = this.GetItemAttributes( path, SFtpConstants.ValidAttributeFlags.None );
					exists = ( attributes != null && attributes.Type == desiredType );
				}
				catch( SFtpStatusResponseException )
				{
					// Consider it as a non-existing item
					exists = false;
				}
			}
			else
			{
				this.GetRealPath( path, SFtpConstants.RealPathControl.SSH_FXRP_STAT_IF, out attributes );
				exists = ( attributes.Type == desiredType );
			}

			return exists;
		}

		public void RenameItem( string oldPath, string newPath, SFtpConstants.RenameFlags flags )
		{
			RenameFilePayload payload = new RenameFilePayload( );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.OldPath = oldPath;
			payload.NewPath = newPath;
			payload.Flags = flags;

			this.PacketIOManagerInternal.SendPayload( payload );

			StatusResponsePayload statusResponse = this.ReceiveRequestPayload<StatusResponsePayload>( payload.RequestID );

			if( statusResponse.Code != SFtpConstants.StatusResponse.SSH_FX_OK )
			{
				throw new SFtpStatusResponseException( statusResponse, "SFtp.RenameItem( \"{0}\", \"{1}\" ) got a status: {2}: {3}.", oldPath, newPath, statusResponse.Code, statusResponse.Message );
			}
		}

		/// <summary>
		/// Creates an empty file by opening it with CREATE_NEW and write access, then closing the
		/// returned handle at once. A status reply from the open throws before any handle exists.
		/// </summary>
		public void CreateFile( string path, Attrs attributes )
		{
			const SFtpConstants.AccessFlags access =
					SFtpConstants.AccessFlags.ACE4_WRITE_DATA | SFtpConstants.AccessFlags.ACE4_WRITE_ATTRIBUTES;

			const SFtpConstants.OpenFileFlags flags =
					SFtpConstants.OpenFileFlags.SSH_FXF_CREATE_NEW;

			byte[] handle = this.OpenFile(path, attributes, access, flags);
			this.CloseHandle(handle);
		}

		public void CreateDirectory( string path, Attrs attributes )
		{
			CreateDirectoryPayload payload = new CreateDirectoryPayload( );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.Path = path;
			payload.Attributes = attributes;

			this.PacketIOManagerInternal.SendPayload( payload );

			StatusResponsePayload reply = this.ReceiveRequestPayload<StatusResponsePayload>( payload.RequestID );

			if( reply.Code != SFtpConstants.StatusResponse.SSH_FX_OK )
			{
				throw new SFtpStatusResponseException( reply, "SFtp.CreateDirectory( \"{0}\" ) got a status: {1}: {2}.", path, reply.Code, reply.Message );
			}
		}

		public void RemoveFile( string path )
		{
			RemoveFilePayload payload = new RemoveFilePayload( );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.Filename = path;

			this.PacketIOManagerInternal.SendPayload( payload );

			StatusResponsePayload reply = this.ReceiveRequestPayload<StatusResponsePayload>( payload.RequestID );

			if( reply.Code != SFtpConstants.StatusResponse.SSH_FX_OK )
			{
				throw new SFtpStatusResponseException( reply, "SFtp.RemoveFile( \"{0}\" ) got a status: {1}: {2}.", path, reply.Code, reply.Message );
			}
		}

		public void RemoveDirectory( string path )
		{
			RemoveDirectoryPayload payload = new RemoveDirectoryPayload( );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.Path = path;

			this.PacketIOManagerInternal.SendPayload( payload );

			StatusResponsePayload reply = this.ReceiveRequestPayload<StatusResponsePayload>( payload.RequestID );

			if( reply.Code != SFtpConstants.StatusResponse.SSH_FX_OK )
			{
				throw new SFtpStatusResponseException( reply, "SFtp.RemoveDirectory( \"{0}\" ) got a status: {1}: {2}.", path, reply.Code, reply.Message );
			}
		}

		/// <summary>
		/// Returns the server's opaque handle bytes, which later directory reads use and
		/// CloseHandle must release.
		/// </summary>
		public byte[] OpenDirectory( string path )
		{
			OpenDirectoryPayload payload = new OpenDirectoryPayload( );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.Path = path;

			this.PacketIOManagerInternal.SendPayload( payload );

			SSHPacketPayload reply = this.ReceiveRequestPayload( payload.RequestID, typeof( HandleResponsePayload ), typeof( StatusResponsePayload ) );

			HandleResponsePayload handleReply = reply as HandleResponsePayload;

			if( handleReply != null )
			{
				return handleReply.Handle;
			}
			else
			{
				StatusResponsePayload status = ( StatusResponsePayload )reply;
				throw new SFtpStatusResponseException( status, "SFtp.OpenDirectory( \"{0}\" ) got a status: {1}: {2}.", path, status.Code, status.Message );
			}
		}

		public byte[] OpenFile( string path, Attrs attributes, SFtpConstants.AccessFlags desiredAccess, SFtpConstants.OpenFileFlags flags )
		{
			OpenFilePayload payload = new OpenFilePayload( );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.Filename = path;
			payload.DesiredAccess = desiredAccess;
			payload.Flags = flags;
			payload.Attributes = attributes;

			// The version check only changes the trace line; below 6 it also logs how the access
			// and flags convert to the version 3 open flags.
			if( this.EffectiveServerVersion >= 6 )
			{
				this.TraceWriterInternal.WriteLine( "SFtp.OpenFile() '{0}', Access: '{1}', Flags: '{2}'", payload.Filename, payload.DesiredAccess, payload.Flags );
			}
			else
			{
				this.TraceWriterInternal.WriteLine( "SFtp.OpenFile() '{0}', Access: '{1}', Flags: '{2}', V3 Flags: '{3}'", 
					payload.Filename, payload.DesiredAccess, payload.Flags, OpenFilePayload.ToOpenFileFlagsV3( payload.DesiredAccess, payload.Flags ) );
			}

			this.PacketIOManagerInternal.SendPayload( payload );

			SSHPacketPayload reply = this.ReceiveRequestPayload( payload.RequestID, typeof( HandleResponsePayload ), typeof( StatusResponsePayload ) );

			HandleResponsePayload handleReply = reply as HandleResponsePayload;

			if( handleReply != null )
			{
				return handleReply.Handle;
			}
			else
			{
				StatusResponsePayload status = ( StatusResponsePayload )reply;
				throw new SFtpStatusResponseException( status, "SFtp.OpenFile( \"{0}\" ) got a status: {1}: {2}.", path, status.Code, status.Message );
			}
		}

		/// <summary>
		/// The status reply is consumed so it is not left waiting, but its code is not checked, so
		/// a failed close raises nothing here.
		/// </summary>
		public void CloseHandle( byte[] handle )
		{
			CloseHandlePayload payload = new CloseHandlePayload( );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.Handle = handle;

			this.PacketIOManagerInternal.SendPayload( payload );

			this.ReceiveRequestPayload<StatusResponsePayload>( payload.RequestID );
		}

		/// <summary>
		/// This internal method block-reads all items of a directory.
		/// </summary>
		/// <param name="path">The path to the directory.</param>
		/// <returns>The items found, or an empty array if there were no items.</returns>
		public NameResponsePayload[] ReadDirectory( string path )
		{
			// If the open throws there is no handle to release; once it succeeds, the finally
			// block closes the handle even if reading fails.
			byte[] handle = this.OpenDirectory( path );
			NameResponsePayload[] items;
			try
			{
				items = this.ReadDirectory( handle );
			}
			finally
			{
				this.CloseHandle( handle );
			}

			return items;
		}

		/// <summary>
		/// Sends read requests on the handle until the server ends the listing, collecting each
		/// name reply as one array element. Example: two name batches followed by an EOF status
		/// take three requests and return two elements.
		/// </summary>
		public NameResponsePayload[] ReadDirectory( byte[] handle )
		{
			List<NameResponsePayload> items = new List<NameResponsePayload>( );

			// One payload object is reused; each loop pass gives it a new RequestID before
			// sending.
			ReadDirectoryPayload payload = new ReadDirectoryPayload( );

			for( ; ; )
			{
				payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
				payload.Handle = handle;

				this.PacketIOManagerInternal.SendPayload( payload );

				SSHPacketPayload reply = this.ReceiveRequestPayload( payload.RequestID, typeof( NameResponsePayload ), typeof( StatusResponsePayload ) );

				NameResponsePayload nameReply = reply as NameResponsePayload;

				if( nameReply != null )
				{
					items.Add( nameReply );

					// A name reply flagged EndOfList stops the loop without waiting for a separate
					// EOF status.
					if( nameReply.EndOfList )
						break;
				}
				else if( ( ( StatusResponsePayload )reply ).Code == SFtpConstants.StatusResponse.SSH_FX_EOF )
				{
					break;
				}
				else
				{
					StatusResponsePayload status = ( StatusResponsePayload )reply;
					throw new SFtpStatusResponseException( status, "SFtp.ReadDirectory( <handle>) got a status: {0}: {1}.", status.Code, status.Message );
				}
			}

			return items.ToArray( );
		}

		/// <summary>
		/// Sends count bytes of buffer, starting at bufferOffset, to the file at offset; any status
		/// other than OK throws.
		/// </summary>
		public void WriteFile( byte[] handle, long offset, byte[] buffer, int bufferOffset, int count )
		{
			WriteFilePayload payload = new WriteFilePayload( );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.Handle = handle;
			payload.Offset = offset;
			payload.Data = buffer;
			payload.DataOffset = bufferOffset;
			payload.DataCount = count;

			this.PacketIOManagerInternal.SendPayload( payload );

			StatusResponsePayload reply = this.ReceiveRequestPayload<StatusResponsePayload>( payload.RequestID );

			if( reply.Code != SFtpConstants.StatusResponse.SSH_FX_OK )
			{
				throw new SFtpStatusResponseException( reply, "SFtp.WriteFile() got a status: {0}: {1}.", reply.Code, reply.Message );
			}
		}

		/// <summary>
		/// Returns how many bytes the server sent, which can be fewer than count, and returns 0 at
		/// end of file. The bytes are copied into buffer starting at bufferOffset.
		/// </summary>
		public int ReadFile( byte[] handle, long offset, byte[] buffer, int bufferOffset, int count )
		{
			ReadFilePayload payload = new ReadFilePayload( );

			payload.RequestID = this.RequestIDGeneratorInternal.PacketSequenceNumber;
			payload.Handle = handle;
			payload.Offset = offset;
			payload.ReadLength = count;

			this.PacketIOManagerInternal.SendPayload( payload );

			SSHPacketPayload reply = this.ReceiveRequestPayload( payload.RequestID, typeof( DataResponsePayload ), typeof( StatusResponsePayload ) );

			DataResponsePayload dataReply = reply as DataResponsePayload;

			if( dataReply != null )
			{
				// The copy length comes from the reply, not from count, so a short read fills only
				// part of the requested range.
				int readCount = dataReply.Data.Length;
				Buffer.BlockCopy( dataReply.Data, 0, buffer, bufferOffset, readCount );
				return readCount;
			}
			else
			{
				StatusResponsePayload status = ( StatusResponsePayload )reply;

				// When reaching the end of the file, return 0 bytes read to indicate the end of the file.
				if( status.Code == SFtpConstants.StatusResponse.SSH_FX_EOF )
					return 0;

				throw new SFtpStatusResponseException( status, "SFtp.ReadFile() got a status: {0}: {1}.", status.Code, status.Message );
			}
		}

		/// <summary>
		/// Waits for the reply whose RequestID matches, ignoring payloads that are not SFTP
		/// payloads, and casts it to the single expected type.
		/// </summary>
		protected PayloadType ReceiveRequestPayload<PayloadType>( int requestID )
			where PayloadType : SSHPacketPayload
		{
			Predicate<SSHPacketPayload> payloadFilter =
				( received =>
				{
					SFtpPayload sftpPayload = received as SFtpPayload;
					return ( ( sftpPayload != null ) && ( sftpPayload.RequestID == requestID ) );
				} );
			return ( PayloadType )this.PacketIOManagerInternal.ReceivePayload( payloadFilter, typeof( PayloadType ) );
		}

		/// <summary>
		/// Same RequestID filter as the generic form, but accepts any of several reply types and
		/// leaves the caller to test which one arrived.
		/// </summary>
		public SSHPacketPayload ReceiveRequestPayload( int requestID, params Type[ ] payloadTypes )
		{
			Predicate<SSHPacketPayload> payloadFilter =
				( received =>
				{
					SFtpPayload sftpPayload = received as SFtpPayload;
					return ( ( sftpPayload != null ) && ( sftpPayload.RequestID == requestID ) );
				} );
			return this.PacketIOManagerInternal.ReceivePayload( payloadFilter, payloadTypes );
		}
	}
}
