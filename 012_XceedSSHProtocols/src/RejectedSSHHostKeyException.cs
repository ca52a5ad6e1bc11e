/*
 * Exception raised when a server host key is rejected. It keeps the key algorithm and raw key
 * bytes so a handler can show the key's type, size and MD5 fingerprint. The default constructor
 * fills the message from those three values when the exception is built. The properties compute
 * them again from the stored fields, caching the size and both fingerprint forms after first use.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class RejectedSSHHostKeyException : SSHTransportLayerException
  {
    public const string DefaultMessage = "The SSH server host key has been rejected. Key type: '{0}'. Key size: '{1}'. MD5 fingerprint: '{2}'";

    private ISSHPublicKeyAlgorithm m_publicKeyAlgorithm;
    private byte[] m_hostKey;
    private int? m_publicKeyLength;
    private byte[] m_md5Fingerprint;
    private string m_md5FingerprintString;

    /// <summary>
    /// Computes type, length and fingerprint string here only to fill the message placeholders;
    /// none of them is cached by this constructor.
    /// </summary>
    public RejectedSSHHostKeyException( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey )
      : base( DefaultMessage,
        SSHHostKeyUtils.GetHostKeyType( publicKeyAlgorithm ),
           SSHHostKeyUtils.GetHostKeyLength( publicKeyAlgorithm, hostKey ),
           SSHHostKeyUtils.GetHostKeyMD5FingerprintString( hostKey ) )
    {
      m_publicKeyAlgorithm = publicKeyAlgorithm;
      m_hostKey = hostKey;
    }

    /// <summary>
    /// The message comes from the caller's format and arguments, but the stored algorithm and key
    /// still feed every property.
    /// </summary>
    public RejectedSSHHostKeyException( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey, string format, params object[] args )
      : base( format, args )
    {
      m_publicKeyAlgorithm = publicKeyAlgorithm;
      m_hostKey = hostKey;
    }

    public ISSHPublicKeyAlgorithm PublicKeyAlgorithm
    {
      get
      {
        return m_publicKeyAlgorithm;
      }
    }

    public byte[] HostKey
    {
      get
      {
        return m_hostKey;
      }
    }

    public string HostKeyType
    {
      get
      {
        // The type is not cached and is worked out again on each read.
        return SSHHostKeyUtils.GetHostKeyType( m_publicKeyAlgorithm );
      }
    }

    public int HostKeyLength
    {
      get
      {
        // A nullable int lets a computed length of 0 still be cached; null only means not yet
        // computed.
        if( m_publicKeyLength == null )
          m_publicKeyLength = SSHHostKeyUtils.GetHostKeyLength( m_publicKeyAlgorithm, m_hostKey );

        return m_publicKeyLength.Value;
      }
    }

    public byte[] HostKeyMD5Fingerprint
    {
      get
      {
        // The byte and string fingerprints are cached separately, so reading one does not fill the
        // other.
        if( m_md5Fingerprint == null )
          m_md5Fingerprint = SSHHostKeyUtils.GetHostKeyMD5Fingerprint( m_hostKey );

        return m_md5Fingerprint;
      }
    }

    public string HostKeyMD5FingerprintString
    {
      get
      {
        if( m_md5FingerprintString == null )
          m_md5FingerprintString = SSHHostKeyUtils.GetHostKeyMD5FingerprintString( m_hostKey );

        return m_md5FingerprintString;
      }
    }
  }
}
