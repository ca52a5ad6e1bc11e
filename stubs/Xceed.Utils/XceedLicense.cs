// Stand-in for Xceed.Utils.Licensing.XceedLicense of the maker's outside utility assembly (which can't be had).
// The maker's key format can't be had either, so this stand-in's key check refuses every key, the empty one
// included: creating a licence always ends in a System.ComponentModel.LicenseException.
using System;
using System.ComponentModel;

namespace Xceed.Utils.Licensing
{
  public abstract class XceedLicense : License
  {
    protected XceedLicense( string licenseKey, string product, int versionMajor, int versionMinor )
    {
      m_licenseKey = licenseKey;
      m_product = product;
      m_versionMajor = versionMajor;
      m_versionMinor = versionMinor;
    }

    public string Product
    {
      get { return m_product; }
    }

    public int VersionMajor
    {
      get { return m_versionMajor; }
    }

    public int VersionMinor
    {
      get { return m_versionMinor; }
    }

    public override string LicenseKey
    {
      get { return m_licenseKey; }
    }

    public override void Dispose()
    {
    }

    // The key check: no key is known to be valid here, so every key is refused.
    protected static void VerifyKey( string licenseKey, string product, int versionMajor, int versionMinor, Type type )
    {
      if( licenseKey == null )
        throw new ArgumentNullException( "licenseKey" );

      string reason = ( licenseKey.Length == 0 )
        ? "No license key was set"
        : "The license key is not valid";

      throw new LicenseException( type, null,
        string.Format( "{0} for {1} version {2}.{3}.", reason, product, versionMajor, versionMinor ) );
    }

    private readonly string m_licenseKey;
    private readonly string m_product;
    private readonly int m_versionMajor;
    private readonly int m_versionMinor;
  }
}
