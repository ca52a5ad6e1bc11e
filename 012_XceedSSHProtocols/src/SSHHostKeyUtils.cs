/*
 * Describes a server host key for display: the algorithm's name, the key size in bits, and an MD5
 * fingerprint as raw bytes or as text. Each helper returns a fixed fallback on null input instead
 * of throwing.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public static class SSHHostKeyUtils
    {
        public static string GetHostKeyType( ISSHPublicKeyAlgorithm publicKeyAlgorithm )
        {
            if( publicKeyAlgorithm == null )
                return "<unknown>";

            return publicKeyAlgorithm.ToString();
        }

        /// <summary>
        /// Parses the key blob into the algorithm's payload, builds the public key from it and
        /// reports its KeySize; the result is -1 for null input or when parsing or key creation
        /// throws.
        /// </summary>
        public static int GetHostKeyLength( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey )
        {
            int len = -1;
            if( ( publicKeyAlgorithm == null ) || ( hostKey == null ) )
                return len;

            // Get the supposed type of the key
            try
            {
                SshPublicKeyPayload publicKey = publicKeyAlgorithm.CreatePublicKeyPayload();
                publicKey.ReadPayload( hostKey );
                using( AsymmetricAlgorithm alg = publicKeyAlgorithm.CreatePublicKey( publicKey ) )
                {
                    len = alg.KeySize;
                }
            }
            catch
            {
                len = -1;
            }

            return len;
        }

        public static byte[] GetHostKeyMD5Fingerprint( byte[] hostKey )
        {
            if( hostKey == null )
                return new byte[ 0 ];

            byte[] hash;
            using( MD5CryptoServiceProvider csp = new MD5CryptoServiceProvider() )
            {
                csp.TransformFinalBlock( hostKey, 0, hostKey.Length );
                hash = csp.Hash;
            }

            return hash;
        }

        /// <summary>
        /// BitConverter.ToString gives hyphen-separated uppercase hex pairs, such as "0A-FF-3C"; a
        /// null key yields an empty string.
        /// </summary>
        public static string GetHostKeyMD5FingerprintString( byte[] hostKey )
        {
            byte[] hash = GetHostKeyMD5Fingerprint( hostKey );
            return BitConverter.ToString( hash );
        }
    }
}
