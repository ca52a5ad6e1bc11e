namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to open a directory for reading.
	/// </summary>
	public class OpenDirectoryPayload : SFtpPathPayload
	{
		#region Constants

		public const byte PacketType = 11; // SSH_FXP_OPENDIR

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
