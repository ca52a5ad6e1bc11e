using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to send the attributes
	/// of a file or directory, following symbolic links (SSH_FXP_STAT).
	/// </summary>
	public class GetFileAttributesPayload : SFtpVersionedPayload
	{
		#region Constants

		public const byte PacketType = 17; // SSH_FXP_STAT

		#endregion

		#region Fields

		public string Path;

		// The attributes wanted; sent from version 4 on.
		public SFtpConstants.ValidAttributeFlags Flags;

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

			if( this.VersionInternal >= 4 )
				payloadSize += sizeof( uint );

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			this.Path = SSHString.Read( stream, Encoding.UTF8, ref count );

			if( this.VersionInternal >= 4 )
				this.Flags = ( SFtpConstants.ValidAttributeFlags )SSHUInt32.Read( stream, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHString.Write( this.Path, Encoding.UTF8, stream );

			if( this.VersionInternal >= 4 )
				payloadSize += ( uint )SSHUInt32.Write( ( int )this.Flags, stream );

			return ( int )payloadSize;
		}
		#endregion
	}
}
