namespace Xceed.SSH.SFtp
{
	/// <summary>
	/// This is an SFtp protocol packet type containing a request for an SFtp server to create a directory.
	/// Its data, a path and attributes, is that of SetFileAttributesPayload.
	/// </summary>
	public class CreateDirectoryPayload : SetFileAttributesPayload
	{
		#region Constants

		public new const byte PacketType = 14; // SSH_FXP_MKDIR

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
