using System.IO;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing the attributes of a file or directory.
	/// </summary>
	public class AttrsResponsePayload : SFtpVersionedPayload
	{
		#region Constants

		public const byte PacketType = 105; // SSH_FXP_ATTRS

		#endregion

		#region Fields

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
			return base.DoGetCurrentSize() + Attrs.GetSize( this.Attributes );
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			this.Attributes = new Attrs() { Version = this.VersionInternal };
			this.Attributes.ReadPayload( stream, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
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
