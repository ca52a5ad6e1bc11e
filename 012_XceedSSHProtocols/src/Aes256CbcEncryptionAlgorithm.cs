/*
 * Exposes a managed Rijndael cipher as AES with a 256-bit key in CBC mode without padding, behind
 * the SSH encryption-algorithm interface. Construction fixes the key, block and feedback sizes and
 * caches the block length in bytes. A caller builds an ICryptoTransform from EncryptionAlgorithm
 * and stores it in CurrentTransform; Dispose then releases that transform before clearing the
 * cipher.
 */
namespace Xceed.SSH.Protocols
{
	#region namespaces

using System;
using System.Security.Cryptography;

	#endregion namespaces

	public class Aes256CbcEncryptionAlgorithm : Xceed.SSH.ISSHEncryptionAlgorithm, IDisposable
	{
		#region constructors

		public Aes256CbcEncryptionAlgorithm()
		{
			this.RijndaelManagedInternal = new RijndaelManaged();
            this.RijndaelManagedInternal.Mode = CipherMode.CBC;
			// Without padding the caller must hand over data already aligned to the 16-byte block.
			this.RijndaelManagedInternal.Padding = System.Security.Cryptography.PaddingMode.None;
			this.RijndaelManagedInternal.KeySize = 256;
            // The block stays 128 bits even though the key is 256, so CipherBlockSize is 128 / 8 =
            // 16 bytes.
            this.RijndaelManagedInternal.BlockSize = 128;
            this.RijndaelManagedInternal.FeedbackSize = 128;
			this.CipherBlockSizeInternal = this.RijndaelManagedInternal.BlockSize / 8;
		}

		~Aes256CbcEncryptionAlgorithm()
		{
			this.Dispose( false );
		}

		#endregion constructors

		#region virtual members

		public void Dispose()
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Same cleanup for both paths; nulling the fields makes repeated calls harmless.
		/// </summary>
		protected virtual void Dispose( bool explicitDispose )
		{
			if( this.RijndaelManagedInternal != null )
			{
				if( this.TransformInternal != null )
					this.TransformInternal.Dispose();

				this.RijndaelManagedInternal.Clear();
			}

			this.TransformInternal = null;
			this.RijndaelManagedInternal = null;
		}

		#endregion virtual members

		#region public properties

		public SymmetricAlgorithm EncryptionAlgorithm
		{
			get
			{
				return this.RijndaelManagedInternal;
			}
		}

		public ICryptoTransform CurrentTransform
		{
			get
			{
				return this.TransformInternal;
			}
			set
			{
				this.TransformInternal = value;
			}
		}

		public int CipherBlockSize
		{
			get
			{
				return this.CipherBlockSizeInternal;
			}
		}

		public int IVSize
		{
			get
			{
				// Value in bits, here 128, not bytes.
				return this.RijndaelManagedInternal.BlockSize;
			}
		}

		#endregion public properties

		#region public methods

		public override string ToString()
		{
			return "aes256-cbc";
		}

		#endregion public methods

		#region protected fields

		protected RijndaelManaged RijndaelManagedInternal;
		protected System.Security.Cryptography.ICryptoTransform TransformInternal;
		protected int CipherBlockSizeInternal;

		#endregion protected fields
	}
}
