/*
 * Supplies a cipher that leaves data unchanged. The object is its own algorithm and its own
 * transform, so every encryptor or decryptor request and the current transform all return this
 * instance, and each block is copied byte for byte. It reports 8-byte blocks, and it ignores keys,
 * IVs and any transform assigned to it.
 */
using System;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class NoEncryptionAlgorithm : SymmetricAlgorithm, ISSHEncryptionAlgorithm, ICryptoTransform
  {
    void IDisposable.Dispose()
    {
      // Noop
    }

    public SymmetricAlgorithm EncryptionAlgorithm
    {
      get
      {
        return this;
      }
    }

    public ICryptoTransform CurrentTransform
    {
      get
      {
        return this;
      }
      set
      {
        // Noop
      }
    }

    public int CipherBlockSize
    {
      get
      {
        return 8;
      }
    }

    public int IVSize
    {
      get
      {
        // The IV size mirrors whatever KeySize the SymmetricAlgorithm base holds.
        return this.KeySize;
      }
    }

    public override ICryptoTransform CreateDecryptor( byte[] rgbKey, byte[] rgbIV )
    {
      return this;
    }

    public override ICryptoTransform CreateEncryptor( byte[] rgbKey, byte[] rgbIV )
    {
      return this;
    }

    public override void GenerateIV()
    {
      // Noop
    }

    public override void GenerateKey()
    {
      // Noop
    }

    public bool CanReuseTransform
    {
      get
      {
        return true;
      }
    }

    public bool CanTransformMultipleBlocks
    {
      get
      {
        return true;
      }
    }

    public int InputBlockSize
    {
      get
      {
        return 8;
      }
    }

    public int OutputBlockSize
    {
      get
      {
        return 8;
      }
    }

    public int TransformBlock( byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset )
    {
      // Copies inputCount bytes unchanged and reports that same count as written, whether or not
      // it is a multiple of the 8-byte block size.
      Buffer.BlockCopy( inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount );
      return inputCount;
    }

    public byte[] TransformFinalBlock( byte[] inputBuffer, int inputOffset, int inputCount )
    {
      // Returns a new array even when inputCount is 0, so the caller never gets its input buffer
      // back.
      byte[] outputBuffer = new byte[ inputCount ];
      Buffer.BlockCopy( inputBuffer, inputOffset, outputBuffer, 0, inputCount );
      return outputBuffer;
    }
  }
}
