using System;

namespace Xceed.SSH.Protocols
{
  /// <summary nosupportedlanguages="not">
  /// Represents a compression algorithm used by a SSH session.
  /// </summary>
  /// 
  /// <remarks>
  /// <para>
  /// This interface defines the methods that a compression 
  /// algorithm must implement in order to be usable by the SSH library.
  /// </para>
  /// </remarks>
  public interface ISSHCompressionAlgorithm : IDisposable
  {
    /// <summary>
    /// Allocates the resources required to perform compression 
    /// or decompression operations.
    /// </summary>
    void CreateCompressionContext();

    /// <summary>
    /// Releases the resources used to perform a compression
    /// or decompression operation.
    /// </summary>
    void ReleaseCompressionContext();

    /// <summary>
    /// Returns a compression stream which will write compressed bytes
    /// to the specified <see cref="System.IO.Stream"/> object.
    /// </summary>
    /// 
    /// <param name="innerStream">
    /// The <see cref="System.IO.Stream"/> where the compressed output of
    /// the compression stream will be written.
    /// </param>
    /// 
    /// <returns>
    /// A <see cref="System.IO.Stream"/> that will write uncompressed bytes
    /// in compressed form to the specified <paramref name="innerStream"/>.
    /// </returns>
    System.IO.Stream GetCompressionStream( System.IO.Stream innerStream );
  }
}
