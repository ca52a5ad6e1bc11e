using System.IO;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// SSH_MSG_KEXINIT: the cookie and the algorithm name-lists of each side (RFC 4253 7.1).
  /// A payload read from the peer keeps the exact bytes it was read from, since those bytes
  /// (I_C, I_S) enter the exchange hash.
  /// </summary>
  public class KeyExchangeInitializationPayload : SSHPacketPayload
  {
    public const byte PacketID = ( byte )SSHPacketPayloadID.KeyExchangeInit;
    public const int CookieSize = 16;

    public byte[] Cookie = new byte[ CookieSize ];
    public SSHAlgorithmList KeyExchangeAlgorithms = new SSHAlgorithmList();
    public SSHAlgorithmList ServerHostKeyAlgorithms = new SSHAlgorithmList();
    public SSHAlgorithmList EncryptionAlgorithmsClientToServer = new SSHAlgorithmList();
    public SSHAlgorithmList EncryptionAlgorithmsServerToClient = new SSHAlgorithmList();
    public SSHAlgorithmList MacAlgorithmsClientToServer = new SSHAlgorithmList();
    public SSHAlgorithmList MacAlgorithmsServerToClient = new SSHAlgorithmList();
    public SSHAlgorithmList CompressionAlgorithmsClientToServer = new SSHAlgorithmList();
    public SSHAlgorithmList CompressionAlgorithmsServerToClient = new SSHAlgorithmList();
    public SSHAlgorithmList LanguagesClientToServer = new SSHAlgorithmList();
    public SSHAlgorithmList LanguagesServerToClient = new SSHAlgorithmList();
    public bool FirstKeyExchangePacketFollows;
    public int Reserved;

    protected byte[] RawPayloadInternal;

    public KeyExchangeInitializationPayload()
    {
    }

    public KeyExchangeInitializationPayload( RandomNumberGenerator randomNumberGenerator,
      SSHAlgorithmList keyExchangeAlgorithms, SSHAlgorithmList serverHostKeyAlgorithms,
      SSHAlgorithmList encryptionAlgorithmsClientToServer, SSHAlgorithmList encryptionAlgorithmsServerToClient,
      SSHAlgorithmList macAlgorithmsClientToServer, SSHAlgorithmList macAlgorithmsServerToClient,
      SSHAlgorithmList compressionAlgorithmsClientToServer, SSHAlgorithmList compressionAlgorithmsServerToClient,
      SSHAlgorithmList languagesClientToServer, SSHAlgorithmList languagesServerToClient )
    {
      randomNumberGenerator.GetBytes( this.Cookie );

      this.KeyExchangeAlgorithms = keyExchangeAlgorithms;
      this.ServerHostKeyAlgorithms = serverHostKeyAlgorithms;
      this.EncryptionAlgorithmsClientToServer = encryptionAlgorithmsClientToServer;
      this.EncryptionAlgorithmsServerToClient = encryptionAlgorithmsServerToClient;
      this.MacAlgorithmsClientToServer = macAlgorithmsClientToServer;
      this.MacAlgorithmsServerToClient = macAlgorithmsServerToClient;
      this.CompressionAlgorithmsClientToServer = compressionAlgorithmsClientToServer;
      this.CompressionAlgorithmsServerToClient = compressionAlgorithmsServerToClient;
      this.LanguagesClientToServer = languagesClientToServer;
      this.LanguagesServerToClient = languagesServerToClient;
    }

    public override byte ID
    {
      get { return PacketID; }
    }

    /// <summary>
    /// The payload as it goes in the exchange hash: the message number followed by the fields,
    /// exactly as read from the peer, or as this payload writes them.
    /// </summary>
    public byte[] GetPayloadBytes()
    {
      if( this.RawPayloadInternal != null )
        return ( byte[] )this.RawPayloadInternal.Clone();

      using( var memoryStream = new MemoryStream() )
      {
        int count = 0;
        this.Write( memoryStream, ref count );
        return memoryStream.ToArray();
      }
    }

    protected override int DoGetCurrentSize()
    {
      int size = CookieSize;

      foreach( var list in this.NameLists )
        size += SSHNameList.GetSize( list );

      return size + SSHBool.Size + SSHUInt32.Size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      var raw = new MemoryStream();
      raw.WriteByte( this.ID );
      Xceed.SSH.Utils.StreamCopy.Copy( stream, raw );

      this.RawPayloadInternal = raw.ToArray();
      raw.Position = 1;

      SSHByte.Read( raw, this.Cookie, 0, CookieSize, ref count );

      foreach( var list in this.NameLists )
      {
        list.Clear();

        foreach( var name in SSHNameList.Read( raw, ref count ) )
        {
          if( name.Length > 0 )
            list.Add( name );
        }
      }

      this.FirstKeyExchangePacketFollows = SSHBool.Read( raw, ref count );
      this.Reserved = SSHUInt32.Read( raw, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int count = SSHByte.Write( this.Cookie, stream );

      foreach( var list in this.NameLists )
        count += SSHNameList.Write( stream, list );

      count += SSHBool.Write( this.FirstKeyExchangePacketFollows, stream );
      count += SSHUInt32.Write( this.Reserved, stream );

      return count;
    }

    protected SSHAlgorithmList[] NameLists
    {
      get
      {
        return new SSHAlgorithmList[] { this.KeyExchangeAlgorithms, this.ServerHostKeyAlgorithms,
          this.EncryptionAlgorithmsClientToServer, this.EncryptionAlgorithmsServerToClient,
          this.MacAlgorithmsClientToServer, this.MacAlgorithmsServerToClient,
          this.CompressionAlgorithmsClientToServer, this.CompressionAlgorithmsServerToClient,
          this.LanguagesClientToServer, this.LanguagesServerToClient };
      }
    }
  }
}
