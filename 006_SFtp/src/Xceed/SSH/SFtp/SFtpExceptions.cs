using System;

using Xceed.SSH.Core;

namespace Xceed.SSH.SFtp
{
	public class SFtpException : SSHException
	{
		public SFtpException( string message )
			: base( message )
		{
		}

		public SFtpException( string format, params object[] args )
			: base( format, args )
		{
		}
	}

	/// <summary>
	/// The server answered a request with a status other than the one expected.
	/// </summary>
	public class SFtpStatusResponseException : SFtpException
	{
		public SFtpStatusResponseException( StatusResponsePayload statusResponse, string format, params object[] args )
			: base( format, args )
		{
			this.StatusResponseInternal = statusResponse;
		}

		public StatusResponsePayload StatusResponse
		{
			get
			{
				return this.StatusResponseInternal;
			}
		}

		protected StatusResponsePayload StatusResponseInternal;
	}

	/// <summary>
	/// The server chose an SFtp protocol version that is not supported.
	/// </summary>
	public class UnsupportedSFtpVersionException : SFtpException
	{
		public UnsupportedSFtpVersionException( int clientVersion, int serverVersion )
			: base( "The SFtp server uses version {1} of the SFtp protocol; the client asked for version {0} and supports versions 3 and 6.",
				clientVersion, serverVersion )
		{
		}
	}
}
