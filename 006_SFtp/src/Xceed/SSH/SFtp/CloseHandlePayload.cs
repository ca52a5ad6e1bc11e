namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to close a handle.
	/// </summary>
	public class CloseHandlePayload : SFtpHandlePayload
	{
		#region Constants

		public const byte PacketType = 4; // SSH_FXP_CLOSE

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
