using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// A public key algorithm ("ssh-rsa", "ssh-dss"): turns SSH key blobs into .NET keys and
  /// makes the signers and verifiers of its signature format (RFC 4253 6.6).
  /// </summary>
  public interface ISSHPublicKeyAlgorithm
  {
    HashAlgorithm CreateHashAlgorithm();

    AsymmetricAlgorithm CreatePublicKey( SshPublicKeyPayload publicKeyPayload );
    AsymmetricAlgorithm CreatePrivateKey( SshPublicKeyPayload publicKeyPayload, SshPrivateKeyPayload privateKeyPayload );

    AsymmetricSignatureFormatter CreateSignatureFormatter( AsymmetricAlgorithm key );
    AsymmetricSignatureDeformatter CreateSignatureVerifier( AsymmetricAlgorithm key );

    SshPublicKeyPayload CreatePublicKeyPayload();
    SshSignaturePayload CreateSignaturePayload();
  }
}
