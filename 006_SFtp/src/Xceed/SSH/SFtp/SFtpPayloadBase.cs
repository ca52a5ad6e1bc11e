using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// The base of every SFtp protocol packet: the packet type byte is written by SSHPacketPayload;
	/// the data that follows it is written by the derived payloads.
	/// </summary>
	public abstract class SFtpPayloadBase : SSHPacketPayload
	{
		protected override int DoGetCurrentSize()
		{
			return 0;
		}

		protected override void DoRead( Stream stream, ref int count )
		{
		}

		protected override int DoWrite( Stream stream )
		{
			return 0;
		}
	}

	/// <summary>
	/// An SFtp protocol packet that belongs to a request: it starts with the request id.
	/// </summary>
	public abstract class SFtpPayload : SFtpPayloadBase
	{
		public int RequestID;

		protected override int DoGetCurrentSize()
		{
			return base.DoGetCurrentSize() + sizeof( uint );
		}

		protected override void DoRead( Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			this.RequestID = SSHUInt32.Read( stream, ref count );
		}

		protected override int DoWrite( Stream stream )
		{
			int wrote = base.DoWrite( stream );

			wrote += SSHUInt32.Write( this.RequestID, stream );

			return wrote;
		}
	}

	/// <summary>
	/// A payload whose encoding depends on the SFtp protocol version: it is given the SFtp engine
	/// (and so the negotiated version) before it is written or read.
	/// </summary>
	public interface IRequiresSFtp
	{
		SFtp SFtp { get; set; }
	}

	/// <summary>
	/// The base of the payloads that implement IRequiresSFtp: version 6 until an SFtp engine says otherwise.
	/// </summary>
	public abstract class SFtpVersionedPayload : SFtpPayload, IRequiresSFtp
	{
		protected SFtp SFtpInternal;
		protected int VersionInternal = 6;

		public SFtp SFtp
		{
			get
			{
				return this.SFtpInternal;
			}
			set
			{
				this.SFtpInternal = value;
				this.VersionInternal = ( value != null ) ? value.EffectiveServerVersion : 6;
				this.OnVersionChanged();
			}
		}

		protected virtual void OnVersionChanged()
		{
		}
	}

	/// <summary>
	/// The base of the SFtp protocol packets whose data is a handle only.
	/// </summary>
	public abstract class SFtpHandlePayload : SFtpPayload
	{
		#region Fields

		public byte[] Handle;

		#endregion

		#region Override of SFtpMessage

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

	/// <summary>
	/// The base of the SFtp protocol packets whose data is a path only.
	/// </summary>
	public abstract class SFtpPathPayload : SFtpPayload
	{
		#region Fields

		public string Path;

		#endregion

		#region Override of SFtpMessage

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
