using System;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for UsableEventArgs.
	/// </summary>
	[Serializable]
	public class UsableEventArgs : EventArgs
	{
		public Object Args;

		public UsableEventArgs(Object obj)
		{
			Args = obj;
		}
	}
}
