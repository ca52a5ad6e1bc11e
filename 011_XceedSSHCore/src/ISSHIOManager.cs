/*
 * Declares input and output streams, a buffer size, received-data and end-of-stream callbacks, and
 * connect and disconnect hooks.
 */
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHIOManager
  {
    Stream InputStream { get; }

    Stream OutputStream { get; }

    int InputStreamBufferSize { get; set; }

    bool OnDataReceived( byte[] data, int dataOffset, int count );

    bool OnEndOfStream();

    void DoConnect();
    void DoDisconnect();
  }
}
