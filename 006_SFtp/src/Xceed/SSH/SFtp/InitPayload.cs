using System.IO;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing the SFtp protocol version a client asks for.
	/// </summary>
	public class InitPayload : SFtpPayloadBase
	{
		#region Constants

		public const byte PacketType = 1; // SSH_FXP_INIT

		#endregion

		#region Fields

		public int Version;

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
			return base.DoGetCurrentSize() + sizeof( uint ); // Protocol Version
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			this.Version = SSHUInt32.Read( stream, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHUInt32.Write( this.Version, stream );

			return ( int )payloadSize;
		}
		#endregion
	}
}
