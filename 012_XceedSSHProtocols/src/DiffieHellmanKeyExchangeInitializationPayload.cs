using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_KEXDH_INIT: the client's public value e as an mpint (RFC 4253 8).
  /// </summary>
  public class DiffieHellmanKeyExchangeInitializationPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHPacketPayloadID.DiffieHellmanKeyExchangeInit;

    public byte[] E;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHMPInt.GetSize( this.E );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      SSHMPInt.Read( stream, out this.E, false, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return SSHMPInt.Write( this.E, stream );
    }
  }
}
