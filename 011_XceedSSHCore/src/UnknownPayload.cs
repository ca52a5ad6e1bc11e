/*
 * Payload that accepts any ID. It reports ID 0, stores the received ID without checking it, and
 * copies the rest of the stream into memory; sizing and writing throw NotSupportedException.
 */
using System;
using System.IO;
using Xceed.SSH.Utils;

namespace Xceed.SSH.Core
{
  public class UnknownPayload : SSHPacketPayload
  {
    public const byte PacketID = 0;

    protected byte IDInternal;

    protected MemoryStream DataInternal;

    public UnknownPayload()
    {
      this.IDInternal = 0;
      this.DataInternal = new MemoryStream();
    }

    public override byte ID
    {
      get { return PacketID; }
    }

    public byte ActualID
    {
      get
      {
        return this.IDInternal;
      }
    }

    /// <summary>
    /// Replaces the base check, so any ID is kept and exposed through ActualID.
    /// </summary>
    public override void SetID( byte id )
    {
      this.IDInternal = id;
    }

    protected override int DoGetCurrentSize()
    {
      throw new NotSupportedException();
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      // The packet id has already been read at this point.
      StreamCopy.Copy( stream, this.DataInternal );
    }

    protected override int DoWrite( Stream stream )
    {
      throw new NotSupportedException();
    }
  }
}
