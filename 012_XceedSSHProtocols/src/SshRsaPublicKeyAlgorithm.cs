/*
 * Implements the ssh-rsa key algorithm on RSACryptoServiceProvider with SHA-1 and PKCS #1
 * signatures. Key creation casts the generic payloads to their RSA forms and wraps a failed cast
 * in SSHPublicKeyAlgorithmException. It then re-encodes each number through BigInteger into
 * RSAParameters and imports them into a new provider. The private-key path derives the CRT
 * exponents from d, p and q, and left-pads values to the lengths the import requires.
 */
using System;
using System.Security.Cryptography;

using Xceed.Utils.Numerics;

namespace Xceed.SSH.Protocols
{
  public class SshRsaPublicKeyAlgorithm : ISSHPublicKeyAlgorithm
  {
    #region Public methods

    public HashAlgorithm CreateHashAlgorithm()
    {
      return new SHA1CryptoServiceProvider();
    }

    public AsymmetricAlgorithm CreatePublicKey( SshPublicKeyPayload publicKeyPayload )
    {
      SshRsaPublicKeyPayload sshRsaPublicKeyPayload;

      // The failed cast is caught and rethrown as SSHPublicKeyAlgorithmException, with the
      // InvalidCastException kept as the inner exception.
      try
      {
        sshRsaPublicKeyPayload = ( SshRsaPublicKeyPayload )publicKeyPayload;
      }
      catch( Exception ex )
      {
        throw new SSHPublicKeyAlgorithmException( "SshRsaPublicKeyAlgorithm.CreatePublicKey() cannot convert supplied SshPublicKeyPayload object to RSA-specific payloads", ex );
      }

      RSACryptoServiceProvider rsaCryptoProvider = new RSACryptoServiceProvider();
      RSAParameters rsaPublicParams = new RSAParameters();
      BigInteger bigInteger;

      // Only the exponent and modulus are set, so the imported key can verify signatures but not
      // create them.
      bigInteger = new BigInteger( sshRsaPublicKeyPayload.E );
      rsaPublicParams.Exponent = bigInteger.getBytes( false );

      bigInteger = new BigInteger( sshRsaPublicKeyPayload.N );
      rsaPublicParams.Modulus = bigInteger.getBytes( false );

      rsaCryptoProvider.ImportParameters( rsaPublicParams );

      return rsaCryptoProvider;
    }

