using System;

using Xceed.FileSystem;
using Xceed.SSH.SFtp;

namespace Xceed.SSH.Client
{
  /// <summary>
  /// An exception that is thrown when an item cannot be accessed.
  /// </summary>
  public class ItemAccessDeniedException : FileSystemException
  {
    private const string m_defaultMessage = "Cannot access the item.";

    /// <summary>
    /// Initializes a new instance of the ItemAccessDeniedException class.
    /// </summary>
    /// <param name="item">The file system item that caused the exception.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="item"/> is null.</exception>
    public ItemAccessDeniedException(FileSystemItem item)
      : base(m_defaultMessage, item)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ItemAccessDeniedException class.
    /// </summary>
    /// <param name="message">The message displayed with the exception.</param>
    /// <param name="item">The file system item that caused the exception.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="message"/> is null. <BR/>-OR- <BR/><paramref name="item"/> is null.</exception>
    public ItemAccessDeniedException(String message, FileSystemItem item)
      : base(message, item)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ItemAccessDeniedException class.
    /// </summary>
    /// <param name="item">The file system item that caused the exception.</param>
    /// <param name="inner">The exception that is the cause of this exception. If not null, the current 
    /// exception is raised in a catch block that handles the inner exception.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="item"/> is null.</exception>
    public ItemAccessDeniedException( FileSystemItem item, Exception inner )
      : base( m_defaultMessage, item, inner )
    {
    }

    /// <summary>
    /// Initializes a new instance of the ItemAccessDeniedException class.
    /// </summary>
    /// <param name="message">The message displayed with the exception.</param>
    /// <param name="item">The file system item that caused the exception.</param>
    /// <param name="inner">The exception that is the cause of this exception. If not null, the current 
    /// exception is raised in a catch block that handles the inner exception.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="message"/> is null. <BR/>-OR- <BR/><paramref name="item"/> is null.
    /// </exception>
    public ItemAccessDeniedException( String message, FileSystemItem item, Exception inner )
      : base(message, item, inner)
    {
    }
  }
}
