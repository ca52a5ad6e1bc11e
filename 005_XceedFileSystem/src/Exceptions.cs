using System;

namespace Xceed.FileSystem
{
  public class FileSystemException : Exception
  {
    public FileSystemException( string message )
      : base( message )
    {
    }

    public FileSystemException( string message, FileSystemItem item )
      : base( message )
    {
      m_item = item;
    }

    public FileSystemException( string message, FileSystemItem item, Exception inner )
      : base( message, inner )
    {
      m_item = item;
    }

    public FileSystemItem Item
    {
      get { return m_item; }
    }

    private FileSystemItem m_item;
  }

  public class FileSystemIOException : FileSystemException
  {
    public FileSystemIOException( FileSystemItem item, Exception inner )
      : base( "An I/O error occurred while accessing the item.", item, inner )
    {
    }

    public FileSystemIOException( string message, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    {
    }
  }

  public class FileSystemNotSupportedException : FileSystemException
  {
    public FileSystemNotSupportedException( string message, FileSystemItem item )
      : base( message, item )
    {
    }
  }

  public class ItemDoesNotExistException : FileSystemException
  {
    public ItemDoesNotExistException( FileSystemItem item )
      : base( "The item does not exist.", item )
    {
    }
  }

  public class ItemAlreadyExistsException : FileSystemException
  {
    public ItemAlreadyExistsException( FileSystemItem item )
      : base( "The item already exists.", item )
    {
    }
  }

  public class ItemIsReadOnlyException : FileSystemException
  {
    public ItemIsReadOnlyException( FileSystemItem item )
      : base( "The item is read-only.", item )
    {
    }
  }
}
