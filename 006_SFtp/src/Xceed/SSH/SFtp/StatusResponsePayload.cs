/*
 * Represents the STATUS reply that ends many requests: after the base request fields come a uint32
 * code, a UTF-8 message and an ASCII language tag. SFtp methods compare Code against OK, EOF or
 * the no-such-file and no-such-path codes, and wrap the others, together with Message, in
 * SFtpStatusResponseException. Size, read and write follow the same field order, so all three
 * agree.
 */
using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing the server status of an operation.
	/// </summary>
	public class StatusResponsePayload : SFtpPayload
	{
		#region Constants

		public const byte PacketType = 101; // SSH_FXP_STATUS

		#endregion

		#region Fields

		public SFtpConstants.StatusResponse Code;
		public string Message;
		public string LanguageTag;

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
			// The code takes 4 bytes as a uint32, matching SSHUInt32 in DoRead and DoWrite.
			payloadSize += sizeof( uint ); // Reason Code
			payloadSize += ( uint )SSHString.GetSize( this.Message, Encoding.UTF8 );
			// The language tag is sized as ASCII, the same encoding used to read and write it,
			// while the message uses UTF-8.
			payloadSize += ( uint )SSHString.GetSize( this.LanguageTag, ASCIIEncoding.ASCII );

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			// The wire value is cast straight to the enum, so codes the enum does not name are
			// kept as raw numbers.
			this.Code = ( SFtpConstants.StatusResponse )SSHUInt32.Read( stream, ref count );
			this.Message = SSHString.Read( stream, Encoding.UTF8, ref count );
			this.LanguageTag = SSHString.Read( stream, ASCIIEncoding.ASCII, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHUInt32.Write( ( int )this.Code, stream );
			payloadSize += ( uint )SSHString.Write( this.Message, Encoding.UTF8, stream );
			payloadSize += ( uint )SSHString.Write( this.LanguageTag, ASCIIEncoding.ASCII, stream );

			return ( int )payloadSize;
		}
		#endregion
	}
}
