using System.IO;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// The "publickey" method (RFC 4252 §7): a flag telling whether a signature follows, the public
  /// key algorithm name, the public key blob and, when flagged, the signature blob.
  /// </summary>
  public class PublicKeyUserAuthenticationRequestPayload : UserAuthenticationRequestPayload
  {
    public const string PublicKeyMethodName = "publickey";

    public PublicKeyUserAuthenticationRequestPayload()
      : base( PublicKeyMethodName )
    {
    }

    protected string PublicKeyAlgorithmNameInternal;
    public string PublicKeyAlgorithmName
    {
      get { return this.PublicKeyAlgorithmNameInternal; }
      set { this.PublicKeyAlgorithmNameInternal = value; }
    }

    protected byte[] PublicKeyInternal;
    public byte[] PublicKey
    {
      get { return this.PublicKeyInternal; }
      set { this.PublicKeyInternal = value; }
    }

    /// <summary>
    /// The signature blob (algorithm name and signature); null for a query without signature.
    /// </summary>
    protected byte[] SignatureInternal;
    public byte[] Signature
    {
      get { return this.SignatureInternal; }
      set { this.SignatureInternal = value; }
    }

    /// <summary>
    /// The data the signature covers: the session identifier as a string, then this request up
    /// to the public key blob with the flag set to TRUE.
    /// </summary>
    public byte[] GetSignedData( byte[] sessionIdentifier )
    {
      byte[] signature = this.SignatureInternal;
      this.SignatureInternal = new byte[ 0 ];

      try
      {
        using( MemoryStream stream = new MemoryStream() )
        {
          SSHString.Write( sessionIdentifier, stream );
          SSHByte.Write( this.ID, stream );
          SSHString.Write( this.UserNameInternal, Encoding.UTF8, stream );
          SSHString.Write( this.ServiceNameInternal, Encoding.ASCII, stream );
          SSHString.Write( this.MethodNameInternal, Encoding.ASCII, stream );
          this.WriteKey( stream );

          return stream.ToArray();
        }
      }
      finally
      {
        this.SignatureInternal = signature;
      }
    }

    protected override int DoGetMethodDataSize()
    {
      int size = SSHBool.Size
        + SSHString.GetSize( this.PublicKeyAlgorithmNameInternal, Encoding.ASCII )
        + SSHString.GetSize( this.PublicKeyInternal );

      if( this.SignatureInternal != null )
        size += SSHString.GetSize( this.SignatureInternal );

      return size;
    }

    protected override void DoReadMethodData( Stream stream, ref int count )
    {
      bool signed = SSHBool.Read( stream, ref count );

      this.PublicKeyAlgorithmNameInternal = SSHString.Read( stream, Encoding.ASCII, ref count );
      SSHString.Read( stream, out this.PublicKeyInternal, ref count );
      this.SignatureInternal = null;

      if( signed )
        SSHString.Read( stream, out this.SignatureInternal, ref count );
    }

    protected override int DoWriteMethodData( Stream stream )
    {
      int count = this.WriteKey( stream );

      if( this.SignatureInternal != null )
        SSHString.Write( this.SignatureInternal, stream, ref count );

      return count;
    }

    private int WriteKey( Stream stream )
    {
      int count = SSHBool.Write( this.SignatureInternal != null, stream );

      SSHString.Write( this.PublicKeyAlgorithmNameInternal, Encoding.ASCII, stream, ref count );
      SSHString.Write( this.PublicKeyInternal, stream, ref count );

      return count;
    }
  }
}
