/*
 * Represents a directory on an SFtp server as a file-system folder, using backslash paths whose
 * full name ends with a separator. Attributes are cached in m_info. A getter asks the server
 * through the session's client only when the value it needs is missing. A setter changes only the
 * cache and marks the changed fields in ForcedValidAttributeFlags. Those marked fields are sent to
 * the server when the outermost BeginUpdate/EndUpdate pair closes, and DoRefresh is skipped while
 * a pair is open. Children come from one directory read, and each regular file or subfolder entry
 * is wrapped, leaving out "." and "..".
 */
using System;
using System.IO;
using System.Collections.Generic;

using Xceed.FileSystem;
using Xceed.SSH.SFtp;
using Xceed.SSH.Core;
using Path = Xceed.Utils.Paths.Path;

namespace Xceed.SSH.Client
{
	public class SFtpFolder : AbstractFolder, IBatchUpdateable
	{
		private SFtpSession m_session;
		/// <summary>
		/// Parent path used to build rename targets and the ParentFolder object; it becomes a
		/// single backslash when the path yields no parent text.
		/// </summary>
		private string m_parentFolder;
		/// <summary>
		/// Starts and ends with a backslash once any constructor has run, so child paths are built
		/// by appending a name directly.
		/// </summary>
		private string m_fullName;
		/// <summary>
		/// Empty only for the root, which is how DoIsRoot, DoParentFolder and DoRootFolder
		/// recognise it.
		/// </summary>
		private string m_name;

		private Attrs m_info;
		/// <summary>
		/// Nesting depth of BeginUpdate calls; while it is above zero, DoRefresh leaves m_info
		/// untouched so pending local changes survive.
		/// </summary>
		private long m_references;
    
		public SFtpFolder( SFtpSession session )
			: this( session, "" )
		{
		}

		public SFtpFolder( SFtpSession session, string fullName )
		{
			if( session == null )
				throw new ArgumentNullException( "session" );

			if( fullName == null )
				throw new ArgumentNullException( "fullName" );

			m_session = session;
      
			SFtpClient client = session.SFtpClient;

			Attrs actualAttrib;
			// The server resolves the path and reports the item's type through actualAttrib, which
			// also seeds the cache below.
			m_fullName = client.GetRealPath( fullName, out actualAttrib );

			if( actualAttrib.Type != SFtpConstants.ItemType.Directory && actualAttrib.Type != SFtpConstants.ItemType.Unknown )
			{
				string msg = string.Format( "SFtpFolder: Can't represent '{0}' as a folder because it already exists as a '{1}'.", fullName, actualAttrib.Type );
				throw new FileSystemException( msg );
			}

			// The folder has been found or possibly does not yet exist (hence the Unknown type).
			// Make sure it is a Directory by default as this is a folder, but do not
			// replace actualAttrib with it in order to keep the existing values
			// that might otherwise be overwritten by DoRefresh.
			actualAttrib.Type = SFtpConstants.ItemType.Directory;

			m_name = Path.GetFileNameSimple( m_fullName );
			m_parentFolder = Path.GetDirectoryNameSimple( m_fullName );

			if( string.IsNullOrEmpty( m_parentFolder ) )
				m_parentFolder = @"\";

			// Add the trailing folder separator, if missing.
			m_fullName = @"\" + m_fullName.TrimStart( new char[] { '\\' } ).TrimEnd( new char[] { '\\' } ) + '\\';

			// Seeds the cache from the attributes GetRealPath returned and clears any forced
			// flags, so building the object needs no second attribute request.
			DoRefresh( actualAttrib );
		}
    
		#region Internal members

