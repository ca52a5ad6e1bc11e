using System.Collections.Generic;

namespace Xceed.SSH.Core
{
  // The algorithm names of one kind, in order of preference (RFC 4253 7.1).
  public class SSHAlgorithmList : List<string>
  {
    public SSHAlgorithmList()
    {
    }

    public SSHAlgorithmList( string[] names )
      : base( names )
    {
    }
  }
}
