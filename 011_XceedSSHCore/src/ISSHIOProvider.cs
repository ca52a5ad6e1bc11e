/*
 * Declares input and output streams, an input buffer size, and connect and disconnect hooks.
 */
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHIOProvider
  {
    Stream InputStream { get; }

    Stream OutputStream { get; }

    int InputStreamBufferSize { get; set; }

    void DoConnect();
    void DoDisconnect();
  }
}
