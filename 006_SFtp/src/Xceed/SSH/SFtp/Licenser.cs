/*
 * Keeps a process-wide list of licenses for this component, each built from a key by
 * SFtpLicense.CreateLicense. Setting LicenseKey rejects null, builds and registers a license for
 * the key, and only then stores the key. VerifyLicense registers a license built from an empty key
 * when the list is empty and the component is not in design-time use. Before adding,
 * CreateNewLicense locks the list's SyncRoot and removes one earlier license with the same product
 * and major and minor version.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;
using Xceed.Utils.Licensing;


namespace Xceed.SSH.SFtp
{
  public static class Licenser
  {
    #region Properties

    public static string LicenseKey
    {
      get
      {
        return _licenseKey;
      }

      set
      {
        if( ( value == null ) )
        {
          throw new ArgumentNullException( "LicenseKey" );
        }

        // The license is registered before the key is stored, so if CreateNewLicense throws,
        // LicenseKey keeps its previous value.
        CreateNewLicense( value );
        _licenseKey = value;
      }
    }

    #endregion

    #region Methods

    #region Internal Methods

    internal static void VerifyLicense()
    {
      // if the license list is empty in RunTime or Default, create a default license
      if( ( LicenseList.Count == 0 ) && ( System.ComponentModel.LicenseManager.UsageMode != System.ComponentModel.LicenseUsageMode.Designtime ) )
      {
        // Outside design time an empty list always gets at least this empty-key license, so later
        // checks have an entry to inspect.
        CreateNewLicense( string.Empty );
      }
    }

    #endregion

    #region Private Methods

    static void CreateNewLicense( string licenseKey )
    {
      // Create a new License for the current licenseKey.
      XceedLicense newLicense = Xceed.SSH.SFtp.SFtpLicense.CreateLicense( licenseKey, typeof( Licenser ) );
      System.Collections.ICollection licenses = LicenseList;

      lock( licenses.SyncRoot )
      {
        // Remove if an old license for the same product already exists.
        foreach( SFtpLicense license in LicenseList )
        {
          if( ( license.Product == newLicense.Product )
              && ( license.VersionMajor == newLicense.VersionMajor )
              && ( license.VersionMinor == newLicense.VersionMinor ) )
          {
            // Removing from a List while enumerating it makes the enumerator throw on its next
            // step, so the break right after the removal is required.
            LicenseList.Remove( license );
            break;
          }
        }

        LicenseList.Add( newLicense );
      }

    }

    #endregion

    #endregion

    /// <summary>
    /// Shared by every caller in the process; changes to it go through CreateNewLicense, which
    /// locks its SyncRoot.
    /// </summary>
    private static List <XceedLicense> LicenseList = new List<XceedLicense>( );
    static string _licenseKey = string.Empty;
  }

} // namespace Xceed.SSH.SFtp
