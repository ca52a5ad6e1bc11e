using System.Collections.Generic;
using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to canonicalize a path.
	/// Version 6 adds the control byte and the paths to compose with the original one.
	/// </summary>
	public class RealPathPayload : SFtpVersionedPayload
	{
		#region Constants

		public const byte PacketType = 16; // SSH_FXP_REALPATH

		#endregion

		#region Fields

		public string OriginalPath;
		public SFtpConstants.RealPathControl? ControlByte;
		public List<string> ComposePaths = new List<string>();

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
			payloadSize += ( uint )SSHString.GetSize( this.OriginalPath, Encoding.UTF8 );

			if( this.HasControlByte )
			{
				payloadSize += 1;

				foreach( string composePath in this.ComposePaths )
					payloadSize += ( uint )SSHString.GetSize( composePath, Encoding.UTF8 );
			}

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			this.OriginalPath = SSHString.Read( stream, Encoding.UTF8, ref count );
			this.ControlByte = null;
			this.ComposePaths.Clear();

			if( ( this.VersionInternal < 6 ) || SFtpPayloadReader.IsAtEnd( stream ) )
				return;

			try
			{
				this.ControlByte = ( SFtpConstants.RealPathControl )SSHByte.Read( stream, ref count );

				while( !SFtpPayloadReader.IsAtEnd( stream ) )
					this.ComposePaths.Add( SSHString.Read( stream, Encoding.UTF8, ref count ) );
			}
			catch( EndOfStreamException )
			{
				// No Exception: the optional fields end with the packet.
			}
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHString.Write( this.OriginalPath, Encoding.UTF8, stream );

			if( this.HasControlByte )
			{
				// The compose paths need the control byte before them: no-check is the draft's default.
				payloadSize += ( uint )SSHByte.Write( ( byte )( this.ControlByte ?? SFtpConstants.RealPathControl.SSH_FXRP_NO_CHECK ), stream );

				foreach( string composePath in this.ComposePaths )
					payloadSize += ( uint )SSHString.Write( composePath, Encoding.UTF8, stream );
			}

			return ( int )payloadSize;
		}
		#endregion

		// Version 3 knows the original path only.
		private bool HasControlByte
		{
			get
			{
				return ( this.VersionInternal >= 6 ) && ( this.ControlByte.HasValue || ( this.ComposePaths.Count > 0 ) );
			}
		}
	}
}
