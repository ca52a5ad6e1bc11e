/*
 * Holds an HMAC-MD5 keyed hash for SSH packet integrity, reporting a 16-byte key and the full
 * 16-byte digest. ToString gives the SSH algorithm name, and Dispose clears the hash.
 */
namespace Xceed.SSH.Protocols
{
	#region namespaces

using System;
using System.Security.Cryptography;

	#endregion namespaces

	public class HMacMD5DataIntegrityAlgorithm : Xceed.SSH.ISSHDataIntegrityAlgorithm, IDisposable
	{
		#region constructors

		public HMacMD5DataIntegrityAlgorithm()
		{
			this.HMACMD5Internal = new System.Security.Cryptography.HMACMD5();
		}

		~HMacMD5DataIntegrityAlgorithm()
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
		/// Identical for finalizer and explicit disposal; the null check makes a second call a
		/// no-op.
		/// </summary>
		protected virtual void Dispose( bool explicitDispose )
		{
			if( this.HMACMD5Internal != null )
			{
				this.HMACMD5Internal.Clear();
			}

			this.HMACMD5Internal = null;
		}

		#endregion virtual members

		#region public properties

		public int KeyLength
		{
			get
			{
				// Key length in bytes, the size of an MD5 output.
				return 16;
			}
		}

		public int DigestLength
		{
			get
			{
				// The whole HMAC-MD5 output is used, with no truncation.
				return 16;
			}
		}

		public System.Security.Cryptography.KeyedHashAlgorithm DataIntegrityAlgorithm
		{
			get
			{
				// Returns null after disposal.
				return this.HMACMD5Internal;
			}
		}

		#endregion public properties

		#region public methods

		public override string ToString()
		{
			return "hmac-md5";
		}

		#endregion public methods

		#region protected fields

		protected HMACMD5 HMACMD5Internal;

		#endregion protected fields
	}
}
