/*
 * Pairs a numeric host ID with an IP address parsed at construction. The address can be replaced
 * later, and reads and writes through the property go through a private lock.
 */
#region Namespace inclusions
using System.Net;
#endregion

namespace  RENBEMEX.OMS.Distributor.Common
{
	public class HostInfo
	{
		private IPAddress m_ipAddress=null;
		private int m_id;
		private object m_LockObject;

		/// <summary>
		/// IPAddress.Parse throws FormatException for a string that is not a valid address.
		/// </summary>
		public HostInfo(int id,string ip)
		{
			this.m_id=id;
			this.m_ipAddress= IPAddress.Parse(ip);
			m_LockObject=new object();
		}
		public int Id
		{
			get
			{
				return m_id;
			}
		}

		public IPAddress IPAddress
		{
			get
			{
				lock (m_LockObject)
				{
					return m_ipAddress;
				}
			}
			set
			{
				lock (m_LockObject)
				{
					m_ipAddress=value;
				}
			}
		}

		public override string ToString()
		{
			return this.m_ipAddress.ToString()+ "(" +this.Id.ToString()+")";
		}


	}

}
