namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to read the next entries of an open directory.
	/// </summary>
	public class ReadDirectoryPayload : SFtpHandlePayload
	{
		#region Constants

		public const byte PacketType = 12; // SSH_FXP_READDIR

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
