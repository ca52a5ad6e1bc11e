/*
 * Keeps a process-wide list of license objects and passes any key set here on to the file-system
 * and SFtp licensers. Every addition goes through CreateNewLicense, which first drops a stored
 * license with the same product, major and minor version, so there is at most one license per
 * product and version. VerifyLicense adds a license built from an empty key only when the list is
 * empty and the code is not running at design time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xceed.Utils.Licensing;

namespace Xceed.SSH.Client
{
    public static class Licenser
    {
        private static List<XceedLicense> LicenseList = new List<XceedLicense>();

        private static string _licenseKey = string.Empty;

        public static string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                if( value == null )
                    throw new ArgumentNullException( "LicenseKey" );

                // The license is built before the key is stored, so if CreateLicense throws,
                // _licenseKey and the other two licensers keep their previous key.
                CreateNewLicense( value );
                _licenseKey = value;
                Xceed.FileSystem.Licenser.LicenseKey = _licenseKey;
                Xceed.SSH.SFtp.Licenser.LicenseKey = _licenseKey;
            }
        }

        internal static void VerifyLicense()
        {
            if( ( LicenseList.Count == 0 ) && ( LicenseManager.UsageMode != LicenseUsageMode.Designtime ) )
            {
                CreateNewLicense( string.Empty );
            }
        }

        private static void CreateNewLicense( string licenseKey )
        {
            XceedLicense newLicense = SSHClientLicense.CreateLicense( licenseKey, typeof( Licenser ) );

            // The list's SyncRoot serialises concurrent calls that set the key or verify the
            // license.
            lock( ( LicenseList as System.Collections.ICollection ).SyncRoot )
            {
                // Removing the matching entry and then breaking out of the loop is required,
                // because continuing a foreach after Remove would throw on the next step.
                foreach( XceedLicense license in LicenseList )
                {
                    if( license.Product == newLicense.Product &&
                        license.VersionMajor == newLicense.VersionMajor &&
                        license.VersionMinor == newLicense.VersionMinor )
                    {
                        LicenseList.Remove( license );
                        break;
                    }
                }

                LicenseList.Add( newLicense );
            }
        }
    }
}
