using System;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// The values of the SFtp protocol drafts (filexfer-02 for version 3, filexfer-13 for version 6).
	/// </summary>
	public static class SFtpConstants
	{
		/// <summary>The valid-attribute-flags of ATTRS, version 6 values (version 3 values are translated by Attrs).</summary>
		[Flags]
		public enum ValidAttributeFlags : uint
		{
			None = 0,
			SSH_FILEXFER_ATTR_SIZE = 0x00000001,
			SSH_FILEXFER_ATTR_UIDGID = 0x00000002, // Version 3 only.
			SSH_FILEXFER_ATTR_PERMISSIONS = 0x00000004,
			SSH_FILEXFER_ATTR_ACCESSTIME = 0x00000008,
			SSH_FILEXFER_ATTR_CREATETIME = 0x00000010,
			SSH_FILEXFER_ATTR_MODIFYTIME = 0x00000020,
			SSH_FILEXFER_ATTR_ACL = 0x00000040,
			SSH_FILEXFER_ATTR_OWNERGROUP = 0x00000080,
			SSH_FILEXFER_ATTR_SUBSECOND_TIMES = 0x00000100,
			SSH_FILEXFER_ATTR_FILEATTRIBUTES = 0x00000200, // The draft's SSH_FILEXFER_ATTR_BITS.
			SSH_FILEXFER_ATTR_ALLOCATION_SIZE = 0x00000400,
			SSH_FILEXFER_ATTR_TEXT_HINT = 0x00000800,
			SSH_FILEXFER_ATTR_MIME_TYPE = 0x00001000,
			SSH_FILEXFER_ATTR_LINK_COUNT = 0x00002000,
			SSH_FILEXFER_ATTR_UNTRANSLATED_NAME = 0x00004000,
			SSH_FILEXFER_ATTR_CTIME = 0x00008000,
			SSH_FILEXFER_ATTR_EXTENDED = 0x80000000,

			Size = SSH_FILEXFER_ATTR_SIZE,
			Permissions = SSH_FILEXFER_ATTR_PERMISSIONS,
			AccessDateTime = SSH_FILEXFER_ATTR_ACCESSTIME,
			CreateDateTime = SSH_FILEXFER_ATTR_CREATETIME,
			ModifyDateTime = SSH_FILEXFER_ATTR_MODIFYTIME,
			FileAttributes = SSH_FILEXFER_ATTR_FILEATTRIBUTES,
			ExtendedAttributes = SSH_FILEXFER_ATTR_EXTENDED,
		}

		/// <summary>The attrib-bits of ATTRS (version 6).</summary>
		[Flags]
		public enum FileAttributeBits : uint
		{
			SSH_FILEXFER_ATTR_READONLY = 0x00000001,
			SSH_FILEXFER_ATTR_SYSTEM = 0x00000002,
			SSH_FILEXFER_ATTR_HIDDEN = 0x00000004,
			SSH_FILEXFER_ATTR_CASE_INSENSITIVE = 0x00000008,
			SSH_FILEXFER_ATTR_ARCHIVE = 0x00000010,
			SSH_FILEXFER_ATTR_ENCRYPTED = 0x00000020,
			SSH_FILEXFER_ATTR_COMPRESSED = 0x00000040,
			SSH_FILEXFER_ATTR_SPARSE = 0x00000080,
			SSH_FILEXFER_ATTR_APPEND_ONLY = 0x00000100,
			SSH_FILEXFER_ATTR_IMMUTABLE = 0x00000200,
			SSH_FILEXFER_ATTR_SYNC = 0x00000400,
			SSH_FILEXFER_ATTR_TRANSLATION_ERR = 0x00000800,
		}

		/// <summary>The type byte of ATTRS (version 6; derived from the permissions in version 3).</summary>
		public enum ItemType : byte
		{
			SSH_FILEXFER_TYPE_REGULAR = 1,
			SSH_FILEXFER_TYPE_DIRECTORY = 2,
			SSH_FILEXFER_TYPE_SYMLINK = 3,
			SSH_FILEXFER_TYPE_SPECIAL = 4,
			SSH_FILEXFER_TYPE_UNKNOWN = 5,
			SSH_FILEXFER_TYPE_SOCKET = 6,
			SSH_FILEXFER_TYPE_CHAR_DEVICE = 7,
			SSH_FILEXFER_TYPE_BLOCK_DEVICE = 8,
			SSH_FILEXFER_TYPE_FIFO = 9,

			RegularFile = SSH_FILEXFER_TYPE_REGULAR,
			File = SSH_FILEXFER_TYPE_REGULAR,
			Directory = SSH_FILEXFER_TYPE_DIRECTORY,
			Unknown = SSH_FILEXFER_TYPE_UNKNOWN,
		}

		/// <summary>The error/status codes of SSH_FXP_STATUS.</summary>
		public enum StatusResponse : uint
		{
			SSH_FX_OK = 0,
			SSH_FX_EOF = 1,
			SSH_FX_NO_SUCH_FILE = 2,
			SSH_FX_PERMISSION_DENIED = 3,
			SSH_FX_FAILURE = 4,
			SSH_FX_BAD_MESSAGE = 5,
			SSH_FX_NO_CONNECTION = 6,
			SSH_FX_CONNECTION_LOST = 7,
			SSH_FX_OP_UNSUPPORTED = 8,
			SSH_FX_INVALID_HANDLE = 9,
			SSH_FX_NO_SUCH_PATH = 10,
			SSH_FX_FILE_ALREADY_EXISTS = 11,
			SSH_FX_WRITE_PROTECT = 12,
			SSH_FX_NO_MEDIA = 13,
			SSH_FX_NO_SPACE_ON_FILESYSTEM = 14,
			SSH_FX_QUOTA_EXCEEDED = 15,
			SSH_FX_UNKNOWN_PRINCIPAL = 16,
			SSH_FX_LOCK_CONFLICT = 17,
			SSH_FX_DIR_NOT_EMPTY = 18,
			SSH_FX_NOT_A_DIRECTORY = 19,
			SSH_FX_INVALID_FILENAME = 20,
			SSH_FX_LINK_LOOP = 21,
			SSH_FX_CANNOT_DELETE = 22,
			SSH_FX_INVALID_PARAMETER = 23,
			SSH_FX_FILE_IS_A_DIRECTORY = 24,
			SSH_FX_BYTE_RANGE_LOCK_CONFLICT = 25,
			SSH_FX_BYTE_RANGE_LOCK_REFUSED = 26,
			SSH_FX_DELETE_PENDING = 27,
			SSH_FX_FILE_CORRUPT = 28,
			SSH_FX_OWNER_INVALID = 29,
			SSH_FX_GROUP_INVALID = 30,
			SSH_FX_NO_MATCHING_BYTE_RANGE_LOCK = 31,

			NoSuchFile = SSH_FX_NO_SUCH_FILE,
			NoSuchPath = SSH_FX_NO_SUCH_PATH,
		}

		/// <summary>The control-byte of SSH_FXP_REALPATH (version 6).</summary>
		public enum RealPathControl : byte
		{
			SSH_FXRP_NO_CHECK = 1,
			SSH_FXRP_STAT_IF = 2,
			SSH_FXRP_STAT_ALWAYS = 3,

			No_Check = SSH_FXRP_NO_CHECK,
			Stat_If = SSH_FXRP_STAT_IF,
			Stat_Always = SSH_FXRP_STAT_ALWAYS,
		}

		/// <summary>The flags of SSH_FXP_RENAME.</summary>
		[Flags]
		public enum RenameFlags : uint
		{
			SSH_FXF_RENAME_OVERWRITE = 0x00000001,
			SSH_FXF_RENAME_ATOMIC = 0x00000002,
			SSH_FXF_RENAME_NATIVE = 0x00000004,

			Overwrite = SSH_FXF_RENAME_OVERWRITE,
		}

		/// <summary>
		/// The desired-access of SSH_FXP_OPEN (version 6 ACE4 mask values), plus the plain requests
		/// Read, Write, Create, Truncate and Links, which OpenFilePayload translates for the negotiated version.
		/// </summary>
		[Flags]
		public enum AccessFlags : uint
		{
			ACE4_READ_DATA = 0x00000001,
			ACE4_LIST_DIRECTORY = 0x00000001,
			ACE4_WRITE_DATA = 0x00000002,
			ACE4_ADD_FILE = 0x00000002,
			ACE4_APPEND_DATA = 0x00000004,
			ACE4_ADD_SUBDIRECTORY = 0x00000004,
			ACE4_READ_NAMED_ATTRS = 0x00000008,
			ACE4_WRITE_NAMED_ATTRS = 0x00000010,
			ACE4_EXECUTE = 0x00000020,
			ACE4_DELETE_CHILD = 0x00000040,
			ACE4_READ_ATTRIBUTES = 0x00000080,
			ACE4_WRITE_ATTRIBUTES = 0x00000100,
			ACE4_DELETE = 0x00010000,
			ACE4_READ_ACL = 0x00020000,
			ACE4_WRITE_ACL = 0x00040000,
			ACE4_WRITE_OWNER = 0x00080000,
			ACE4_SYNCHRONIZE = 0x00100000,

			// Plain requests, outside the ACE4 mask; never sent as they are.
			Read = 0x01000000,
			Write = 0x02000000,
			Create = 0x04000000,
			Truncate = 0x08000000,
			Links = 0x10000000,

			PlainRequests = Read | Write | Create | Truncate | Links,
		}

		/// <summary>
		/// The flags of SSH_FXP_OPEN (version 6 values), plus the plain requests Read, Create,
		/// Exclusive, BlockRead and BlockWrite, which OpenFilePayload translates for the negotiated version.
		/// </summary>
		[Flags]
		public enum OpenFileFlags : uint
		{
			SSH_FXF_ACCESS_DISPOSITION = 0x00000007,
			SSH_FXF_CREATE_NEW = 0x00000000,
			SSH_FXF_CREATE_TRUNCATE = 0x00000001,
			SSH_FXF_OPEN_EXISTING = 0x00000002,
			SSH_FXF_OPEN_OR_CREATE = 0x00000003,
			SSH_FXF_TRUNCATE_EXISTING = 0x00000004,
			SSH_FXF_APPEND_DATA = 0x00000008,
			SSH_FXF_APPEND_DATA_ATOMIC = 0x00000010,
			SSH_FXF_TEXT_MODE = 0x00000020,
			SSH_FXF_BLOCK_READ = 0x00000040,
			SSH_FXF_BLOCK_WRITE = 0x00000080,
			SSH_FXF_BLOCK_DELETE = 0x00000100,
			SSH_FXF_BLOCK_ADVISORY = 0x00000200,
			SSH_FXF_NOFOLLOW = 0x00000400,
			SSH_FXF_DELETE_ON_CLOSE = 0x00000800,
			SSH_FXF_ACCESS_AUDIT_ALARM_INFO = 0x00001000,
			SSH_FXF_ACCESS_BACKUP = 0x00002000,
			SSH_FXF_BACKUP_STREAM = 0x00004000,
			SSH_FXF_OVERRIDE_OWNER = 0x00008000,

			// Plain requests, outside the draft's flags; never sent as they are.
			Read = 0x01000000,
			Create = 0x04000000,
			Exclusive = 0x10000000,
			BlockRead = 0x20000000,
			BlockWrite = 0x40000000,

			PlainRequests = Read | Create | Exclusive | BlockRead | BlockWrite,
		}

		/// <summary>The pflags of SSH_FXP_OPEN in version 3.</summary>
		[Flags]
		public enum OpenFileFlagsV3 : uint
		{
			None = 0,
			SSH_FXF_READ = 0x00000001,
			SSH_FXF_WRITE = 0x00000002,
			SSH_FXF_APPEND = 0x00000004,
			SSH_FXF_CREAT = 0x00000008,
			SSH_FXF_TRUNC = 0x00000010,
			SSH_FXF_EXCL = 0x00000020,
		}
	}
}
