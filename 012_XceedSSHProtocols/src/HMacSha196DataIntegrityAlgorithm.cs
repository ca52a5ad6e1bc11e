/*
 * Holds an HMAC-SHA1 keyed hash for SSH packet integrity, reporting a 20-byte key and a 12-byte
 * digest length, less than the 20 bytes SHA-1 outputs. ToString gives the SSH algorithm name.
 */
namespace Xceed.SSH.Protocols
{
	#region namespaces

using System;
using System.Security.Cryptography;

	#endregion namespaces

	public class HMacSha196DataIntegrityAlgorithm : Xceed.SSH.ISSHDataIntegrityAlgorithm, IDisposable
	{
		#region constructors

		public HMacSha196DataIntegrityAlgorithm()
		{
			this.HMACSHA1Internal = new HMACSHA1();
		}

		~HMacSha196DataIntegrityAlgorithm()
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
		/// Clears the hash, then nulls it so repeated disposal does nothing.
		/// </summary>
		protected virtual void Dispose( bool explicitDispose )
		{
			if( this.HMACSHA1Internal != null )
			{
				this.HMACSHA1Internal.Clear();
			}

			this.HMACSHA1Internal = null;
		}

		#endregion virtual members

		#region public properties

		public int KeyLength
		{
			get
			{
				// Key length in bytes, matching SHA-1's output size.
				return 20;
			}
		}

		public int DigestLength
		{
			get
			{
				// Only 12 of the 20 bytes the HMAC computes.
				return 12;
			}
		}

		public System.Security.Cryptography.KeyedHashAlgorithm DataIntegrityAlgorithm
		{
			get
			{
				// Null once disposed.
				return this.HMACSHA1Internal;
			}
		}

		#endregion public properties

		#region public methods

		public override string ToString()
		{
			return "hmac-sha1-96";
		}

		#endregion public methods

		#region protected fields

		protected HMACSHA1 HMACSHA1Internal;

		#endregion protected fields
	}
}
