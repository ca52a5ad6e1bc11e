/*
 * Declares a single property exposing a RandomNumberGenerator.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Core
{
  public interface ISSHUtilityManager
  {
    RandomNumberGenerator RandomNumberGenerator { get; }
  }
}
