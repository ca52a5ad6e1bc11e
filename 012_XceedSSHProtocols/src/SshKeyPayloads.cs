using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// Base of the key and signature blobs: "string format-name" followed by the fields of the
  /// format (RFC 4253 6.6). ReadPayload/GetPayload convert from and to the blob bytes.
  /// </summary>
  public abstract class SshKeyPayloadBase : SSHPayload
  {
    public abstract string FormatName { get; }

    public void ReadPayload( byte[] payload )
    {
      int count = 0;
      this.DoRead( new MemoryStream( payload, false ), ref count );
    }

    public byte[] GetPayload()
    {
      using( var memoryStream = new MemoryStream() )
      {
        this.DoWrite( memoryStream );
        return memoryStream.ToArray();
      }
    }

    protected override int DoGetCurrentSize()
    {
      return SSHString.GetSize( this.FormatName, Encoding.ASCII ) + this.GetFieldsSize();
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      string formatName = SSHString.Read( stream, Encoding.ASCII, ref count );

      if( formatName != this.FormatName )
        throw new SSHPublicKeyAlgorithmException( string.Format( "A '{0}' blob was found where a '{1}' blob was expected.", formatName, this.FormatName ) );

      this.ReadFields( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return SSHString.Write( this.FormatName, Encoding.ASCII, stream ) + this.WriteFields( stream );
    }

    protected abstract int GetFieldsSize();
    protected abstract void ReadFields( Stream stream, ref int count );
    protected abstract int WriteFields( Stream stream );

    protected static int GetMPIntsSize( params byte[][] values )
    {
      int size = 0;

      foreach( var value in values )
        size += SSHMPInt.GetSize( value );

      return size;
    }

    protected static byte[] ReadMPInt( Stream stream, ref int count )
    {
      byte[] value;
      SSHMPInt.Read( stream, out value, false, ref count );
      return value;
    }

    protected static int WriteMPInts( Stream stream, params byte[][] values )
    {
      int count = 0;

      foreach( var value in values )
        count += SSHMPInt.Write( value, stream );

      return count;
    }
  }

  public abstract class SshPublicKeyPayload : SshKeyPayloadBase
  {
  }

  /// <summary>
  /// A private key's secret fields, as big-endian bytes, filled in by the caller.
  /// </summary>
  public abstract class SshPrivateKeyPayload
  {
  }

  /// <summary>
  /// A signature blob: "string format-name, string signature" (RFC 4253 6.6).
  /// </summary>
  public abstract class SshSignaturePayload : SshKeyPayloadBase
  {
    public byte[] Signature;

    protected override int GetFieldsSize()
    {
      return SSHString.GetSize( this.Signature );
    }

    protected override void ReadFields( Stream stream, ref int count )
    {
      SSHString.Read( stream, out this.Signature, ref count );
    }

    protected override int WriteFields( Stream stream )
    {
      return SSHString.Write( this.Signature, stream );
    }
  }

  /// <summary>
  /// "ssh-rsa" public key: mpint e, mpint n.
  /// </summary>
  public class SshRsaPublicKeyPayload : SshPublicKeyPayload
  {
    public byte[] E;
    public byte[] N;

    public override string FormatName
    {
      get { return SSHPublicKeyMethods.SshRsaPublicKeyAlgorithm; }
    }

    protected override int GetFieldsSize()
    {
      return GetMPIntsSize( this.E, this.N );
    }

    protected override void ReadFields( Stream stream, ref int count )
    {
      this.E = ReadMPInt( stream, ref count );
      this.N = ReadMPInt( stream, ref count );
    }

    protected override int WriteFields( Stream stream )
    {
      return WriteMPInts( stream, this.E, this.N );
    }
  }

  /// <summary>
  /// "ssh-rsa" private part: d, p, q and q^-1 mod p.
  /// </summary>
  public class SshRsaPrivateKeyPayload : SshPrivateKeyPayload
  {
    public byte[] PrivateExponent;
    public byte[] P;
    public byte[] Q;
    public byte[] InverseQModP;
  }

  public class SshRsaSignaturePayload : SshSignaturePayload
  {
    public override string FormatName
    {
      get { return SSHPublicKeyMethods.SshRsaPublicKeyAlgorithm; }
    }
  }

  /// <summary>
  /// "ssh-dss" public key: mpint p, mpint q, mpint g, mpint y.
  /// </summary>
  public class SshDssPublicKeyPayload : SshPublicKeyPayload
  {
    public byte[] P;
    public byte[] Q;
    public byte[] G;
    public byte[] Y;

    public override string FormatName
    {
      get { return SSHPublicKeyMethods.SshDssPublicKeyAlgorithm; }
    }

    protected override int GetFieldsSize()
    {
      return GetMPIntsSize( this.P, this.Q, this.G, this.Y );
    }

    protected override void ReadFields( Stream stream, ref int count )
    {
      this.P = ReadMPInt( stream, ref count );
      this.Q = ReadMPInt( stream, ref count );
      this.G = ReadMPInt( stream, ref count );
      this.Y = ReadMPInt( stream, ref count );
    }

    protected override int WriteFields( Stream stream )
    {
      return WriteMPInts( stream, this.P, this.Q, this.G, this.Y );
    }
  }

  /// <summary>
  /// "ssh-dss" private part: x.
  /// </summary>
  public class SshDssPrivateKeyPayload : SshPrivateKeyPayload
  {
    public byte[] DssPrivateKey;
  }

  /// <summary>
  /// "ssh-dss" signature: a 40-byte blob, r and s of 160 bits each.
  /// </summary>
  public class SshDssSignaturePayload : SshSignaturePayload
  {
    public override string FormatName
    {
      get { return SSHPublicKeyMethods.SshDssPublicKeyAlgorithm; }
    }
  }
}
