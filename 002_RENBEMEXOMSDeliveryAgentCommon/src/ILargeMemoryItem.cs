/*
 * Contract for a disposable byte buffer that can also be sent as TCP data: callers fill it with
 * CopyMemory, read typed values at byte offsets, copy it out, and release it with FreeMemory or
 * Dispose.
 */
using System;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	/// <summary>
	/// Summary description for ILargeMemoryItem.
	/// </summary>
	public interface ILargeMemoryItem : IDisposable , ITCPData
	{

		#region Properties

		byte[] Data
		{
			get;			
		}

        object UserObject
        {
            get;
            set;
        }


        #endregion Properties

		#region Methods

		 void SetLength(int len);
		 
		 /// <summary>
		 /// Tells capacity ...
		 /// </summary>
		 int Capacity
		 { 
			get;
		 }
		
		 int Start
		{
			get;
		}
						
		/// <summary>
		/// Free the item's for this strucutre ..
		/// </summary>
		 void FreeMemory();
		 
		 void CopyMemory(byte[] src, int srcOffset, int srcLen);

		 void CopyMemoryTo(byte[] dest, int destOffset, int srcLen);

		 short ToInt16(int offset);
		 int ToInt32(int offset);
		 long ToInt64(int offset);
		 char ToChar(int offset);
		 double ToDouble(int offset);
		 string ToBString(int offset,int length);

		 ushort ToUInt16(int offset);
		 uint ToUInt32(int offset);
		 ulong ToUInt64(int offset);

		 int CopyData(byte[] data , int destOffset);

        int CopyTCPData( ITCPData data );

        /// <summary>
        /// Redeclared with new, so one public Dispose in an implementing class satisfies both this
        /// member and IDisposable.Dispose.
        /// </summary>
        new void Dispose();
        #endregion Methods

    }
}
