using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public interface ISSHKeyExchangeAlgorithmFactory : ISSHAlgorithmFactory<ISSHKeyExchangeAlgorithm>
  {
  }

  public interface ISSHPublicKeyAlgorithmFactory : ISSHAlgorithmFactory<ISSHPublicKeyAlgorithm>
  {
  }

  public interface ISSHEncryptionAlgorithmFactory : ISSHAlgorithmFactory<ISSHEncryptionAlgorithm>
  {
  }

  public interface ISSHDataIntegrityAlgorithmFactory : ISSHAlgorithmFactory<ISSHDataIntegrityAlgorithm>
  {
  }

  public interface ISSHCompressionAlgorithmFactory : ISSHAlgorithmFactory<ISSHCompressionAlgorithm>
  {
  }

  /// <summary>
  /// Creates the key exchange methods by name; null for a name it does not know.
  /// </summary>
  public class DefaultSSHKeyExchangeAlgorithmFactory : ISSHKeyExchangeAlgorithmFactory
  {
    public ISSHKeyExchangeAlgorithm Create( string algorithmName )
    {
      switch( algorithmName )
      {
        case SSHKeyExchangeMethods.DiffieHellmanGroup14SHA1:
          return new DiffieHellmanGroup14Sha1KeyExchangeAlgorithm();
        case SSHKeyExchangeMethods.DiffieHellmanGroup1SHA1:
          return new DiffieHellmanGroup1Sha1KeyExchangeAlgorithm();
      }

      return null;
    }
  }

  public class DefaultSSHPublicKeyExchangeFactory : ISSHPublicKeyAlgorithmFactory
  {
    public ISSHPublicKeyAlgorithm Create( string algorithmName )
    {
      switch( algorithmName )
      {
        case SSHPublicKeyMethods.SshRsaPublicKeyAlgorithm:
          return new SshRsaPublicKeyAlgorithm();
        case SSHPublicKeyMethods.SshDssPublicKeyAlgorithm:
          return new SshDssPublicKeyAlgorithm();
      }

      return null;
    }
  }

  public class DefaultSSHEncryptionAlgorithmFactory : ISSHEncryptionAlgorithmFactory
  {
    public ISSHEncryptionAlgorithm Create( string algorithmName )
    {
      switch( algorithmName )
      {
        case SSHEncryptionMethods.AES128CbcEncryption:
          return new Aes128CbcEncryptionAlgorithm();
        case SSHEncryptionMethods.AES256CbcEncryption:
          return new Aes256CbcEncryptionAlgorithm();
        case SSHEncryptionMethods.TripleDesCbcEncryption:
          return new TripleDesCbcEncryptionAlgorithm();
        case SSHEncryptionMethods.NoEncryption:
          return new NoEncryptionAlgorithm();
      }

      return null;
    }
  }

  public class DefaultSSHDataIntegrityAlgorithmFactory : ISSHDataIntegrityAlgorithmFactory
  {
    public ISSHDataIntegrityAlgorithm Create( string algorithmName )
    {
      switch( algorithmName )
      {
        case SSHDataIntegrityMethods.HmacSHA1DataIntegrity:
          return new HMacSha1DataIntegrityAlgorithm();
        case SSHDataIntegrityMethods.HmacSHA196DataIntegrity:
          return new HMacSha196DataIntegrityAlgorithm();
        case SSHDataIntegrityMethods.HmacMD5DataIntegrity:
          return new HMacMD5DataIntegrityAlgorithm();
        case SSHDataIntegrityMethods.HmacMD596DataIntegrity:
          return new HMacMD596DataIntegrityAlgorithm();
        case SSHDataIntegrityMethods.NoDataIntegrity:
          return new NoDataIntegrityAlgorithm();
      }

      return null;
    }
  }

  public class DefaultSSHCompressionAlgorithmFactory : ISSHCompressionAlgorithmFactory
  {
    public ISSHCompressionAlgorithm Create( string algorithmName )
    {
      switch( algorithmName )
      {
        case SSHCompressionMethods.NoCompression:
          return new NoCompressionAlgorithm();
      }

      return null;
    }
  }
}
