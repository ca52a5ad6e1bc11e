// Stand-in for Xceed.Utils.Numerics.BigInteger of the maker's outside utility assembly (which can't be had):
// only the members the SSH code calls, handing the arithmetic on to System.Numerics.BigInteger.
using System;

namespace Xceed.Utils.Numerics
{
  public class BigInteger
  {
    private readonly System.Numerics.BigInteger m_value;

    private BigInteger( System.Numerics.BigInteger value )
    {
      m_value = value;
    }

    // An unsigned big-endian magnitude (as in an SSH mpint's bytes or a key parameter).
    public BigInteger( byte[] bigEndianBytes )
    {
      byte[] littleEndian = new byte[ bigEndianBytes.Length + 1 ];

      for( int i = 0; i < bigEndianBytes.Length; i++ )
        littleEndian[ i ] = bigEndianBytes[ bigEndianBytes.Length - 1 - i ];

      m_value = new System.Numerics.BigInteger( littleEndian );
    }

    public BigInteger( int value )
    {
      m_value = value;
    }

    // Big-endian bytes of the value: with signed, the two's complement form (a leading zero byte
    // when the top bit is set, as an mpint wants); without, the bare magnitude.
    public byte[] getBytes( bool signed )
    {
      byte[] littleEndian = m_value.ToByteArray();
      int length = littleEndian.Length;

      if( !signed && m_value.Sign >= 0 )
      {
        while( length > 1 && littleEndian[ length - 1 ] == 0 )
          length--;
      }

      byte[] result = new byte[ length ];

      for( int i = 0; i < length; i++ )
        result[ i ] = littleEndian[ length - 1 - i ];

      return result;
    }

    // The number of bits up to the most significant 1 bit.
    public int bitCount()
    {
      System.Numerics.BigInteger value = System.Numerics.BigInteger.Abs( m_value );
      int bits = 0;

      while( !value.IsZero )
      {
        value >>= 1;
        bits++;
      }

      return bits;
    }

    public static implicit operator BigInteger( int value )
    {
      return new BigInteger( value );
    }

    public static BigInteger operator %( BigInteger left, BigInteger right )
    {
      return new BigInteger( left.m_value % right.m_value );
    }

    public static BigInteger operator -( BigInteger left, BigInteger right )
    {
      return new BigInteger( left.m_value - right.m_value );
    }
  }
}
