using System.Security.Cryptography;

namespace Xceed.SSH
{
  /// <summary>
  /// Represents an encryption algorithm (cipher) used by a SSH session.
  /// </summary>
  public interface ISSHEncryptionAlgorithm : System.IDisposable
  {
    /// <summary>
    /// Gets the symmetric algorithm that creates the transforms.
    /// </summary>
    SymmetricAlgorithm EncryptionAlgorithm { get; }

    /// <summary>
    /// Gets or sets the transform (encryptor or decryptor) in use.
    /// </summary>
    ICryptoTransform CurrentTransform { get; set; }

    /// <summary>
    /// Gets the cipher block size in bytes.
    /// </summary>
    int CipherBlockSize { get; }

    /// <summary>
    /// Gets the size of the initialization vector in bits.
    /// </summary>
    int IVSize { get; }
  }
}
