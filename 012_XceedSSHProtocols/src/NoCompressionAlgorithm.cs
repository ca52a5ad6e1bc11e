/*
 * Fills the compression slot without compressing anything: no context is created or released, and
 * the given stream is returned unwrapped.
 */
using System.IO;

namespace Xceed.SSH.Protocols
{
  public class NoCompressionAlgorithm : ISSHCompressionAlgorithm
  {
    public void Dispose()
    {
      // Noop
    }

    public void CreateCompressionContext()
    {
      // Noop
    }

    public void ReleaseCompressionContext()
    {
      // Noop
    }

    public Stream GetCompressionStream( Stream innerStream )
    {
      return innerStream;
    }
  }
}
