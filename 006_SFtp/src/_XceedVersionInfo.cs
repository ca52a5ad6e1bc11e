/*
 * Holds version constants: Version is BaseVersion followed by a fixed build suffix, and three
 * static two-byte arrays hold further version numbers.
 */
#pragma warning disable 1591, 1591, 1587, 1570, 1571, 1572, 1573, 1574, 1584, 1580, 618, 108, 114, 419

internal class _XceedVersionInfo
{
  public const string BaseVersion = "5.3";
  /// <summary>
  /// Both parts are constants, so the joined string "5.3.13163.00000" is fixed at compile time.
  /// </summary>
  public const string Version = BaseVersion + ".13163.00000";

  public static readonly byte[] DMSMinVersion = new byte[] { 5, 3 };
  public static readonly byte[] UploadLatestVersion = new byte[] { 3, 1 };
  public static readonly byte[] UploadMinVersion = new byte[] { 3, 1 };
}