		/// <summary>
		/// Builds a folder from a listing entry without asking the server; for example, parent
		/// "\home\" and name "docs" give a parent of "\home" and a full name of "\home\docs\", and
		/// parent "\" gives "\docs\".
		/// </summary>
		internal SFtpFolder( SFtpSession session, string parentFolder, string name, Attrs info )
		{
			if( session == null )
				throw new ArgumentNullException( "session" );

			if( parentFolder == null )
				throw new ArgumentNullException( "parentFolder" );

			if( name == null )
				throw new ArgumentNullException( "item" );

			// An empty name would make the folder look like the root.
			if( name.Length == 0 )
				throw new ArgumentException( "The folder name cannot be empty.", "name" );

			m_session = session;
			m_name = name;
			m_parentFolder = @"\" + parentFolder.TrimStart( new char[] { '\\' } ).TrimEnd( new char[] { '\\' } );
			m_fullName = m_parentFolder.TrimEnd( new char[] { '\\' } ) + @"\" + m_name + @"\";

			DoRefresh( info );
		}

		#endregion

		#region Public properties

        public override string HostedFullName
        {
            get { return m_session.ComputeHostedFullName( this ); }
        }

        public SFtpSession Session
		{
			get
			{
				return m_session;
			}
		}

		#endregion

		#region Protected and internal properties
	
		protected override FileAttributes DoAttributes
		{
            get
            {
                // The server is asked only on a cache miss, and the full attribute set it returns
                // replaces m_info so the time getters can reuse it; when nothing comes back,
                // Normal is returned without caching.
                if( !m_info.FileAttributes.HasValue )
                {
                    SFtpClient client = m_session.SFtpClient;
                    Attrs attrs = client.GetFileAttributes( m_fullName, SFtpConstants.ValidAttributeFlags.Size | SFtpConstants.ValidAttributeFlags.Permissions | SFtpConstants.ValidAttributeFlags.AccessDateTime | SFtpConstants.ValidAttributeFlags.CreateDateTime | SFtpConstants.ValidAttributeFlags.ModifyDateTime | SFtpConstants.ValidAttributeFlags.ExtendedAttributes );
                    if( attrs != null )
                    {
                        m_info = attrs;
                    }
                    else
                    {
                        return FileAttributes.Normal;
                    }
                }

                FileAttributes attributes = SFtpSession.ToFileSystemFileAttributes( m_info );

                return attributes;
            }

			set
			{
				// The sub-folders are not affected, they keep their existing attributes.
			    SFtpConstants.FileAttributeBits attributes = SFtpSession.ToSFtpFileAttributes( value );
			    // Only a real change marks FileAttributes for the next EndUpdate, so assigning the
			    // current value sends nothing.
			    if( m_info.FileAttributes != attributes )
			    {
			        m_info.FileAttributes = attributes;

			        // GetValueOrDefault treats "nothing pending" as no flags, so the new flag is
			        // OR-ed onto the fields already marked.
			        SFtpConstants.ValidAttributeFlags validAttributeFlags = m_info.ForcedValidAttributeFlags.GetValueOrDefault();
			        m_info.ForcedValidAttributeFlags = validAttributeFlags | SFtpConstants.ValidAttributeFlags.FileAttributes;
			    }
			}
		}

		protected override bool DoHasCreationDateTime
		{
			get
			{
				// Needs a server using SFtp protocol version 6 or later in addition to the base
				// class allowing creation times.
				return ( ( m_session.SFtpClient.SFtpServerProtocolVersion >= 6 ) && ( base.DoHasCreationDateTime == true ) );
	        }
		}

