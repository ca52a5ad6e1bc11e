namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// The key pair a caller authenticates with by the "publickey" method (RFC 4252 §7).
  /// </summary>
  public interface ISSHPublicKeyAuthenticationData
  {
    /// <summary>
    /// The public key algorithm name, as the public key algorithm factory knows it ("ssh-rsa", "ssh-dss").
    /// </summary>
    string PublicKeyAlgorithmName { get; }

    /// <summary>
    /// The public key blob in SSH format (RFC 4253 §6.6), as found base64-encoded in a ".pub" file.
    /// </summary>
    byte[] PublicKey { get; }

    /// <summary>
    /// The private part of the key, as the algorithm's own payload (SshRsaPrivateKeyPayload, SshDssPrivateKeyPayload).
    /// </summary>
    SshPrivateKeyPayload PrivateKey { get; }
  }
}
