using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to open a directory for reading.
	/// </summary>
	public class OpenDirectoryPayload : SFtpPayload
	{
		#region Constants

		public const byte PacketType = 11; // SSH_FXP_OPENDIR

		#endregion

		#region Fields

		public string Path;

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
			payloadSize += ( uint )SSHString.GetSize( this.Path, Encoding.UTF8 );

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			this.Path = SSHString.Read( stream, Encoding.UTF8, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHString.Write( this.Path, Encoding.UTF8, stream );

			return ( int )payloadSize;
		}
		#endregion
	}
}
