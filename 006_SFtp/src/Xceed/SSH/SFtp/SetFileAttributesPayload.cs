/*
 * Represents the SETSTAT request: a UTF-8 path followed by an Attrs block, after the base request
 * fields. Size, read and write walk base fields, Path and then Attributes in the same order.
 * Through IRequiresSFtp it receives an SFtp session, and the SFtp setter stamps the session's
 * effective server version onto Attributes, creating an Attrs object first if there is none. With
 * a null session the version falls back to 6.
 */
using System;
using System.Text;
using System.IO;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to set the attributes of a file.
	/// </summary>
	public class SetFileAttributesPayload : SFtpPayload, IRequiresSFtp
	{
		protected SFtp SFtpInternal;

		#region Constants

		public const byte PacketType = 9; // SSH_FXP_SETSTAT

		#endregion

		#region Fields

		public string Path;
		public Attrs Attributes;
		#endregion

		#region Constructor

		public SetFileAttributesPayload( )
		{
			// DoRead fills this object in place, so a payload built for reading needs a non-null
			// Attributes.
			this.Attributes = new Attrs( );
		}

		/// <summary>
		/// Keeps the caller's Attrs reference, which may be null; setting SFtp later replaces a
		/// null with a new Attrs.
		/// </summary>
		public SetFileAttributesPayload( Attrs attrs )
		{
			this.Attributes = attrs;
		}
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
			// Reads into the existing Attrs object instead of creating one, so Attributes must be
			// non-null here.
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

		public SFtp SFtp
		{
			get
			{
				return SFtpInternal;
			}
			set
			{
				SFtpInternal = value;

				// With no session, 6 is used. A session that has no VERSION reply yet passes its
				// -1 through unchanged.
				int sftpVersion = 6;

				if( value != null )
					sftpVersion = value.EffectiveServerVersion;

				if( this.Attributes == null )
					this.Attributes = new Attrs();

				this.Attributes.Version = sftpVersion;
			}
		}
	}
}
