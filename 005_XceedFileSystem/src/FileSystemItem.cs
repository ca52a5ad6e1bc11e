using System;
using System.IO;
using System.Collections.Generic;

namespace Xceed.FileSystem
{
  // A file or folder of some file system. The public members wrap the Do* members the file systems implement;
  // every change runs inside a batch update, so that a file system that gathers changes applies them once.
  public abstract class FileSystemItem
  {
    protected FileSystemItem()
    {
    }

    //////////////////////
    // Public interface:

    public abstract string HostedFullName { get; }

    public abstract bool IsSameAs( FileSystemItem target );

    public bool Exists
    {
      get
      {
        try
        {
          return this.DoExists;
        }
        catch( Exception ex )
        {
          if( PrepareException( this, ref ex ) )
            throw;

          throw ex;
        }
      }
    }

    public string FullName
    {
      get { return this.DoFullName; }
    }

    public string Name
    {
      get { return this.DoName; }
      set
      {
        if( value == null )
          throw new ArgumentNullException( "value" );

        try
        {
          using( new AutoBatchUpdate( this.BatchUpdateable, FileSystemEvents.Empty, null ) )
          {
            this.DoName = value;
          }
        }
        catch( Exception ex )
        {
          if( PrepareException( this, ref ex ) )
            throw;

          throw ex;
        }
      }
    }

    public FileAttributes Attributes
    {
      get { return this.DoAttributes; }
      set
      {
        using( new AutoBatchUpdate( this.BatchUpdateable, FileSystemEvents.Empty, null ) )
        {
          this.DoAttributes = value;
        }
      }
    }

    public AbstractFolder ParentFolder
    {
      get { return this.DoParentFolder; }
    }

    public AbstractFolder RootFolder
    {
      get { return this.DoRootFolder; }
    }

    public bool HasCreationDateTime
    {
      get { return this.DoHasCreationDateTime; }
    }

    public DateTime CreationDateTime
    {
      get { return this.DoCreationDateTime; }
      set
      {
        using( new AutoBatchUpdate( this.BatchUpdateable, FileSystemEvents.Empty, null ) )
        {
          this.DoCreationDateTime = value;
        }
      }
    }

    public DateTime LastAccessDateTime
    {
      get { return this.DoLastAccessDateTime; }
      set
      {
        using( new AutoBatchUpdate( this.BatchUpdateable, FileSystemEvents.Empty, null ) )
        {
          this.DoLastAccessDateTime = value;
        }
      }
    }

    public DateTime LastWriteDateTime
    {
      get { return this.DoLastWriteDateTime; }
      set
      {
        using( new AutoBatchUpdate( this.BatchUpdateable, FileSystemEvents.Empty, null ) )
        {
          this.DoLastWriteDateTime = value;
        }
      }
    }

    public void Create()
    {
      this.Create( FileSystemEvents.Empty, null );
    }

    public void Create( FileSystemEvents events, object userData )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession session = events.CreateSession( this, userData );

