using System;

using Xceed.Utils.Licensing;

namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// The licence of this library: created only for a key the licence check accepts.
	/// </summary>
	public class SFtpLicense : XceedLicense
	{
		private const string ProductName = "SFtp";

		private SFtpLicense( string licenseKey, int versionMajor, int versionMinor )
			: base( licenseKey, ProductName, versionMajor, versionMinor )
		{
		}

		public static SFtpLicense CreateLicense( string licenseKey, Type type )
		{
			Version version = new Version( _XceedVersionInfo.BaseVersion );

			VerifyKey( licenseKey, ProductName, version.Major, version.Minor, type );

			return new SFtpLicense( licenseKey, version.Major, version.Minor );
		}
	}
}
