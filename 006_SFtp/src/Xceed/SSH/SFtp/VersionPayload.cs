/*
 * Represents the VERSION reply to INIT: a uint32 version followed by any number of extension
 * name/data string pairs. It derives from SFtpPayloadBase and does not call the base DoRead or
 * DoWrite, so it carries no request ID, and SFtp.Connect receives it by type. Writing and sizing
 * cover only the version; extensions are read but never written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing the SFtp protocol version of an SFtp server.
	/// </summary>
	public class VersionPayload : SFtpPayloadBase
	{
		public VersionPayload()
		{
			this.Extensions = new List<string>( );
			this.ExtensionData = new List<byte []>( );
		}

		#region Constants

		public const byte PacketType = 2; // SSH_FXP_VERSION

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

			payloadSize += ( uint )base.DoGetCurrentSize( );
			payloadSize += sizeof( uint ); // Protocol Version

			return ( int )payloadSize;
		}

		protected override void DoRead( System.IO.Stream stream, ref int count )
		{
			// The version comes first in the payload; everything after it is extension pairs.
			this.Version = SSHUInt32.Read( stream, ref count );

			// Clearing first stops a second read into the same object from adding to the first
			// read's extensions.
			this.Extensions.Clear( );
			this.ExtensionData.Clear( );

			try
			{
				// The number of pairs is not sent, so reading goes on until the stream runs out;
				// EndOfStreamException is the normal way out of the loop.
				while( true )
				{
					string name = SSHString.Read( stream,
						System.Text.ASCIIEncoding.ASCII, ref count );
					this.Extensions.Add( name );

					byte [] data;
					// The extension data is read as raw bytes, since its format depends on the
					// extension.
					SSHString.Read( stream, out data, ref count );
					this.ExtensionData.Add( data );
				}
			}
			catch( EndOfStreamException )
			{
				// No Exception: expected
			}
		}

		protected override int DoWrite( System.IO.Stream stream )
		{
			uint payloadSize = 0;

			payloadSize += ( uint )SSHUInt32.Write( this.Version, stream );

			return ( int )payloadSize;
		}
		#endregion

		#region Fields

		public int Version;
		public List<string> Extensions;
		public List<byte[]> ExtensionData;

		#endregion
	}
}
