using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing the handle of a file or directory opened by an SFtp server.
	/// </summary>
	public class HandleResponsePayload : SFtpPayload
	{
		#region Constants

		public const byte PacketType = 102; // SSH_FXP_HANDLE

		#endregion

		#region Fields

		public byte[] Handle;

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

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			SSHString.Read( stream, out this.Handle, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHString.Write( this.Handle, stream );

			return ( int )payloadSize;
		}
		#endregion
	}
}
