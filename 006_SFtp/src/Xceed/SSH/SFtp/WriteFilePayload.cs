/*
 * Represents the WRITE request: a handle string, a uint64 file offset and a data string, after the
 * base request fields. On write, only DataCount bytes of Data starting at DataOffset are sent, so
 * callers can pass a slice of a larger buffer. On read, Data gets exactly the received bytes and
 * DataCount their length, and DataOffset is left unchanged.
 */
using System.IO;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to write data in a file.
	/// </summary>
	public class WriteFilePayload : SFtpPayload
	{
		#region Constants

		public const byte PacketType = 6; // SSH_FXP_WRITE

		#endregion

		#region Fields

		public byte[] Handle;
		public long Offset;
		public byte[] Data;
		public int DataOffset;
		public int DataCount;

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
			payloadSize += ( uint )SSHString.GetSize( this.Handle );
			// The file offset takes 8 bytes, matching SSHUInt64 in DoRead and DoWrite.
			payloadSize += sizeof( ulong );
			// Sized by DataCount rather than Data.Length, so a large buffer with a small count
			// adds only count bytes of data.
			payloadSize += ( uint )SSHString.GetSize( this.Data, this.DataCount );

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			SSHString.Read( stream, out this.Handle, ref count );
			this.Offset = SSHUInt64.Read( stream, ref count );
			SSHString.Read( stream, out this.Data, ref count );
			// A received payload's data always starts at index 0 of Data, so DataCount alone
			// describes it.
			this.DataCount = this.Data.Length;
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHString.Write( this.Handle, stream );
			payloadSize += ( uint )SSHUInt64.Write( this.Offset, stream );
			payloadSize += ( uint )SSHString.Write( this.Data, this.DataOffset, this.DataCount, stream );

			return ( int )payloadSize;
		}
		#endregion
	}
}