        using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
        {
          if( this.Exists )
            throw new ItemAlreadyExistsException( this );

          AbstractFolder parentFolder = this.ParentFolder;

          if( ( parentFolder != null ) && !parentFolder.Exists )
            parentFolder.BuildAndListCreate( session );

          session.OnNewItemToProcess( this, null );
          session.OnProcessingNewItem( this, null, this is AbstractFolder );
          this.DoCreate( session );
          session.OnCompletion();
        }
      }
      catch( Exception ex )
      {
        if( PrepareException( this, ref ex ) )
          throw;

        throw ex;
      }
    }

    public void Delete()
    {
      this.Delete( FileSystemEvents.Empty, null );
    }

    // Deletes the item; a folder loses its contents first.
    public void Delete( FileSystemEvents events, object userData )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession session = events.CreateSession( this, userData );

        using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
        {
          if( !this.Exists )
            throw new ItemDoesNotExistException( this );

          this.BuildList( session, null, false, true, true, null );
          this.ListDelete( session );
        }
      }
      catch( Exception ex )
      {
        if( PrepareException( this, ref ex ) )
          throw;

        throw ex;
      }
    }

    public void Refresh()
    {
      try
      {
        this.DoRefresh( FileSystemEvents.Empty.CreateSession( this, null ) );
      }
      catch( Exception ex )
      {
        if( PrepareException( this, ref ex ) )
          throw;

        throw ex;
      }
    }

    public override string ToString()
    {
      return this.FullName;
    }

    ////////////////////////
    // Protected interface:

    protected abstract bool DoExists { get; }
    protected abstract string DoFullName { get; }
    protected abstract string DoName { get; set; }
    protected abstract FileAttributes DoAttributes { get; set; }
    protected abstract AbstractFolder DoParentFolder { get; }
    protected abstract AbstractFolder DoRootFolder { get; }

    protected virtual bool DoHasCreationDateTime
    {
      get { return true; }
    }

    protected abstract DateTime DoCreationDateTime { get; set; }
    protected abstract DateTime DoLastAccessDateTime { get; set; }
    protected abstract DateTime DoLastWriteDateTime { get; set; }

    // The object that gathers this item's changes; null when changes apply at once.
    protected virtual IBatchUpdateable BatchUpdateable
    {
      get { return null; }
    }

    protected abstract void DoRefresh( FileSystemEventsSession session );
    protected abstract void DoCreate( FileSystemEventsSession session );
    protected abstract void DoDelete( FileSystemEventsSession session );
    protected abstract void DoCopyTo( FileSystemEventsSession session, FileSystemItem destination, bool replaceExistingFiles );

    // Adds this item (and, for a folder, its contents) to the session's list, each with its destination.
    // forward: a folder comes before its contents (copy), else after them (delete).
    protected internal abstract void BuildList(
      FileSystemEventsSession session,
      FileSystemItem          destination,
      bool                    forward,
      bool                    recursive,
      bool                    includeFolders,
      Filter[]                filters
    );

    protected virtual bool IsPathRooted( string path )
    {
      return System.IO.Path.IsPathRooted( path );
    }

    // True when the exception can be thrown as it is; else replaces it by the file system exception to throw.
    protected static bool PrepareException( FileSystemItem item, ref Exception exception )
    {
      if( exception is IOException )
      {
        exception = new FileSystemIOException( exception.Message, item, exception );
        return false;
      }

      return true;
    }

    // Copies each listed item onto its destination; returns the destination of the first.
    protected FileSystemItem ListCopyTo( FileSystemEventsSession session, bool replaceExistingFiles )
    {
      FileSystemItem result = null;

      foreach( KeyValuePair<FileSystemItem, FileSystemItem> pair in session.Items.ToArray() )
      {
        if( result == null )
          result = pair.Value;

        session.OnProcessingNewItem( pair.Key, pair.Value, pair.Key is AbstractFolder );
        pair.Key.DoCopyTo( session, pair.Value, replaceExistingFiles );
      }

      session.OnCompletion();
      return result;
    }

    // Copies the listed items, then deletes the sources, contents before their folder.
    protected FileSystemItem ListMoveTo( FileSystemEventsSession session, bool replaceExistingFiles )
    {
      FileSystemItem result = this.ListCopyTo( session, replaceExistingFiles );

      List<KeyValuePair<FileSystemItem, FileSystemItem>> items = session.Items;

      for( int i = items.Count - 1; i >= 0; i-- )
        items[ i ].Key.DoDelete( session );

      return result;
    }

    protected void ListDelete( FileSystemEventsSession session )
    {
      foreach( KeyValuePair<FileSystemItem, FileSystemItem> pair in session.Items.ToArray() )
      {
        session.OnProcessingNewItem( pair.Key, null, pair.Key is AbstractFolder );
        pair.Key.DoDelete( session );
      }

      session.OnCompletion();
    }

    // Gives this item the attributes and dates of the source (when this item exists).
    protected internal virtual void ApplyPropertiesFrom( FileSystemEvents events, object userData, FileSystemItem source )
    {
      if( !this.Exists )
        return;

      using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
      {
        this.DoAttributes = source.Attributes;

        if( this.DoHasCreationDateTime && source.HasCreationDateTime )
          this.DoCreationDateTime = source.CreationDateTime;

        this.DoLastAccessDateTime = source.LastAccessDateTime;
        this.DoLastWriteDateTime = source.LastWriteDateTime;
      }
    }

    protected internal virtual void ApplyPropertiesTo( FileSystemEvents events, object userData, FileSystemItem destination )
    {
      destination.ApplyPropertiesFrom( events, userData, this );
    }
  }
}
