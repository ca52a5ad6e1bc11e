using System.IO;

namespace Xceed.SSH.Core
{
  public abstract class SSHPayload
  {
    public virtual int GetCurrentSize()
    {
      return this.DoGetCurrentSize();
    }

    protected abstract int DoGetCurrentSize();
    protected abstract void DoRead( Stream stream, ref int count );
    protected abstract int DoWrite( Stream stream );
  }
}
