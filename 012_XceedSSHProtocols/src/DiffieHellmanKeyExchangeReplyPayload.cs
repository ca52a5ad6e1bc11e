using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_KEXDH_REPLY: the server's host key blob K_S, its public value f and the signature
  /// of the exchange hash (RFC 4253 8).
  /// </summary>
  public class DiffieHellmanKeyExchangeReplyPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHPacketPayloadID.DiffieHellmanKeyExchangeReply;

    public byte[] HostKey;
    public byte[] F;
    public byte[] Signature;

    public override byte ID
    {
      get { return PacketID; }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHString.GetSize( this.HostKey ) + SSHMPInt.GetSize( this.F ) + SSHString.GetSize( this.Signature );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      SSHString.Read( stream, out this.HostKey, ref count );
      SSHMPInt.Read( stream, out this.F, false, ref count );
      SSHString.Read( stream, out this.Signature, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = 0;
      SSHString.Write( this.HostKey, stream, ref count );
      count += SSHMPInt.Write( this.F, stream );
      SSHString.Write( this.Signature, stream, ref count );
      return count;
    }
  }
}
