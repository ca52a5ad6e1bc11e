using System;

using Xceed.Utils.Licensing;

namespace Xceed.SSH.Client
{
    /// <summary>
    /// The licence of this library: created only for a key the licence check accepts.
    /// </summary>
    public class SSHClientLicense : XceedLicense
    {
        private const string ProductName = "SSHClient";

        private SSHClientLicense( string licenseKey, int versionMajor, int versionMinor )
            : base( licenseKey, ProductName, versionMajor, versionMinor )
        {
        }

        public static SSHClientLicense CreateLicense( string licenseKey, Type type )
        {
            Version version = new Version( _XceedVersionInfo.BaseVersion );

            VerifyKey( licenseKey, ProductName, version.Major, version.Minor, type );

            return new SSHClientLicense( licenseKey, version.Major, version.Minor );
        }
    }
}
