/*
 * Declares formatted writes, assertions, a TextWriter, and a settable external TextWriter.
 */
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHTraceWriter
  {
    void Write( string format, params object[] args );

    void WriteLine( string format, params object[] args );

    void Assert( bool expression, string topic );

    TextWriter TextWriter { get; }

    TextWriter ExternalTextWriter { get; set; }
  }
}
