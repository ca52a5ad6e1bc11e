using System;
using System.Collections.Generic;

namespace Xceed.FileSystem
{
  public class FileSystemEvents
  {
    // A new events object each time, so that sub-operation levels of unrelated operations never mix.
    public static FileSystemEvents Empty
    {
      get { return new FileSystemEvents(); }
    }

    public FileSystemEventsSession CreateSession( FileSystemItem item, object userData )
    {
      return new FileSystemEventsSession( this, item, userData );
    }

    // Operations started by another operation (opening the streams of a copy, ...) are sub-operations:
    // the progress they make belongs to the operation that started them.
    public void BeginSubOperation()
    {
      m_subOperationLevel++;
    }

    public void EndSubOperation()
    {
      if( m_subOperationLevel > 0 )
        m_subOperationLevel--;
    }

    internal int SubOperationLevel
    {
      get { return m_subOperationLevel; }
    }

    private int m_subOperationLevel;
  }

  // One operation on one item: the list of items it processes (source and destination) and its progress.
  public class FileSystemEventsSession
  {
    internal FileSystemEventsSession( FileSystemEvents events, FileSystemItem item, object userData )
    {
      m_events = events;
      m_item = item;
      m_userData = userData;
      m_level = events.SubOperationLevel;
    }

    public FileSystemEvents Events
    {
      get { return m_events; }
    }

    public object UserData
    {
      get { return m_userData; }
    }

    public FileSystemItem CurrentItem
    {
      get { return m_currentItem; }
      set { m_currentItem = value; }
    }

    public void OnNewItemToProcess( FileSystemItem source, FileSystemItem destination )
    {
      if( source != null )
        m_items.Add( new KeyValuePair<FileSystemItem, FileSystemItem>( source, destination ) );

      if( this.IsOwnLevel )
        m_itemsToProcess++;
    }

    public void OnProcessingNewItem( FileSystemItem item, FileSystemItem destination, bool isFolder )
    {
      m_currentItem = item;

      if( this.IsOwnLevel && !isFolder )
        m_itemsProcessed++;
    }

    public void OnBytesProcessed( long count )
    {
      if( this.IsOwnLevel )
        m_bytesProcessed += count;
    }

    public void OnCompletion()
    {
      m_completed = true;
    }

    internal List<KeyValuePair<FileSystemItem, FileSystemItem>> Items
    {
      get { return m_items; }
    }

    private bool IsOwnLevel
    {
      get { return m_events.SubOperationLevel == m_level; }
    }

    private FileSystemEvents m_events;
    private FileSystemItem m_item;
    private object m_userData;
    private int m_level;
    private FileSystemItem m_currentItem;
    private List<KeyValuePair<FileSystemItem, FileSystemItem>> m_items = new List<KeyValuePair<FileSystemItem, FileSystemItem>>();
    private int m_itemsToProcess;
    private int m_itemsProcessed;
    private long m_bytesProcessed;
    private bool m_completed;
  }

  // Selects the items a listing or an operation on a folder takes.
  public abstract class Filter
  {
    public abstract bool IsItemMatching( FileSystemItem item );

    public static bool IsItemMatchingAll( FileSystemItem item, Filter[] filters )
    {
      if( filters == null )
        return true;

      foreach( Filter filter in filters )
      {
        if( ( filter != null ) && !filter.IsItemMatching( item ) )
          return false;
      }

      return true;
    }
  }
}