    public AsymmetricAlgorithm CreatePrivateKey( SshPublicKeyPayload publicKeyPayload, SshPrivateKeyPayload privateKeyPayload )
    {
      SshRsaPublicKeyPayload rsaPublicKeyPayload;
      SshRsaPrivateKeyPayload rsaPrivateKeyPayload;

      try
      {
        // Both casts share one try block, so a wrong type for either payload raises the same
        // exception and message.
        rsaPublicKeyPayload = ( SshRsaPublicKeyPayload )publicKeyPayload;
        rsaPrivateKeyPayload = ( SshRsaPrivateKeyPayload )privateKeyPayload;
      }
      catch( Exception ex )
      {
        throw new SSHPublicKeyAlgorithmException( "SshRsaPublicKeyAlgorithm.CreatePublicKey() cannot convert supplied SshPublicKeyPayload object to RSA-specific payloads", ex );
      }

      RSACryptoServiceProvider rsaCryptoProvider = new RSACryptoServiceProvider();
      RSAParameters rsaPrivateParams = new RSAParameters();
      BigInteger bigInteger;

      BigInteger privateExponent = new BigInteger( rsaPrivateKeyPayload.PrivateExponent );
      rsaPrivateParams.D = privateExponent.getBytes( false );

      BigInteger p = new BigInteger( rsaPrivateKeyPayload.P );
      rsaPrivateParams.P = p.getBytes( false );

      // DP is d mod (p - 1); for example, d = 2753 and p = 61 give 2753 mod 60 = 53.
      bigInteger = privateExponent % ( p - ( BigInteger )1 );
      rsaPrivateParams.DP = bigInteger.getBytes( false );

      BigInteger q = new BigInteger( rsaPrivateKeyPayload.Q );
      rsaPrivateParams.Q = q.getBytes( false );

      // DQ is worked out the same way with q; for example, d = 2753 and q = 53 give 2753 mod 52 =
      // 49.
      bigInteger = privateExponent % ( q - ( BigInteger )1 );
      rsaPrivateParams.DQ = bigInteger.getBytes( false );

      // The payload supplies the inverse of q mod p directly, so it is copied into InverseQ rather
      // than computed.
      bigInteger = new BigInteger( rsaPrivateKeyPayload.InverseQModP );
      rsaPrivateParams.InverseQ = bigInteger.getBytes( false );

      bigInteger = new BigInteger( rsaPublicKeyPayload.E );
      rsaPrivateParams.Exponent = bigInteger.getBytes( false );

      bigInteger = new BigInteger( rsaPublicKeyPayload.N );
      rsaPrivateParams.Modulus = bigInteger.getBytes( false );

      // ImportParameters wants D as long as the modulus and the CRT values as long as its half, so
      // values that lost leading zero bytes are padded back.
      int halfLength = ( rsaPrivateParams.Modulus.Length + 1 ) / 2;
      rsaPrivateParams.D = PadLeft( rsaPrivateParams.D, rsaPrivateParams.Modulus.Length );
      rsaPrivateParams.DP = PadLeft( rsaPrivateParams.DP, halfLength );
      rsaPrivateParams.DQ = PadLeft( rsaPrivateParams.DQ, halfLength );
      rsaPrivateParams.InverseQ = PadLeft( rsaPrivateParams.InverseQ, halfLength );

      rsaCryptoProvider.ImportParameters( rsaPrivateParams );

      return rsaCryptoProvider;
    }

    public AsymmetricSignatureFormatter CreateSignatureFormatter( System.Security.Cryptography.AsymmetricAlgorithm key )
    {
      // The PKCS #1 formatter signs a precomputed SHA1 hash, which is why CreateHashAlgorithm
      // returns SHA-1.
      RSAPKCS1SignatureFormatter signatureFormatter = new RSAPKCS1SignatureFormatter( key );
      signatureFormatter.SetHashAlgorithm( "SHA1" );
      return signatureFormatter;
    }

    public AsymmetricSignatureDeformatter CreateSignatureVerifier( System.Security.Cryptography.AsymmetricAlgorithm key )
    {
      RSAPKCS1SignatureDeformatter signatureDeformatter = new RSAPKCS1SignatureDeformatter( key );
      signatureDeformatter.SetHashAlgorithm( "SHA1" );
      return signatureDeformatter;
    }

    public SshPublicKeyPayload CreatePublicKeyPayload()
    {
      return new SshRsaPublicKeyPayload();
    }

    public SshPrivateKeyPayload CreatePrivateKeyPayload()
    {
      return new SshRsaPrivateKeyPayload();
    }

    public SshSignaturePayload CreateSignaturePayload()
    {
      return new SshRsaSignaturePayload();
    }

    #endregion

    /// <summary>
    /// Returns the SSH identifier for RSA keys.
    /// </summary>
    public override string ToString()
    {
      return "ssh-rsa";
    }

    /// <summary>
    /// Returns the same array when it is already long enough; otherwise returns a new zero-filled
    /// array with the value right-aligned. For example, [0x7F, 0x01] padded to 4 gives [0, 0, 0x7F,
    /// 0x01]. Longer inputs are never trimmed.
    /// </summary>
    private static byte[] PadLeft( byte[] value, int length )
    {
      if( value.Length >= length )
        return value;

      byte[] padded = new byte[ length ];
      Buffer.BlockCopy( value, 0, padded, length - value.Length, value.Length );
      return padded;
    }
  }
}
