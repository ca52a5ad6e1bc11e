using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// One entry of SSH_FXP_NAME: a name and its attributes (and, in version 3, the long name a listing shows).
	/// </summary>
	public class FilenameAttributesPair
	{
		public string Filename;
		public string LongName;
		public Attrs Attributes;
	}

	/// <summary>
	/// This is an SFtp protocol packet type containing names (and their attributes) sent by an SFtp server.
	/// </summary>
	public class NameResponsePayload : SFtpVersionedPayload
	{
		#region Constants

		public const byte PacketType = 104; // SSH_FXP_NAME

		#endregion

		#region Fields

		public FilenameAttributesPair[] FilenameAttributesPairs = new FilenameAttributesPair[ 0 ];

		// Version 6: the server says no more names follow.
		public bool EndOfList;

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
			payloadSize += sizeof( uint ); // Count

			foreach( FilenameAttributesPair pair in this.FilenameAttributesPairs )
			{
				payloadSize += ( uint )SSHString.GetSize( pair.Filename, Encoding.UTF8 );

				if( this.VersionInternal < 4 )
					payloadSize += ( uint )SSHString.GetSize( pair.LongName, Encoding.UTF8 );

				payloadSize += ( uint )Attrs.GetSize( this.VersionedAttributes( pair ) );
			}

			if( this.VersionInternal >= 6 )
				payloadSize += 1; // End of list

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			int pairCount = SSHUInt32.Read( stream, ref count );

			this.FilenameAttributesPairs = new FilenameAttributesPair[ pairCount ];

			for( int i = 0; i < pairCount; i++ )
			{
				FilenameAttributesPair pair = new FilenameAttributesPair();

				pair.Filename = SSHString.Read( stream, Encoding.UTF8, ref count );

				if( this.VersionInternal < 4 )
					pair.LongName = SSHString.Read( stream, Encoding.UTF8, ref count );

				pair.Attributes = new Attrs() { Version = this.VersionInternal };
				pair.Attributes.ReadPayload( stream, ref count );

				this.FilenameAttributesPairs[ i ] = pair;
			}

			this.EndOfList = ( this.VersionInternal >= 6 ) && SFtpPayloadReader.ReadOptionalBool( stream, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHUInt32.Write( this.FilenameAttributesPairs.Length, stream );

			foreach( FilenameAttributesPair pair in this.FilenameAttributesPairs )
			{
				payloadSize += ( uint )SSHString.Write( pair.Filename, Encoding.UTF8, stream );

				if( this.VersionInternal < 4 )
					payloadSize += ( uint )SSHString.Write( pair.LongName, Encoding.UTF8, stream );

				payloadSize += ( uint )this.VersionedAttributes( pair ).WritePayload( stream );
			}

			if( this.VersionInternal >= 6 )
				payloadSize += ( uint )SSHBool.Write( this.EndOfList, stream );

			return ( int )payloadSize;
		}
		#endregion

		private Attrs VersionedAttributes( FilenameAttributesPair pair )
		{
			if( pair.Attributes == null )
				pair.Attributes = new Attrs();

			pair.Attributes.Version = this.VersionInternal;
			return pair.Attributes;
		}
	}
}
