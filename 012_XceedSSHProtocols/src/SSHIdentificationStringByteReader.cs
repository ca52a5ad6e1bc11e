using System.IO;
using System.Text;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// Reads the server's identification string "SSH-protoversion-softwareversion SP comments CR LF"
  /// one byte at a time, so nothing past its line end is taken from the stream. Lines before it
  /// that do not start with "SSH-" are skipped (RFC 4253 4.2).
  /// </summary>
  public class SSHIdentificationStringByteReader : SSHIdentificationString
  {
    private ReaderState m_state = ReaderState.HuntProtocolID;

    public ReaderState State
    {
      get { return m_state; }
    }

    public void ProcessStream( Stream stream )
    {
      var line = new MemoryStream();
      int value;

      while( m_state != ReaderState.Ended && ( value = stream.ReadByte() ) >= 0 )
      {
        if( value != ShortEOL )
        {
          line.WriteByte( ( byte )value );

          if( line.Length > MaxIDStringLength * 32 )
            throw new SSHIdentificationStringException( "The server sent a line too long for an identification string." );

          continue;
        }

        var text = Encoding.UTF8.GetString( line.ToArray() ).TrimEnd( '\r' );
        line.SetLength( 0 );

        if( text.StartsWith( DefaultProtocolIDStringFull ) )
          this.Parse( text );
      }
    }

    private void Parse( string text )
    {
      m_state = ReaderState.ExtractProtocolVersion;
      var rest = text.Substring( DefaultProtocolIDStringFull.Length );
      int separator = rest.IndexOf( SeparatorChar );

      if( separator < 0 )
        throw new SSHIdentificationStringException( "The identification string '" + text + "' has no software version." );

      this.ProtocolID = DefaultProtocolIDString;
      this.ProtocolVersion = rest.Substring( 0, separator );
      rest = rest.Substring( separator + 1 );

      m_state = ReaderState.ExtractSoftwareVersion;
      int space = rest.IndexOf( CommentPrefixChar );
      this.SoftwareVersion = ( space < 0 ) ? rest : rest.Substring( 0, space );

      m_state = ReaderState.ExtractComments;
      this.Comments = ( space < 0 ) ? null : rest.Substring( space + 1 );

      m_state = ReaderState.Ended;
    }
  }
}
