namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	/// <summary>
	/// Summary description for ITCPData.
	/// </summary>
	public interface ITCPData
	{
	
		int Length
		{
			get;
		}
		
		int CopyData( byte[] data , int destOffset );
		
		int CopyData( System.IO.MemoryStream data , int destOffset, bool AppendLength );
	}
}
