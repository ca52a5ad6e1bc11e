/*
 * Implements the ssh-dss key algorithm on DSACryptoServiceProvider with SHA-1. Public and private
 * key creation cast the generic payloads to their DSS forms, take out p, q, g and y or x, and pass
 * the arrays to the byte-array overloads. Those overloads build DSAParameters and import them into
 * a new provider. The parameter builders re-encode each value through BigInteger and throw
 * NotSupportedException when p exceeds 1024 bits or q exceeds 160 bits. The payload factory
 * methods return empty DSS payloads to be filled elsewhere.
 */
using System;
using System.Security.Cryptography;

using Xceed.Utils.Numerics;

namespace Xceed.SSH.Protocols
{
  public class SshDssPublicKeyAlgorithm : ISSHPublicKeyAlgorithm
  {
    #region Public Methods

    public HashAlgorithm CreateHashAlgorithm()
    {
      // The hash created here is SHA-1, matching the hash name set on the signature formatter and
      // verifier below.
      return new SHA1CryptoServiceProvider();
    }

    public AsymmetricAlgorithm CreatePublicKey( SshPublicKeyPayload publicKeyPayload )
    {
      // This is a direct cast, so a payload for another key type throws InvalidCastException here;
      // the RSA class instead wraps that failure in SSHPublicKeyAlgorithmException.
      SshDssPublicKeyPayload dssPublicKeyPayload = ( SshDssPublicKeyPayload )publicKeyPayload;
      byte[] p = dssPublicKeyPayload.P;
      byte[] q = dssPublicKeyPayload.Q;
      byte[] g = dssPublicKeyPayload.G;
      byte[] y = dssPublicKeyPayload.Y;

      return this.CreatePublicKey( p, q, g, y );
    }

    public AsymmetricAlgorithm CreatePublicKey( byte[] prime, byte[] subGroupOrder, byte[] generator, byte[] publicKey )
    {
      // Each call creates a new provider holding only the imported public values; the caller
      // receives it and is responsible for disposing it.
      DSACryptoServiceProvider dssCryptoProvider = new DSACryptoServiceProvider();

      DSAParameters dssPublicParams = this.CreatePublicKeyParameters( prime, subGroupOrder, generator, publicKey );

      dssCryptoProvider.ImportParameters( dssPublicParams );

      return dssCryptoProvider;
    }

    public AsymmetricAlgorithm CreatePrivateKey( SshPublicKeyPayload publicKeyPayload, SshPrivateKeyPayload privateKeyPayload )
    {
      // Both payloads must be DSS types; p, q and g come from the public payload and only x comes
      // from the private one.
      SshDssPublicKeyPayload dssPublicKeyPayload = ( SshDssPublicKeyPayload )publicKeyPayload;
      SshDssPrivateKeyPayload dssPrivateKeyPayload = ( SshDssPrivateKeyPayload )privateKeyPayload;

      byte[] p = dssPublicKeyPayload.P;
      byte[] q = dssPublicKeyPayload.Q;
      byte[] g = dssPublicKeyPayload.G;
      byte[] x = dssPrivateKeyPayload.DssPrivateKey;

      return this.CreatePrivateKey( p, q, g, x );
    }

    /// <summary>
    /// Same steps as the public overload, but the parameters carry X, so the returned provider can
    /// sign as well as verify.
    /// </summary>
    public AsymmetricAlgorithm CreatePrivateKey( byte[] prime, byte[] subGroupOrder, byte[] generator, byte[] privateKey )
    {
      DSACryptoServiceProvider dssCryptoProvider = new DSACryptoServiceProvider();
      DSAParameters dssPrivateParams = this.CreatePrivateKeyParameters( prime, subGroupOrder, generator, privateKey );

      dssCryptoProvider.ImportParameters( dssPrivateParams );

      return dssCryptoProvider;
    }

    public AsymmetricSignatureFormatter CreateSignatureFormatter( System.Security.Cryptography.AsymmetricAlgorithm key )
    {
      // The formatter takes a precomputed SHA1 hash, so callers must hash with CreateHashAlgorithm
      // before signing.
      DSASignatureFormatter signatureFormatter = new DSASignatureFormatter( key );
      signatureFormatter.SetHashAlgorithm( "SHA1" );
      return signatureFormatter;
    }

