/*
 * Wraps another TextWriter as an SSH trace sink. String and character writes are forwarded to the
 * wrapped writer, which is flushed after each call. Any exception it throws is swallowed, so a
 * failing writer never reaches the caller. A null wrapped writer turns every write into a no-op,
 * and the wrapped writer can be replaced through ExternalTextWriter.
 */
using System;
using System.IO;

namespace Xceed.SSH.Core
{
  public class DefaultSSHTraceWriter: System.IO.TextWriter, ISSHTraceWriter
  {
    public DefaultSSHTraceWriter( TextWriter outerTextWriter )
    {
      this.OuterTextWriterInternal = outerTextWriter;
    }

    protected TextWriter OuterTextWriterInternal;

    public TextWriter TextWriter
    {
      get
      {
        // Returns the wrapper itself rather than the wrapped writer, so writes through it keep the
        // null check and the exception swallowing.
        return ( this );
      }
    }

    public TextWriter ExternalTextWriter
    {
      get
      {
        return ( this.OuterTextWriterInternal );
      }
      set
      {
        this.OuterTextWriterInternal = value;
      }
    }

    public override System.Text.Encoding Encoding
    {
      get
      {
        return ( System.Text.Encoding.Unicode );
      }
    }

    public override void Write( string value )
    {
      if( this.OuterTextWriterInternal != null )
      {
        try
        {
          this.OuterTextWriterInternal.Write( value );
          this.OuterTextWriterInternal.Flush();
        }
        catch
        {
        }
      }
    }

    public override void Write( char value )
    {
      // Routed through the string overload so a single character gets the same null check, flush
      // and exception handling.
      this.Write( value.ToString() );
    }

    public override void WriteLine( string value )
    {
      if( this.OuterTextWriterInternal != null )
      {
        try
        {
          this.OuterTextWriterInternal.WriteLine( value );
          this.OuterTextWriterInternal.Flush();
        }
        catch
        {
        }
      }
    }


    public void Assert( Boolean expression, string topic )
    {
      if( !expression )
      {
        this.WriteLine( "--> ASSERTION FAILED: " + topic );
      }
    }



  }

}
