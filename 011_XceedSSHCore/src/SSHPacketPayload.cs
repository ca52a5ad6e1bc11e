/*
 * Frames a payload as one ID byte followed by a body that subclasses handle through DoRead and
 * DoWrite. Reading takes the ID from the stream, checks it through SetID, then parses the body.
 * Writing emits the ID, then the body, and the size is 1 plus DoGetCurrentSize.
 */
using System.IO;

namespace Xceed.SSH.Core
{
  public abstract class SSHPacketPayload : SSHPayload
  {
    public abstract byte ID { get; }

    public virtual void SetID( byte id )
    {
      var actualId = this.ID;

      // An ID of 0 accepts any incoming ID; otherwise a mismatch throws. Example: a payload with
      // ID 20 reading 21 throws.
      if( ( actualId > 0 ) && ( id != actualId ) )
        throw new InvalidPacketIDException( id, actualId );
    }

    public virtual void SetPacketLength( int length )
    {
    }

    public override int GetCurrentSize()
    {
      // Account for the ID byte.
      uint result = SSHByte.SizeU;
      result += (uint) this.DoGetCurrentSize();

      return ( int ) result;
    }

    public int Read( Stream stream )
    {
      int count = 0;
      this.Read( stream, ref count );

      return count;
    }


    public void Read( Stream stream, byte id, ref int count )
    {
      this.SetID( id );
      this.DoRead( stream, ref count );
    }

    public virtual void Read( Stream stream, ref int count )
    {
      byte id = SSHByte.Read( stream, ref count );
      this.Read( stream, id, ref count );
    }

    public virtual int Write( Stream stream, ref int count )
    {
      uint wrote = 0;

      // Write the id.
      wrote += (uint) SSHByte.Write( this.ID, stream );

      // Write the payload.
      wrote += (uint) this.DoWrite( stream );

      // Returns the caller's running count, not just this call's bytes.
      count += (int) wrote;

      return count;
    }
  }
}
