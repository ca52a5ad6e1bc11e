/*
 * Declares the hooks a payload implements: current size, reading and writing.
 */
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHPayload
  {
    int DoGetCurrentSize();
    void DoRead( Stream stream, ref int count );
    int DoWrite( Stream stream );
  }
}
