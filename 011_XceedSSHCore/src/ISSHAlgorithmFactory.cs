/*
 * Declares a factory that builds a T from an algorithm name.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHAlgorithmFactory<T>
  {
    T Create( string algorithmName );
  }
}
