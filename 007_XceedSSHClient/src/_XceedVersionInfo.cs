using System;


internal class _XceedVersionInfo
{
	// The "base version"
	public const string BaseVersion = "5.3";

	// Use this to programmatically access the full version
	public const string Version = "5.3.13163.00000";

	public static readonly byte[] DMSMinVersion = { 5, 3 };
	public static readonly byte[] UploadLatestVersion = { 3, 1 };
	public static readonly byte[] UploadMinVersion = { 3, 1 };
}
