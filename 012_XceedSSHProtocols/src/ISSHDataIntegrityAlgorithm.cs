using System.Security.Cryptography;

namespace Xceed.SSH
{
  /// <summary nosupportedlanguages="not">
  /// Represents a data integrity algorithm used by a SSH session.
  /// </summary>
  /// 
  /// <remarks>
  /// <para>
  /// This interface defines the methods that a data integrity 
  /// algorithm must implement in order to be usable by the SSH library.
  /// </para>
  /// </remarks>
  public interface ISSHDataIntegrityAlgorithm : System.IDisposable
  {
    /// <summary>
    /// Gets the length of the key in bytes.
    /// </summary>
    int KeyLength { get; }

    /// <summary>
    /// Gets the length of the digest in bytes.
    /// </summary>
    int DigestLength { get; }

    /// <summary>
    /// Gets the actual keyed hash algorithm that will be used to check
    /// the integrity of the data.
    /// </summary>
    KeyedHashAlgorithm DataIntegrityAlgorithm { get; }
  }
}
