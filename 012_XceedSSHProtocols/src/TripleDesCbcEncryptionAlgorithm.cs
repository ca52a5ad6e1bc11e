/*
 * Configures a Triple DES provider for CBC mode without padding and exposes it through the SSH
 * encryption-algorithm interface. The constructor fixes the key, block and feedback sizes and
 * caches the block length in bytes. Callers create an ICryptoTransform from EncryptionAlgorithm
 * and store it in CurrentTransform, and Dispose releases that transform before clearing the
 * provider.
 */
namespace Xceed.SSH.Protocols
{
	#region namespaces

using System;
using System.Security.Cryptography;

	#endregion namespaces

	public class TripleDesCbcEncryptionAlgorithm : Xceed.SSH.ISSHEncryptionAlgorithm, IDisposable
	{
		#region constructors

		public TripleDesCbcEncryptionAlgorithm()
		{
			this.TripleDESInternal = new TripleDESCryptoServiceProvider();
			this.TripleDESInternal.Mode = CipherMode.CBC;
			// No padding, so every buffer must be a multiple of the 8-byte block.
			this.TripleDESInternal.Padding = System.Security.Cryptography.PaddingMode.None;
			// 192 bits is 24 bytes, three 8-byte DES keys.
			this.TripleDESInternal.KeySize = 192;
			this.TripleDESInternal.BlockSize = 8 * 8;
			this.TripleDESInternal.FeedbackSize = 8 * 8;
			// 64 / 8 gives 8 bytes for CipherBlockSize.
			this.CipherBlockSizeInternal = this.TripleDESInternal.BlockSize / 8;
		}

		~TripleDesCbcEncryptionAlgorithm()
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
		/// The flag is ignored; afterward both fields are null, so later calls do nothing.
		/// </summary>
		protected virtual void Dispose( bool explicitDispose )
		{
			if( this.TripleDESInternal != null )
			{
				if( this.TransformInternal != null )
					this.TransformInternal.Dispose();

				this.TripleDESInternal.Clear();
			}

			this.TransformInternal = null;
			this.TripleDESInternal = null;
		}

		#endregion virtual members

		#region public properties

		public SymmetricAlgorithm EncryptionAlgorithm
		{
			get
			{
				return this.TripleDESInternal;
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
				// In bits, here 64, while CipherBlockSize is in bytes.
				return this.TripleDESInternal.BlockSize;
			}
		}

		#endregion public properties

		#region public methods

		public override string ToString()
		{
			return "3des-cbc";
		}

		#endregion public methods

		#region protected fields

		protected TripleDESCryptoServiceProvider TripleDESInternal;
		protected System.Security.Cryptography.ICryptoTransform TransformInternal;
		protected int CipherBlockSizeInternal;

		#endregion protected fields
	}
}
