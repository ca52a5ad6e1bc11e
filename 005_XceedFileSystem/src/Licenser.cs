using System;
using System.Collections.Generic;
using Xceed.Utils.Licensing;

namespace Xceed.FileSystem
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

        CreateNewLicense( value );
        _licenseKey = value;
      }
    }

    private static void CreateNewLicense( string licenseKey )
    {
      XceedLicense newLicense = FileSystemLicense.CreateLicense( licenseKey, typeof( Licenser ) );

      lock( ( LicenseList as System.Collections.ICollection ).SyncRoot )
      {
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

  // The licence of this library: created only for a key the licence check accepts.
  public class FileSystemLicense : XceedLicense
  {
    private const string ProductName = "FileSystem";
    private const int Major = 5;
    private const int Minor = 3;

    private FileSystemLicense( string licenseKey )
      : base( licenseKey, ProductName, Major, Minor )
    {
    }

    public static FileSystemLicense CreateLicense( string licenseKey, Type type )
    {
      VerifyKey( licenseKey, ProductName, Major, Minor, type );

      return new FileSystemLicense( licenseKey );
    }
  }
}