		protected override DateTime DoCreationDateTime
		{
            get
            {
                // Uses the same lazy fetch as DoAttributes; DateTime.MinValue is returned when the
                // server gives no attributes.
                if( !m_info.CreateDateTime.HasValue )
                {
                    SFtpClient client = m_session.SFtpClient;
                    Attrs attrs = client.GetFileAttributes( m_fullName, SFtpConstants.ValidAttributeFlags.Size | SFtpConstants.ValidAttributeFlags.Permissions | SFtpConstants.ValidAttributeFlags.AccessDateTime | SFtpConstants.ValidAttributeFlags.CreateDateTime | SFtpConstants.ValidAttributeFlags.ModifyDateTime | SFtpConstants.ValidAttributeFlags.ExtendedAttributes );
                    if( attrs != null )
                    {
                        m_info = attrs;
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                }

                return m_info.CreateDateTime.Value;
            }

			set
			{
				m_info.CreateDateTime = value;

                SFtpConstants.ValidAttributeFlags validAttributeFlags = m_info.ForcedValidAttributeFlags.GetValueOrDefault();
                // ExtendedAttributes is marked along with the time, so both go out in the same set
                // request at EndUpdate.
                m_info.ForcedValidAttributeFlags = validAttributeFlags | SFtpConstants.ValidAttributeFlags.CreateDateTime | SFtpConstants.ValidAttributeFlags.ExtendedAttributes;
			}
		}

		protected override DateTime DoLastAccessDateTime
		{
            get
            {
                // A missing access time triggers the same full fetch, with MinValue returned when
                // the server gives nothing.
                if( !m_info.AccessDateTime.HasValue )
                {
                    SFtpClient client = m_session.SFtpClient;
                    Attrs attrs = client.GetFileAttributes( m_fullName, SFtpConstants.ValidAttributeFlags.Size | SFtpConstants.ValidAttributeFlags.Permissions | SFtpConstants.ValidAttributeFlags.AccessDateTime | SFtpConstants.ValidAttributeFlags.CreateDateTime | SFtpConstants.ValidAttributeFlags.ModifyDateTime | SFtpConstants.ValidAttributeFlags.ExtendedAttributes );
                    if( attrs != null )
                    {
                        m_info = attrs;
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                }

				return m_info.AccessDateTime.Value;
            }

			set
			{
				m_info.AccessDateTime = value;

                SFtpConstants.ValidAttributeFlags validAttributeFlags = m_info.ForcedValidAttributeFlags.GetValueOrDefault();
                m_info.ForcedValidAttributeFlags = validAttributeFlags | SFtpConstants.ValidAttributeFlags.AccessDateTime | SFtpConstants.ValidAttributeFlags.ExtendedAttributes;
			}
		}

		protected override DateTime DoLastWriteDateTime
		{
            get
            {
                // A missing modify time triggers the same full fetch, with MinValue returned when
                // the server gives nothing.
                if( !m_info.ModifyDateTime.HasValue )
                {
                    SFtpClient client = m_session.SFtpClient;
                    Attrs attrs = client.GetFileAttributes( m_fullName, SFtpConstants.ValidAttributeFlags.Size | SFtpConstants.ValidAttributeFlags.Permissions | SFtpConstants.ValidAttributeFlags.AccessDateTime | SFtpConstants.ValidAttributeFlags.CreateDateTime | SFtpConstants.ValidAttributeFlags.ModifyDateTime | SFtpConstants.ValidAttributeFlags.ExtendedAttributes );
                    if( attrs != null )
                    {
                        m_info = attrs;
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                }

                return m_info.ModifyDateTime.Value;
            }

			set
			{
				m_info.ModifyDateTime = value;

                SFtpConstants.ValidAttributeFlags validAttributeFlags = m_info.ForcedValidAttributeFlags.GetValueOrDefault();
                m_info.ForcedValidAttributeFlags = validAttributeFlags | SFtpConstants.ValidAttributeFlags.ModifyDateTime | SFtpConstants.ValidAttributeFlags.ExtendedAttributes;
            }
        }

		protected override bool DoExists
		{
			get
			{
				try
				{
					// SSH failures surface as a FileSystemIOException tied to this folder, while
					// any other exception is treated as the folder not existing.
					return m_session.SFtpClient.FolderExists( m_fullName );
				}
				catch( SSHException e )
				{
					throw new FileSystemIOException( this, e );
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
					// Renames within the same parent; for example, parent "\home" and value "new"
					// give "\home\new" on the server and a full name of "\home\new\".
					string renamedFullName = m_parentFolder.TrimEnd( new char[] { '\\' } ) + @"\" + value;
          
					m_session.SFtpClient.RenameItem( m_fullName, renamedFullName );

					// Name and path change only after RenameItem succeeds, so a failed rename
					// leaves the object on its old path.
					m_name = value;
					m_fullName = renamedFullName + @"\";
				}
				catch( SSHException e )
				{
					throw new FileSystemIOException( "An error occurred while renaming a folder.", this, e );
				}
			}
		}

		protected override AbstractFolder DoParentFolder
		{
			get
			{
				// The root has no parent; other folders get a new object through the public
				// constructor, which asks the server again.
				if( m_name.Length == 0 )
					return null;

				return new SFtpFolder( m_session, m_parentFolder );
			}
		}

		protected override AbstractFolder DoRootFolder
		{
			get
			{
				if( m_name.Length == 0 )
					return this;
        
				// Any non-root folder returns a freshly resolved root object rather than a shared
				// one.
				return new SFtpFolder( m_session, @"\" );
			}
		}

		protected override bool DoIsRoot
		{
			get
			{
				return ( m_name.Length == 0 );
			}
		}

		protected override IBatchUpdateable BatchUpdateable
		{
			get
			{
				// Hands out this folder's own nesting counter and attribute flush as its batch
				// interface.
				return this;
			}
		}

		#endregion

		#region Protected and internal methods

		// session is not used.
		protected override void DoRefresh( FileSystemEventsSession session )
		{
			// Do not refresh if a batch operation is in progress, otherwise we
			// would lose our changes.
			if( m_references > 0 )
				return;

			SFtpClient client = m_session.SFtpClient;
			// Requests the full set of attribute fields, and the DoRefresh overload then replaces
			// the cache and drops pending marks.
			Attrs attrs = client.GetFolderAttributes( m_fullName, SFtpConstants.ValidAttributeFlags.Size | SFtpConstants.ValidAttributeFlags.Permissions | SFtpConstants.ValidAttributeFlags.AccessDateTime | SFtpConstants.ValidAttributeFlags.CreateDateTime | SFtpConstants.ValidAttributeFlags.ModifyDateTime | SFtpConstants.ValidAttributeFlags.ExtendedAttributes );

			DoRefresh( attrs );
      	}

		protected void DoRefresh( Attrs info )
		{
            // Non-null info replaces the cache outright and discards pending marks, since freshly
            // read values have nothing left to send; null keeps or creates an Attrs object, clears
            // it and types it as a directory.
            if( info != null )
            {
                m_info = info;
                m_info.ForcedValidAttributeFlags = null;
                return;
            }

			// Other than name (which isn't part of the information kept in m_info),
			// everything's set to default.
			if( m_info == null )
				m_info = new Attrs();
			else
				m_info.Clear();

			m_info.Type = SFtpConstants.ItemType.Directory;
		}
    
		// session is not used.
		protected override void DoCreate( FileSystemEventsSession session )
		{
			try
			{
				SFtpClient client = m_session.SFtpClient;
				// The cached attributes, including any set before creation, go with the create
				// request.
				client.CreateDirectory( m_fullName, m_info );
			}
			catch( SSHException e )
			{
				throw new FileSystemIOException( "An error occurred while creating a folder.", this, e );
			}
		}

		// session is not used.
		protected override void DoDelete( FileSystemEventsSession session )
		{
			try
			{
				SFtpClient client = m_session.SFtpClient;
  
				client.RemoveDirectory( m_fullName );

				// The cache is cleared only after the server removed the directory.
				m_info.Clear();
			}
			catch( SSHException e )
			{
				throw new FileSystemIOException( "An error occurred while deleting a folder.", this, e );
			}
		}
    
		// session is not used.
		protected override FileSystemItem[] DoGetChildItems( FileSystemEventsSession session )
		{
			List<FileSystemItem> aSubItems = new List<FileSystemItem>();

			try
			{
				SFtpClient client = m_session.SFtpClient;
				// The listing arrives as several name-response pages, and every entry of every
				// page is examined.
				NameResponsePayload[] paginatedFilenameAttributesList = client.ReadDirectory( m_fullName );

				foreach( NameResponsePayload packet in paginatedFilenameAttributesList )
				{
					foreach( FilenameAttributesPair fileEntry in packet.FilenameAttributesPairs )
					{
						// Only regular files and directories become children; entries of any other
						// type are left out, as are "." and "..".
						if( fileEntry.Attributes.Type == SFtpConstants.ItemType.RegularFile )
						{
							SFtpFile file = new SFtpFile( m_session, m_fullName, fileEntry.Filename, fileEntry.Attributes );

							aSubItems.Add( file );
						}
						else if( ( fileEntry.Attributes.Type == SFtpConstants.ItemType.Directory ) && 
							( StringComparer.OrdinalIgnoreCase.Compare( fileEntry.Filename, ".." ) != 0 ) &&
							( StringComparer.OrdinalIgnoreCase.Compare( fileEntry.Filename, "." ) != 0 ) )
						{
							// Each child is built from its listing attributes, so no extra request
							// is made per entry.
							SFtpFolder subFolder = new SFtpFolder( m_session, m_fullName, fileEntry.Filename, fileEntry.Attributes );

							aSubItems.Add( subFolder );
						}
					}
				}

				return aSubItems.ToArray();
			}
			catch( SSHException e )
			{
				throw new FileSystemIOException( "An error occurred while creating a folder.", this, e );
			}
		}

		// session is not used.
		protected override AbstractFile DoGetFile( FileSystemEventsSession session, string fileName )
		{
			// Because m_fullName ends with a backslash, folder "\home\" with "a.txt" gives
			// "\home\a.txt"; the name itself is not checked.
			return new SFtpFile( m_session, m_fullName + fileName );
		}
    
		// session is not used.
		protected override AbstractFolder DoGetFolder( FileSystemEventsSession session, string folderName )
		{
			return new SFtpFolder( m_session, m_fullName + folderName );
		}
    
		public override bool IsSameAs( FileSystemItem target )
		{
			var targetSFtpFolder = target as SFtpFolder;
			if( targetSFtpFolder == null )
				return false;

			// Two folders match only on the same session object and an ordinal, case-sensitive
			// path match, so paths that differ only in case are different folders.
			return ( ReferenceEquals( targetSFtpFolder.m_session, m_session ) && ( targetSFtpFolder.FullName == m_fullName ) );
		}

		protected override bool IsPathRooted( string path )
		{
			// Only a leading backslash counts as rooted, so a path starting with a forward slash
			// is treated as relative.
			return ( path.StartsWith( @"\" ) == true );
		}

		#endregion

		#region IBatchUpdateable

		public void BeginUpdate()
		{
			BeginUpdate( null, null );
		}

		public void BeginUpdate( FileSystemEvents events, object userData )
		{
			// Calls nest, and changes are held until every BeginUpdate has a matching EndUpdate.
			m_references++;
		}

		public void EndUpdate()
		{
			EndUpdate( null, null );
		}

		public void EndUpdate( FileSystemEvents events, object userData )
		{
			bool lastEndCalled = false;
			// An EndUpdate at depth zero is ignored; only the call that takes the depth from one
			// to zero sends changes.
			if( m_references > 0 )
			{
				m_references--;
				if( m_references == 0 )
				{
					lastEndCalled = true;
					m_references = 0;
				}
			}

            // Sends just the fields the setters marked, using the cached values.
            if( lastEndCalled == true && m_info.ForcedValidAttributeFlags.HasValue )
            {
                try
                {
                    SFtpClient client = m_session.SFtpClient;
                    client.SetFolderAttributes( m_fullName, m_info, m_info.ForcedValidAttributeFlags.Value );
                }
                catch( SFtpStatusResponseException )
                {
                    // Do not error for server error, the folder attributes have been updated locally.
                }

                // Marks are cleared even after a server error, so a rejected change is not retried
                // by a later EndUpdate.
                m_info.ForcedValidAttributeFlags = null;
            }
		}

		#endregion

  } //SFtpFolder
} //namespace
