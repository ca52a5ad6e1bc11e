namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to remove a directory.
	/// </summary>
	public class RemoveDirectoryPayload : SFtpPathPayload
	{
		#region Constants

		public const byte PacketType = 15; // SSH_FXP_RMDIR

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
