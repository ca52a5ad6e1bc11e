namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing the handle of a file or directory opened by an SFtp server.
	/// </summary>
	public class HandleResponsePayload : SFtpHandlePayload
	{
		#region Constants

		public const byte PacketType = 102; // SSH_FXP_HANDLE

		#endregion

		#region Override of SFtpMessage

		public override byte ID
		{
			get
			{
				return PacketType;
			}
		}
		#endregion
	}
}
