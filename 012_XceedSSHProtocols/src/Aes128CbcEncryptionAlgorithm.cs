/*
 * Wraps a managed Rijndael cipher set up as AES with a 128-bit key in CBC mode without padding,
 * and exposes it through the SSH encryption-algorithm interface. The constructor fixes every
 * cipher parameter and caches the block size in bytes. Callers take EncryptionAlgorithm to create
 * an ICryptoTransform and park it in CurrentTransform, where Dispose will later release it
 * together with the cipher. ToString yields the SSH algorithm name.
 */
namespace Xceed.SSH.Protocols
{
	#region namespaces

using System;
using System.Security.Cryptography;

	#endregion namespaces

	public class Aes128CbcEncryptionAlgorithm : Xceed.SSH.ISSHEncryptionAlgorithm, IDisposable
	{
		#region constructors

		public Aes128CbcEncryptionAlgorithm()
		{
			this.RijndaelManagedInternal = new RijndaelManaged();
            this.RijndaelManagedInternal.Mode = CipherMode.CBC;
            // With no padding, every buffer passed to the transform must already be a whole number
            // of 16-byte blocks.
            this.RijndaelManagedInternal.Padding = System.Security.Cryptography.PaddingMode.None;
            this.RijndaelManagedInternal.KeySize = 128;
            this.RijndaelManagedInternal.BlockSize = 128;
            this.RijndaelManagedInternal.FeedbackSize = 128;
			// 128 bits / 8 gives 16 bytes, the unit CipherBlockSize reports.
			this.CipherBlockSizeInternal = this.RijndaelManagedInternal.BlockSize / 8;
		}

		~Aes128CbcEncryptionAlgorithm()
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
		/// The flag is ignored, so the finalizer and Dispose do the same cleanup; a second call
		/// finds both fields null and does nothing.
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
				// Replacing the transform does not dispose the previous one; only the transform
				// held at Dispose time is released.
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
				// Reported in bits (128), while CipherBlockSize is in bytes.
				return this.RijndaelManagedInternal.BlockSize;
			}
		}

		#endregion public properties

		#region public methods

		public override string ToString()
		{
			return "aes128-cbc";
		}

		#endregion public methods

		#region protected fields

		protected RijndaelManaged RijndaelManagedInternal;
		protected System.Security.Cryptography.ICryptoTransform TransformInternal;
		protected int CipherBlockSizeInternal;

		#endregion protected fields
	}
}
