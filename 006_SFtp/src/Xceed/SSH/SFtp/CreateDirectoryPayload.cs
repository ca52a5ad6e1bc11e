using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to create a directory.
	/// </summary>
	public class CreateDirectoryPayload : SFtpVersionedPayload
	{
		#region Constants

		public const byte PacketType = 14; // SSH_FXP_MKDIR

		#endregion

		#region Fields

		public string Path;
		public Attrs Attributes = new Attrs();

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
			payloadSize += ( uint )Attrs.GetSize( this.Attributes );

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			this.Path = SSHString.Read( stream, Encoding.UTF8, ref count );
			this.Attributes = new Attrs() { Version = this.VersionInternal };
			this.Attributes.ReadPayload( stream, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHString.Write( this.Path, Encoding.UTF8, stream );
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
