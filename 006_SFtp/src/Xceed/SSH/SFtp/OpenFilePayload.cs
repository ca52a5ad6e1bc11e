using System.IO;
using System.Text;

using Xceed.SSH.Core;

using AccessFlags = Xceed.SSH.SFtp.SFtpConstants.AccessFlags;
using OpenFileFlags = Xceed.SSH.SFtp.SFtpConstants.OpenFileFlags;
using OpenFileFlagsV3 = Xceed.SSH.SFtp.SFtpConstants.OpenFileFlagsV3;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to open a file.
	/// DesiredAccess and Flags hold version 6 values and/or the plain requests (Read, Write, Create, ...),
	/// which are translated when written: to the pflags of version 3 or to the values of version 6.
	/// </summary>
	public class OpenFilePayload : SFtpVersionedPayload
	{
		#region Constants

		public const byte PacketType = 3; // SSH_FXP_OPEN

		#endregion

		#region Fields

		public string Filename;
		public AccessFlags DesiredAccess;
		public OpenFileFlags Flags;
		public Attrs Attributes = new Attrs();

		#endregion

		#region Flag translation

		public static OpenFileFlagsV3 ToOpenFileFlagsV3( AccessFlags desiredAccess, OpenFileFlags flags )
		{
			OpenFileFlagsV3 result = OpenFileFlagsV3.None;

			if( ( ( desiredAccess & ( AccessFlags.Read | AccessFlags.ACE4_READ_DATA ) ) != 0 ) || ( ( flags & OpenFileFlags.Read ) != 0 ) )
				result |= OpenFileFlagsV3.SSH_FXF_READ;

			if( ( desiredAccess & ( AccessFlags.Write | AccessFlags.ACE4_WRITE_DATA | AccessFlags.ACE4_APPEND_DATA ) ) != 0 )
				result |= OpenFileFlagsV3.SSH_FXF_WRITE;

			if( ( flags & ( OpenFileFlags.SSH_FXF_APPEND_DATA | OpenFileFlags.SSH_FXF_APPEND_DATA_ATOMIC ) ) != 0 )
				result |= OpenFileFlagsV3.SSH_FXF_APPEND;

			bool create, truncate, exclusive;
			GetDisposition( desiredAccess, flags, out create, out truncate, out exclusive );

			if( create )
				result |= OpenFileFlagsV3.SSH_FXF_CREAT;

			if( truncate )
				result |= OpenFileFlagsV3.SSH_FXF_TRUNC;

			if( exclusive )
				result |= OpenFileFlagsV3.SSH_FXF_EXCL;

			return result;
		}

		public static void ToOpenFileFlagsV6( AccessFlags desiredAccess, OpenFileFlags flags, out AccessFlags desiredAccessV6, out OpenFileFlags flagsV6 )
		{
			if( !IsPlain( desiredAccess, flags ) )
			{
				desiredAccessV6 = desiredAccess;
				flagsV6 = flags;
				return;
			}

			desiredAccessV6 = desiredAccess & ~AccessFlags.PlainRequests;
			flagsV6 = flags & ~( OpenFileFlags.PlainRequests | OpenFileFlags.SSH_FXF_ACCESS_DISPOSITION );

			if( ( ( desiredAccess & AccessFlags.Read ) != 0 ) || ( ( flags & OpenFileFlags.Read ) != 0 ) )
				desiredAccessV6 |= AccessFlags.ACE4_READ_DATA | AccessFlags.ACE4_READ_ATTRIBUTES;

			if( ( desiredAccess & AccessFlags.Write ) != 0 )
				desiredAccessV6 |= AccessFlags.ACE4_WRITE_DATA | AccessFlags.ACE4_WRITE_ATTRIBUTES;

			bool create, truncate, exclusive;
			GetDisposition( desiredAccess, flags, out create, out truncate, out exclusive );

			if( create && exclusive )
				flagsV6 |= OpenFileFlags.SSH_FXF_CREATE_NEW;
			else if( create && truncate )
				flagsV6 |= OpenFileFlags.SSH_FXF_CREATE_TRUNCATE;
			else if( create )
				flagsV6 |= OpenFileFlags.SSH_FXF_OPEN_OR_CREATE;
			else if( truncate )
				flagsV6 |= OpenFileFlags.SSH_FXF_TRUNCATE_EXISTING;
			else
				flagsV6 |= OpenFileFlags.SSH_FXF_OPEN_EXISTING;

			if( ( flags & OpenFileFlags.BlockRead ) != 0 )
				flagsV6 |= OpenFileFlags.SSH_FXF_BLOCK_READ;

			if( ( flags & OpenFileFlags.BlockWrite ) != 0 )
				flagsV6 |= OpenFileFlags.SSH_FXF_BLOCK_WRITE;
		}

		// Plain requests say create/truncate/exclusive by name; version 6 values by the access disposition.
		private static void GetDisposition( AccessFlags desiredAccess, OpenFileFlags flags, out bool create, out bool truncate, out bool exclusive )
		{
			if( IsPlain( desiredAccess, flags ) )
			{
				create = ( ( desiredAccess & AccessFlags.Create ) != 0 ) || ( ( flags & OpenFileFlags.Create ) != 0 );
				truncate = ( desiredAccess & AccessFlags.Truncate ) != 0;
				exclusive = ( flags & OpenFileFlags.Exclusive ) != 0;
				return;
			}

			OpenFileFlags disposition = flags & OpenFileFlags.SSH_FXF_ACCESS_DISPOSITION;

			create = ( disposition == OpenFileFlags.SSH_FXF_CREATE_NEW ) || ( disposition == OpenFileFlags.SSH_FXF_CREATE_TRUNCATE )
				|| ( disposition == OpenFileFlags.SSH_FXF_OPEN_OR_CREATE );
			truncate = ( disposition == OpenFileFlags.SSH_FXF_CREATE_TRUNCATE ) || ( disposition == OpenFileFlags.SSH_FXF_TRUNCATE_EXISTING );
			exclusive = ( disposition == OpenFileFlags.SSH_FXF_CREATE_NEW );
		}

		private static bool IsPlain( AccessFlags desiredAccess, OpenFileFlags flags )
		{
			return ( ( desiredAccess & AccessFlags.PlainRequests ) != 0 ) || ( ( flags & OpenFileFlags.PlainRequests ) != 0 );
		}

		// The version 6 values of version 3 pflags.
		private static void FromOpenFileFlagsV3( OpenFileFlagsV3 flagsV3, out AccessFlags desiredAccess, out OpenFileFlags flags )
		{
			desiredAccess = 0;
			flags = 0;

			if( ( flagsV3 & OpenFileFlagsV3.SSH_FXF_READ ) != 0 )
				desiredAccess |= AccessFlags.ACE4_READ_DATA;

			if( ( flagsV3 & OpenFileFlagsV3.SSH_FXF_WRITE ) != 0 )
				desiredAccess |= AccessFlags.ACE4_WRITE_DATA;

			if( ( flagsV3 & OpenFileFlagsV3.SSH_FXF_APPEND ) != 0 )
				flags |= OpenFileFlags.SSH_FXF_APPEND_DATA;

			bool create = ( flagsV3 & OpenFileFlagsV3.SSH_FXF_CREAT ) != 0;
			bool truncate = ( flagsV3 & OpenFileFlagsV3.SSH_FXF_TRUNC ) != 0;

			if( create && ( ( flagsV3 & OpenFileFlagsV3.SSH_FXF_EXCL ) != 0 ) )
				flags |= OpenFileFlags.SSH_FXF_CREATE_NEW;
			else if( create && truncate )
				flags |= OpenFileFlags.SSH_FXF_CREATE_TRUNCATE;
			else if( create )
				flags |= OpenFileFlags.SSH_FXF_OPEN_OR_CREATE;
			else if( truncate )
				flags |= OpenFileFlags.SSH_FXF_TRUNCATE_EXISTING;
			else
				flags |= OpenFileFlags.SSH_FXF_OPEN_EXISTING;
		}

		#endregion

		#region Override of SFtpMessage

		public override byte ID
		{
			get
			{
				return PacketType;
			}
		}

		protected override int DoGetCurrentSize()
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoGetCurrentSize();
			payloadSize += ( uint )SSHString.GetSize( this.Filename, Encoding.UTF8 );
			payloadSize += ( uint )( ( this.VersionInternal < 4 ) ? sizeof( uint ) : 2 * sizeof( uint ) );
			payloadSize += ( uint )Attrs.GetSize( this.Attributes );

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			this.Filename = SSHString.Read( stream, Encoding.UTF8, ref count );

			if( this.VersionInternal < 4 )
			{
				FromOpenFileFlagsV3( ( OpenFileFlagsV3 )SSHUInt32.Read( stream, ref count ), out this.DesiredAccess, out this.Flags );
			}
			else
			{
				this.DesiredAccess = ( AccessFlags )SSHUInt32.Read( stream, ref count );
				this.Flags = ( OpenFileFlags )SSHUInt32.Read( stream, ref count );
			}

			this.Attributes = new Attrs() { Version = this.VersionInternal };
			this.Attributes.ReadPayload( stream, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHString.Write( this.Filename, Encoding.UTF8, stream );

			if( this.VersionInternal < 4 )
			{
				payloadSize += ( uint )SSHUInt32.Write( ( int )ToOpenFileFlagsV3( this.DesiredAccess, this.Flags ), stream );
			}
			else
			{
				AccessFlags desiredAccess;
				OpenFileFlags flags;
				ToOpenFileFlagsV6( this.DesiredAccess, this.Flags, out desiredAccess, out flags );

				payloadSize += ( uint )SSHUInt32.Write( ( int )desiredAccess, stream );
				payloadSize += ( uint )SSHUInt32.Write( ( int )flags, stream );
			}

			payloadSize += ( uint )this.Attributes.WritePayload( stream );

			return ( int )payloadSize;
		}
		#endregion

		protected override void OnVersionChanged()
		{
			if( this.Attributes != null )
				this.Attributes.Version = this.VersionInternal;
		}
	}
}
