/// <summary>
/// Holds the version as constant strings, plus two-byte arrays giving the minimum and latest
/// version values.
/// </summary>
internal class _XceedVersionInfo {
    public const string BaseVersion = "5.3";
    public const string Version = "5.3.13163.00000";

    public static readonly byte[] DMSMinVersion = new byte[] { 5, 3 };

    public static readonly byte[] UploadLatestVersion = new byte[] { 3, 1 };
    public static readonly byte[] UploadMinVersion = new byte[] { 3, 1 };
}
