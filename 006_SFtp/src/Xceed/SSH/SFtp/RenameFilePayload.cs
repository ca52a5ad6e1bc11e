/*
 * Represents the SFTP rename request: after the base request fields come the old path, the new
 * path and a flags word. DoGetCurrentSize, DoRead and DoWrite walk the fields in the same order
 * (base, OldPath, NewPath, Flags), so the computed size matches what DoWrite emits and DoRead
 * consumes. Both paths are UTF-8 SSH strings. SFtp.RenameItem fills the fields and expects a
 * status reply.
 */
using System;
using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to rename a file.
	/// </summary>
	public class RenameFilePayload : SFtpPayload
	{
		#region Constants

		public const byte PacketType = 18; // SSH_FXP_RENAME

		#endregion

		#region Fields

		public string OldPath;
		public string NewPath;
		public SFtpConstants.RenameFlags Flags;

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
			// GetSize is given the same UTF-8 encoding that DoWrite uses, so multi-byte characters
			// are counted by encoded length rather than by character count.
			payloadSize += ( uint )SSHString.GetSize( this.OldPath, Encoding.UTF8 );
			payloadSize += ( uint )SSHString.GetSize( this.NewPath, Encoding.UTF8 );
			// The flags are sent as a 4-byte uint32, matching the SSHUInt32.Write call in DoWrite.
			payloadSize += sizeof( uint ); // Rename flags.

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			this.OldPath = SSHString.Read( stream, Encoding.UTF8, ref count );
			this.NewPath = SSHString.Read( stream, Encoding.UTF8, ref count );
			// The raw uint32 is cast straight to the enum, so bit values the enum does not name
			// are kept as they arrived.
			this.Flags = ( SFtpConstants.RenameFlags )SSHUInt32.Read( stream, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHString.Write( this.OldPath, Encoding.UTF8, stream );
			payloadSize += ( uint )SSHString.Write( this.NewPath, Encoding.UTF8, stream );
			payloadSize += ( uint )SSHUInt32.Write( ( int )this.Flags, stream );

			return ( int )payloadSize;
		}
		#endregion
	}
}
