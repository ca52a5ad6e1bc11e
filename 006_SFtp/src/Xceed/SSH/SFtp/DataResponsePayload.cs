using System.IO;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing the data an SFtp server read from a file.
	/// </summary>
	public class DataResponsePayload : SFtpPayload
	{
		#region Constants

		public const byte PacketType = 103; // SSH_FXP_DATA

		#endregion

		#region Fields

		public byte[] Data;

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
			return base.DoGetCurrentSize() + SSHString.GetSize( this.Data );
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			base.DoRead( stream, ref count );

			SSHString.Read( stream, out this.Data, ref count );

			// Version 6 may add the end-of-file bool: the data says all there is to know.
			SFtpPayloadReader.ReadOptionalBool( stream, ref count );
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )base.DoWrite( stream );
			payloadSize += ( uint )SSHString.Write( this.Data, stream );

			return ( int )payloadSize;
		}
		#endregion
	}

	internal static class SFtpPayloadReader
	{
		// True when the packet's data has been read entirely.
		public static bool IsAtEnd( Stream stream )
		{
			if( stream.CanSeek )
				return stream.Position >= stream.Length;

			return false;
		}

		// An optional bool at the end of a packet: false when absent.
		public static bool ReadOptionalBool( Stream stream, ref int count )
		{
			if( IsAtEnd( stream ) )
				return false;

			try
			{
				return SSHBool.Read( stream, ref count );
			}
			catch( EndOfStreamException )
			{
				return false;
			}
		}
	}
}
