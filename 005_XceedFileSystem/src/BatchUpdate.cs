using System;

namespace Xceed.FileSystem
{
  // An item that can gather changes and apply them when the last EndUpdate is called.
  public interface IBatchUpdateable
  {
    void BeginUpdate();
    void BeginUpdate( FileSystemEvents events, object userData );
    void EndUpdate();
    void EndUpdate( FileSystemEvents events, object userData );
  }

  // Calls BeginUpdate on creation and EndUpdate on Dispose; an item that is not batch updateable (null) is skipped.
  public sealed class AutoBatchUpdate : IDisposable
  {
    public AutoBatchUpdate( IBatchUpdateable item, FileSystemEvents events, object userData )
    {
      m_item = item;
      m_events = events;
      m_userData = userData;

      if( m_item != null )
        m_item.BeginUpdate( m_events, m_userData );
    }

    public void Dispose()
    {
      IBatchUpdateable item = m_item;
      m_item = null;

      if( item != null )
        item.EndUpdate( m_events, m_userData );
    }

    private IBatchUpdateable m_item;
    private FileSystemEvents m_events;
    private object m_userData;
  }
}