    public AsymmetricSignatureDeformatter CreateSignatureVerifier( System.Security.Cryptography.AsymmetricAlgorithm key )
    {
      DSASignatureDeformatter signatureDeformatter = new DSASignatureDeformatter( key );
      signatureDeformatter.SetHashAlgorithm( "SHA1" );
      return signatureDeformatter;
    }

    public SshPublicKeyPayload CreatePublicKeyPayload()
    {
      return new SshDssPublicKeyPayload();
    }

    public SshPrivateKeyPayload CreatePrivateKeyPayload()
    {
      return new SshDssPrivateKeyPayload();
    }

    public SshSignaturePayload CreateSignaturePayload()
    {
      return new SshDssSignaturePayload();
    }

    #endregion

    /// <summary>
    /// Returns the SSH identifier for DSA keys.
    /// </summary>
    public override string ToString()
    {
      return "ssh-dss";
    }

    /// <summary>
    /// The order of checks means an oversized p throws before q is read, and no parameter is set on
    /// the provider until all checks pass.
    /// </summary>
    protected DSAParameters CreatePublicKeyParameters( byte[] prime, byte[] subGroupOrder, byte[] generator, byte[] publicKey )
    {
      DSAParameters dsaParams = new DSAParameters();

      // bitCount gives the bit length compared against the provider limit; for example, a 2048-bit
      // prime fails here with a NotSupportedException naming 2048 and 1024.
      BigInteger bigInteger = new BigInteger( prime );
      int keySize = bigInteger.bitCount();

      //Make sure the key size is suported by .NET
      if( keySize > 1024 )
      {
        string message = string.Format( "The server's DSS public host key's 'prime' parameter is {0} bits. The .NET class System.Security.Cryptography.DSACryptoServiceProvider cannot support a value larger than {1} bits.", keySize, 1024 );
        throw new NotSupportedException( message );
      }

      dsaParams.P = bigInteger.getBytes( false );

      bigInteger = new BigInteger( subGroupOrder );
      keySize = bigInteger.bitCount();

      //Make sure the key size is suported by .NET
      if( keySize > 160 )
      {
        string message = string.Format( "The server's DSS public host key's 'subgroup order' parameter is {0} bits. The .NET class System.Security.Cryptography.DSACryptoServiceProvider cannot support a value larger than {1} bits.", keySize, 160 );
        throw new NotSupportedException( message );
      }

      dsaParams.Q = bigInteger.getBytes( false );

      // g and y are re-encoded without any size limit.
      bigInteger = new BigInteger( generator );
      keySize = bigInteger.bitCount();
      dsaParams.G = bigInteger.getBytes( false );

      bigInteger = new BigInteger( publicKey );
      keySize = bigInteger.bitCount();
      dsaParams.Y = bigInteger.getBytes( false );

      return dsaParams;
    }

    /// <summary>
    /// Applies the same p and q limits as CreatePublicKeyParameters but fills X, the private value,
    /// in place of Y.
    /// </summary>
    protected DSAParameters CreatePrivateKeyParameters( byte[] prime, byte[] subGroupOrder, byte[] generator, byte[] privateKey )
    {
      DSAParameters dsaParams = new DSAParameters();

      BigInteger bigInteger = new BigInteger( prime );
      int keySize = bigInteger.bitCount();

      //Make sure the key size is suported by .NET
      if( keySize > 1024 )
      {
        string message = string.Format( "The server's DSS public host key's 'prime' parameter is {0} bits. The .NET class System.Security.Cryptography.DSACryptoServiceProvider cannot support a value larger than {1} bits.", keySize, 1024 );
        throw new NotSupportedException( message );
      }

      dsaParams.P = bigInteger.getBytes( false );

      bigInteger = new BigInteger( subGroupOrder );
      keySize = bigInteger.bitCount();

      //Make sure the key size is suported by .NET
      if( keySize > 160 )
      {
        string message = string.Format( "The server's DSS public host key's 'subgroup order' parameter is {0} bits. The .NET class System.Security.Cryptography.DSACryptoServiceProvider cannot support a value larger than {1} bits.", keySize, 160 );
        throw new NotSupportedException( message );
      }

      dsaParams.Q = bigInteger.getBytes( false );

      bigInteger = new BigInteger( generator );
      dsaParams.G = bigInteger.getBytes( false );

      bigInteger = new BigInteger( privateKey );
      dsaParams.X = bigInteger.getBytes( false );

      return dsaParams;
    }
  }
}
