using System;
using System.IO;
using System.Security.Cryptography;
using Xceed.SSH.Core;

using Integer = System.Numerics.BigInteger;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// Diffie-Hellman key exchange with SHA-1 over a fixed group (RFC 4253 8): sends e = g^x mod p,
  /// receives K_S, f and the signature of H, hands K_S to the application, computes K = f^x mod p
  /// and H = SHA1( V_C || V_S || I_C || I_S || K_S || e || f || K ), and checks the server's
  /// signature of H with the negotiated host key algorithm.
  /// </summary>
  public abstract class DiffieHellmanSha1KeyExchangeAlgorithm : ISSHKeyExchangeAlgorithm
  {
    protected DiffieHellmanSha1KeyExchangeAlgorithm( string primeHex )
    {
      this.Prime = Integer.Parse( "0" + primeHex, System.Globalization.NumberStyles.HexNumber );
      this.Generator = 2;
    }

    public readonly Integer Prime;
    public readonly Integer Generator;

    public void PerformKeyExchange( ISSHTransportLayerProtocol transportLayerProtocol, SSHPacketIOManager packetIOManager,
                                    KeyExchangeInitializationPayload clientKeyExchangeInitialization,
                                    KeyExchangeInitializationPayload serverKeyExchangeInitialization,
                                    ISSHPublicKeyAlgorithm publicKeyAlgorithm,
                                    out byte[] sharedSecret, out byte[] exchangeHash, out byte[] hostKey )
    {
      var randomNumberGenerator = transportLayerProtocol.ConnectionManager.UtilityManager.RandomNumberGenerator;
      var order = ( this.Prime - 1 ) / 2;

      // 1 < x < q
      Integer x;
      var randomBytes = new byte[ this.Prime.ToByteArray().Length ];
      do
      {
        randomNumberGenerator.GetBytes( randomBytes );
        x = FromUnsignedBigEndian( randomBytes ) % order;
      }
      while( x <= 1 );

      var e = Integer.ModPow( this.Generator, x, this.Prime );

      var initialization = new DiffieHellmanKeyExchangeInitializationPayload();
      initialization.E = ToMPInt( e );
      packetIOManager.SendPayload( initialization );

      var reply = packetIOManager.ReceivePayload<DiffieHellmanKeyExchangeReplyPayload>();

      var f = FromUnsignedBigEndian( reply.F );

      if( ( f <= 1 ) || ( f >= this.Prime - 1 ) )
        throw new SSHKeyExchangeException( "The server's Diffie-Hellman value f is out of range." );

      hostKey = reply.HostKey;

      var publicKeyPayload = publicKeyAlgorithm.CreatePublicKeyPayload();
      publicKeyPayload.ReadPayload( hostKey );

      transportLayerProtocol.HostKeyReceived( publicKeyAlgorithm, hostKey );

      var k = Integer.ModPow( f, x, this.Prime );
      sharedSecret = ToMPInt( k );

      using( var hashAlgorithm = new SHA1CryptoServiceProvider() )
      {
        using( var cryptoStream = new CryptoStream( Stream.Null, hashAlgorithm, CryptoStreamMode.Write ) )
        {
          SSHString.Write( transportLayerProtocol.ClientSSHIdentificationString.GetRawIDString( false ), cryptoStream );
          SSHString.Write( transportLayerProtocol.ServerSSHIdentificationString.GetRawIDString( false ), cryptoStream );
          SSHString.Write( clientKeyExchangeInitialization.GetPayloadBytes(), cryptoStream );
          SSHString.Write( serverKeyExchangeInitialization.GetPayloadBytes(), cryptoStream );
          SSHString.Write( hostKey, cryptoStream );
          SSHMPInt.Write( initialization.E, cryptoStream );
          SSHMPInt.Write( reply.F, cryptoStream );
          SSHMPInt.Write( sharedSecret, cryptoStream );
        }

        exchangeHash = hashAlgorithm.Hash;
      }

      var signaturePayload = publicKeyAlgorithm.CreateSignaturePayload();
      signaturePayload.ReadPayload( reply.Signature );

      bool verified;

      using( var key = publicKeyAlgorithm.CreatePublicKey( publicKeyPayload ) )
      using( var signatureHash = publicKeyAlgorithm.CreateHashAlgorithm() )
      {
        var verifier = publicKeyAlgorithm.CreateSignatureVerifier( key );
        verified = verifier.VerifySignature( signatureHash.ComputeHash( exchangeHash ), signaturePayload.Signature );
      }

      if( !verified )
        throw new SSHInvalidSignatureException( publicKeyAlgorithm, hostKey );
    }

    protected static Integer FromUnsignedBigEndian( byte[] bigEndian )
    {
      var littleEndian = new byte[ bigEndian.Length + 1 ];

      for( int i = 0; i < bigEndian.Length; i++ )
        littleEndian[ i ] = bigEndian[ bigEndian.Length - 1 - i ];

      return new Integer( littleEndian );
    }

    // The mpint form (RFC 4251 5): big-endian two's complement without needless leading bytes.
    protected static byte[] ToMPInt( Integer value )
    {
      if( value.IsZero )
        return new byte[ 0 ];

      var bytes = value.ToByteArray();
      Array.Reverse( bytes );
      return bytes;
    }
  }

  /// <summary>
  /// "diffie-hellman-group1-sha1": the 1024-bit Oakley Group 2 (RFC 2409 6.2), g = 2.
  /// </summary>
  public class DiffieHellmanGroup1Sha1KeyExchangeAlgorithm : DiffieHellmanSha1KeyExchangeAlgorithm
  {
    public const string PrimeHex =
      "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
      "EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
      "EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF";

    public DiffieHellmanGroup1Sha1KeyExchangeAlgorithm()
      : base( PrimeHex )
    {
    }
  }

  /// <summary>
  /// "diffie-hellman-group14-sha1": the 2048-bit MODP Group 14 (RFC 3526 3), g = 2.
  /// </summary>
  public class DiffieHellmanGroup14Sha1KeyExchangeAlgorithm : DiffieHellmanSha1KeyExchangeAlgorithm
  {
    public const string PrimeHex =
      "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
      "EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
      "EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F" +
      "83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3B" +
      "E39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA0510" +
      "15728E5A8AACAA68FFFFFFFFFFFFFFFF";

    public DiffieHellmanGroup14Sha1KeyExchangeAlgorithm()
      : base( PrimeHex )
    {
    }
  }
}
