/*
 * Encodes a boolean as one SSH byte: reading treats any nonzero byte as true, and writing emits 1
 * or 0 through SSHByte. The write methods return the one-byte Size so callers can advance their
 * offset or total.
 */
using System.IO;

namespace Xceed.SSH.Core
{
  public struct SSHBool
  {
    public SSHBool(bool value)
    {
      this.Value = value;
    }

    #region Value Property

    public bool Value;

    #endregion

    #region Static Read/Write Methods

    public static bool Read(byte[] buffer,
                            int offset)
    {
      byte value = SSHByte.Read(buffer, offset);

      // Any nonzero byte, e.g. 0x02, decodes as true, while the write methods only ever emit 1 or
      // 0.
      return ((value == 0) ? false : true);
    }

    public static bool Read(Stream stream)
    {
      byte value = SSHByte.Read(stream);

      return ((value == 0) ? false : true);
    }

    public static bool Read(Stream stream,
                            ref int count)
    {
      bool value = SSHBool.Read(stream);

      // Adds the fixed one-byte size to the caller's running total, so count includes the byte
      // just consumed.
      count += SSHBool.Size;

      return value;
    }

    public static int Write(bool value,
                            byte[] buffer,
                            int bufferOffset)
    {
      byte convertedValue = (byte)(value ? 1 : 0);

      SSHByte.Write(convertedValue, buffer, bufferOffset);

      return SSHBool.Size;
    }

    public static int Write(bool value,
                            Stream stream)
    {
      byte convertedValue = (byte)(value ? 1 : 0);

      SSHByte.Write(convertedValue, stream);

      return SSHBool.Size;
    }

    #endregion Static Read/Write Methods

    #region Constants

    public const int Size = 1;
    internal const uint SizeU = (uint)SSHBool.Size;

    #endregion
  }
}
