using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Xceed.SSH.Core;

using ValidAttributeFlags = Xceed.SSH.SFtp.SFtpConstants.ValidAttributeFlags;
using FileAttributeBits = Xceed.SSH.SFtp.SFtpConstants.FileAttributeBits;
using ItemType = Xceed.SSH.SFtp.SFtpConstants.ItemType;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// The ATTRS structure of the SFtp protocol, encoded for Version 3 (filexfer-02) or 6 (filexfer-13).
	/// The flags and values are kept in version 6 terms; version 3 flags and the file type are translated.
	/// </summary>
	public class Attrs
	{
		#region Constants

		// Version 3 flags.
		private const uint SSH_FILEXFER_ATTR_ACMODTIME_V3 = 0x00000008;
		private const ValidAttributeFlags ValidFlagsV3 =
			ValidAttributeFlags.SSH_FILEXFER_ATTR_SIZE | ValidAttributeFlags.SSH_FILEXFER_ATTR_UIDGID |
			ValidAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS | ValidAttributeFlags.SSH_FILEXFER_ATTR_EXTENDED;

		// The file type bits of the permissions (POSIX S_IFMT).
		private const uint S_IFMT = 0xF000;
		private const uint S_IFIFO = 0x1000;
		private const uint S_IFCHR = 0x2000;
		private const uint S_IFDIR = 0x4000;
		private const uint S_IFBLK = 0x6000;
		private const uint S_IFREG = 0x8000;
		private const uint S_IFLNK = 0xA000;
		private const uint S_IFSOCK = 0xC000;

		private const FileAttributeBits AllFileAttributeBits = ( FileAttributeBits )0x00000FFF;

		private static readonly DateTime Epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

		#endregion

		#region Constructor

		public Attrs()
		{
			this.Version = 6;
			this.Clear();
		}

		#endregion

		#region Public members

		public int Version;

		/// <summary>When set, the flags (and so the values) that writing sends instead of ValidAttributeFlags.</summary>
		public ValidAttributeFlags? ForcedValidAttributeFlags;

		public ItemType Type;

		public ValidAttributeFlags ValidAttributeFlags
		{
			get { return m_validAttributeFlags; }
		}

		public long? Size
		{
			get { return m_size; }
			set { m_size = value; this.SetFlag( ValidAttributeFlags.SSH_FILEXFER_ATTR_SIZE, value.HasValue ); }
		}

		public DateTime? AccessDateTime
		{
			get { return m_accessTime; }
			set { m_accessTime = value; this.SetTimeFlag( ValidAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME, value.HasValue ); }
		}

		public DateTime? CreateDateTime
		{
			get { return m_createTime; }
			set { m_createTime = value; this.SetTimeFlag( ValidAttributeFlags.SSH_FILEXFER_ATTR_CREATETIME, value.HasValue ); }
		}

		public DateTime? ModifyDateTime
		{
			get { return m_modifyTime; }
			set { m_modifyTime = value; this.SetTimeFlag( ValidAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME, value.HasValue ); }
		}

		public FileAttributeBits? FileAttributes
		{
			get { return m_fileAttributes; }
			set { m_fileAttributes = value; this.SetFlag( ValidAttributeFlags.SSH_FILEXFER_ATTR_FILEATTRIBUTES, value.HasValue ); }
		}

		/// <summary>The bits of FileAttributes that hold a value; all of them for bits set here.</summary>
		public FileAttributeBits? ValidFileAttributes
		{
			get
			{
				if( m_validFileAttributes.HasValue || !m_fileAttributes.HasValue )
					return m_validFileAttributes;

				return AllFileAttributeBits;
			}
			set { m_validFileAttributes = value; }
		}

		public void Clear()
		{
			this.ForcedValidAttributeFlags = null;
			this.Type = ItemType.SSH_FILEXFER_TYPE_UNKNOWN;

			m_validAttributeFlags = ValidAttributeFlags.None;
			m_size = null;
			m_allocationSize = 0;
			m_uid = 0;
			m_gid = 0;
			m_owner = null;
			m_group = null;
			m_permissions = 0;
			m_accessTime = null;
			m_createTime = null;
			m_modifyTime = null;
			m_changeTime = null;
			m_acl = null;
			m_fileAttributes = null;
			m_validFileAttributes = null;
			m_textHint = 0;
			m_mimeType = null;
			m_linkCount = 0;
			m_untranslatedName = null;
			m_extensions.Clear();
		}

		public static int GetSize( Attrs attrs )
		{
			using( MemoryStream stream = new MemoryStream() )
			{
				return attrs.WritePayload( stream );
			}
		}

		public void ReadPayload( Stream stream, ref int count )
		{
			this.Clear();

			if( this.Version < 4 )
				this.ReadV3( stream, ref count );
			else
				this.ReadV6( stream, ref count );
		}

		public int WritePayload( Stream stream )
		{
			ValidAttributeFlags flags = this.ForcedValidAttributeFlags ?? m_validAttributeFlags;

			if( this.Version < 4 )
				return this.WriteV3( flags, stream );

			return this.WriteV6( flags, stream );
		}

		#endregion

		#region Version 3

		private void ReadV3( Stream stream, ref int count )
		{
			uint flags = ( uint )SSHUInt32.Read( stream, ref count );

			if( ( flags & ( uint )ValidAttributeFlags.SSH_FILEXFER_ATTR_SIZE ) != 0 )
				this.Size = SSHUInt64.Read( stream, ref count );

			if( ( flags & ( uint )ValidAttributeFlags.SSH_FILEXFER_ATTR_UIDGID ) != 0 )
			{
				m_uid = ( uint )SSHUInt32.Read( stream, ref count );
				m_gid = ( uint )SSHUInt32.Read( stream, ref count );
				this.SetFlag( ValidAttributeFlags.SSH_FILEXFER_ATTR_UIDGID, true );
			}

			if( ( flags & ( uint )ValidAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS ) != 0 )
			{
				m_permissions = ( uint )SSHUInt32.Read( stream, ref count );
				this.SetFlag( ValidAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS, true );
				this.Type = TypeFromPermissions( m_permissions );
			}

			if( ( flags & SSH_FILEXFER_ATTR_ACMODTIME_V3 ) != 0 )
			{
				m_accessTime = FromUnixTime( ( uint )SSHUInt32.Read( stream, ref count ), 0 );
				m_modifyTime = FromUnixTime( ( uint )SSHUInt32.Read( stream, ref count ), 0 );
				this.SetFlag( ValidAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME | ValidAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME, true );
			}

			if( ( flags & ( uint )ValidAttributeFlags.SSH_FILEXFER_ATTR_EXTENDED ) != 0 )
				this.ReadExtensions( stream, ref count );
		}

		private int WriteV3( ValidAttributeFlags flags, Stream stream )
		{
			uint flagsV3 = ( uint )( flags & ValidFlagsV3 );
			bool times = ( flags & ( ValidAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME | ValidAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME ) ) != 0;

			if( times )
				flagsV3 |= SSH_FILEXFER_ATTR_ACMODTIME_V3;

			int wrote = SSHUInt32.Write( ( int )flagsV3, stream );

			if( ( flagsV3 & ( uint )ValidAttributeFlags.SSH_FILEXFER_ATTR_SIZE ) != 0 )
				wrote += SSHUInt64.Write( m_size ?? 0, stream );

			if( ( flagsV3 & ( uint )ValidAttributeFlags.SSH_FILEXFER_ATTR_UIDGID ) != 0 )
			{
				wrote += SSHUInt32.Write( ( int )m_uid, stream );
				wrote += SSHUInt32.Write( ( int )m_gid, stream );
			}

			if( ( flagsV3 & ( uint )ValidAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS ) != 0 )
				wrote += SSHUInt32.Write( ( int )m_permissions, stream );

			if( times )
			{
				// Version 3 sends both times: a missing one takes the other's value.
				long nanoseconds;
				wrote += SSHUInt32.Write( ( int )ToUnixTime( m_accessTime ?? m_modifyTime, out nanoseconds ), stream );
				wrote += SSHUInt32.Write( ( int )ToUnixTime( m_modifyTime ?? m_accessTime, out nanoseconds ), stream );
			}

			if( ( flagsV3 & ( uint )ValidAttributeFlags.SSH_FILEXFER_ATTR_EXTENDED ) != 0 )
				wrote += this.WriteExtensions( stream );

			return wrote;
		}

		private static ItemType TypeFromPermissions( uint permissions )
		{
			switch( permissions & S_IFMT )
			{
				case 0:
					return ItemType.SSH_FILEXFER_TYPE_UNKNOWN;
				case S_IFREG:
					return ItemType.SSH_FILEXFER_TYPE_REGULAR;
				case S_IFDIR:
					return ItemType.SSH_FILEXFER_TYPE_DIRECTORY;
				case S_IFLNK:
					return ItemType.SSH_FILEXFER_TYPE_SYMLINK;
				case S_IFSOCK:
					return ItemType.SSH_FILEXFER_TYPE_SOCKET;
				case S_IFCHR:
					return ItemType.SSH_FILEXFER_TYPE_CHAR_DEVICE;
				case S_IFBLK:
					return ItemType.SSH_FILEXFER_TYPE_BLOCK_DEVICE;
				case S_IFIFO:
					return ItemType.SSH_FILEXFER_TYPE_FIFO;
				default:
					return ItemType.SSH_FILEXFER_TYPE_SPECIAL;
			}
		}

		#endregion

		#region Version 6

		private void ReadV6( Stream stream, ref int count )
		{
			ValidAttributeFlags flags = ( ValidAttributeFlags )SSHUInt32.Read( stream, ref count );
			bool subseconds = ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_SUBSECOND_TIMES ) != 0;

			m_validAttributeFlags = flags;
			this.Type = ( ItemType )SSHByte.Read( stream, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_SIZE ) != 0 )
				m_size = SSHUInt64.Read( stream, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_ALLOCATION_SIZE ) != 0 )
				m_allocationSize = SSHUInt64.Read( stream, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_OWNERGROUP ) != 0 )
			{
				m_owner = SSHString.Read( stream, Encoding.UTF8, ref count );
				m_group = SSHString.Read( stream, Encoding.UTF8, ref count );
			}

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS ) != 0 )
				m_permissions = ( uint )SSHUInt32.Read( stream, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME ) != 0 )
				m_accessTime = ReadTime( stream, subseconds, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_CREATETIME ) != 0 )
				m_createTime = ReadTime( stream, subseconds, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME ) != 0 )
				m_modifyTime = ReadTime( stream, subseconds, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_CTIME ) != 0 )
				m_changeTime = ReadTime( stream, subseconds, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_ACL ) != 0 )
				SSHString.Read( stream, out m_acl, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_FILEATTRIBUTES ) != 0 )
			{
				m_fileAttributes = ( FileAttributeBits )SSHUInt32.Read( stream, ref count );
				m_validFileAttributes = ( FileAttributeBits )SSHUInt32.Read( stream, ref count );
			}

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_TEXT_HINT ) != 0 )
				m_textHint = SSHByte.Read( stream, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_MIME_TYPE ) != 0 )
				m_mimeType = SSHString.Read( stream, Encoding.UTF8, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_LINK_COUNT ) != 0 )
				m_linkCount = ( uint )SSHUInt32.Read( stream, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_UNTRANSLATED_NAME ) != 0 )
				SSHString.Read( stream, out m_untranslatedName, ref count );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_EXTENDED ) != 0 )
				this.ReadExtensions( stream, ref count );
		}

		private int WriteV6( ValidAttributeFlags flags, Stream stream )
		{
			// The version 3 uid/gid pair has no place in version 6.
			flags &= ~ValidAttributeFlags.SSH_FILEXFER_ATTR_UIDGID;

			bool subseconds = ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_SUBSECOND_TIMES ) != 0;
			int wrote = SSHUInt32.Write( ( int )flags, stream );

			wrote += SSHByte.Write( ( byte )this.Type, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_SIZE ) != 0 )
				wrote += SSHUInt64.Write( m_size ?? 0, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_ALLOCATION_SIZE ) != 0 )
				wrote += SSHUInt64.Write( m_allocationSize, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_OWNERGROUP ) != 0 )
			{
				wrote += SSHString.Write( m_owner, Encoding.UTF8, stream );
				wrote += SSHString.Write( m_group, Encoding.UTF8, stream );
			}

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS ) != 0 )
				wrote += SSHUInt32.Write( ( int )m_permissions, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME ) != 0 )
				wrote += WriteTime( m_accessTime, subseconds, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_CREATETIME ) != 0 )
				wrote += WriteTime( m_createTime, subseconds, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME ) != 0 )
				wrote += WriteTime( m_modifyTime, subseconds, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_CTIME ) != 0 )
				wrote += WriteTime( m_changeTime, subseconds, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_ACL ) != 0 )
				wrote += SSHString.Write( m_acl ?? new byte[ 0 ], stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_FILEATTRIBUTES ) != 0 )
			{
				wrote += SSHUInt32.Write( ( int )( m_fileAttributes ?? 0 ), stream );
				wrote += SSHUInt32.Write( ( int )( this.ValidFileAttributes ?? 0 ), stream );
			}

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_TEXT_HINT ) != 0 )
				wrote += SSHByte.Write( m_textHint, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_MIME_TYPE ) != 0 )
				wrote += SSHString.Write( m_mimeType, Encoding.UTF8, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_LINK_COUNT ) != 0 )
				wrote += SSHUInt32.Write( ( int )m_linkCount, stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_UNTRANSLATED_NAME ) != 0 )
				wrote += SSHString.Write( m_untranslatedName ?? new byte[ 0 ], stream );

			if( ( flags & ValidAttributeFlags.SSH_FILEXFER_ATTR_EXTENDED ) != 0 )
				wrote += this.WriteExtensions( stream );

			return wrote;
		}

		private static DateTime ReadTime( Stream stream, bool subseconds, ref int count )
		{
			long seconds = SSHInt64.Read( stream, ref count );
			uint nanoseconds = subseconds ? ( uint )SSHUInt32.Read( stream, ref count ) : 0;

			return FromUnixTime( seconds, nanoseconds );
		}

		private static int WriteTime( DateTime? time, bool subseconds, Stream stream )
		{
			long nanoseconds;
			int wrote = SSHInt64.Write( ToUnixTime( time, out nanoseconds ), stream );

			if( subseconds )
				wrote += SSHUInt32.Write( ( int )nanoseconds, stream );

			return wrote;
		}

		#endregion

		#region Helpers

		private void ReadExtensions( Stream stream, ref int count )
		{
			int extensionCount = SSHUInt32.Read( stream, ref count );

			for( int i = 0; i < extensionCount; i++ )
			{
				string type = SSHString.Read( stream, Encoding.UTF8, ref count );
				byte[] data;
				SSHString.Read( stream, out data, ref count );
				m_extensions.Add( new KeyValuePair<string, byte[]>( type, data ) );
			}

			this.SetFlag( ValidAttributeFlags.SSH_FILEXFER_ATTR_EXTENDED, true );
		}

		private int WriteExtensions( Stream stream )
		{
			int wrote = SSHUInt32.Write( m_extensions.Count, stream );

			foreach( KeyValuePair<string, byte[]> extension in m_extensions )
			{
				wrote += SSHString.Write( extension.Key, Encoding.UTF8, stream );
				wrote += SSHString.Write( extension.Value, stream );
			}

			return wrote;
		}

		private void SetFlag( ValidAttributeFlags flag, bool set )
		{
			if( set )
				m_validAttributeFlags |= flag;
			else
				m_validAttributeFlags &= ~flag;
		}

		// Times set here are known to a tenth of a microsecond: they are sent with their subseconds.
		private void SetTimeFlag( ValidAttributeFlags flag, bool set )
		{
			this.SetFlag( flag, set );

			if( set )
				m_validAttributeFlags |= ValidAttributeFlags.SSH_FILEXFER_ATTR_SUBSECOND_TIMES;
		}

		private static DateTime FromUnixTime( long seconds, uint nanoseconds )
		{
			return Epoch.AddTicks( seconds * TimeSpan.TicksPerSecond + nanoseconds / 100 ).ToLocalTime();
		}

		private static long ToUnixTime( DateTime? time, out long nanoseconds )
		{
			long ticks = time.HasValue ? ( time.Value.ToUniversalTime() - Epoch ).Ticks : 0;
			long seconds = ticks / TimeSpan.TicksPerSecond;
			long remainder = ticks % TimeSpan.TicksPerSecond;

			if( remainder < 0 )
			{
				seconds--;
				remainder += TimeSpan.TicksPerSecond;
			}

			nanoseconds = remainder * 100;
			return seconds;
		}

		#endregion

		#region Fields

		private ValidAttributeFlags m_validAttributeFlags;
		private long? m_size;
		private long m_allocationSize;
		private uint m_uid;
		private uint m_gid;
		private string m_owner;
		private string m_group;
		private uint m_permissions;
		private DateTime? m_accessTime;
		private DateTime? m_createTime;
		private DateTime? m_modifyTime;
		private DateTime? m_changeTime;
		private byte[] m_acl;
		private FileAttributeBits? m_fileAttributes;
		private FileAttributeBits? m_validFileAttributes;
		private byte m_textHint;
		private string m_mimeType;
		private uint m_linkCount;
		private byte[] m_untranslatedName;
		private List<KeyValuePair<string, byte[]>> m_extensions = new List<KeyValuePair<string, byte[]>>();

		#endregion
	}
}
