/*
 * Supplies a keyed hash that computes nothing. It reports zero key and digest lengths, ignores all
 * hashed input and any key assigned to it, and returns a shared empty array as the hash, so no MAC
 * bytes are produced.
 */
using System;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class NoDataIntegrityAlgorithm : KeyedHashAlgorithm, ISSHDataIntegrityAlgorithm
  {
    void IDisposable.Dispose()
    {
      // Noop
    }

    public int KeyLength
    {
      get
      {
        return 0;
      }
    }

    public int DigestLength
    {
      get
      {
        return 0;
      }
    }

    public KeyedHashAlgorithm DataIntegrityAlgorithm
    {
      get
      {
        return this;
      }
    }

    protected override void HashCore( byte[] array, int ibStart, int cbSize )
    {
      // Noop
    }

    protected override byte[] HashFinal()
    {
      // Every hash result is this one static zero-length array, so the per-packet MAC field is
      // always empty.
      return EmptyBuffer;
    }

    public override void Initialize()
    {
      // Noop
    }

    public override byte[] Key
    {
      get
      {
        return null;
      }
      set
      {
        // Noop
      }
    }

    public static readonly byte[] EmptyBuffer = new byte[ 0 ];
  }
}
