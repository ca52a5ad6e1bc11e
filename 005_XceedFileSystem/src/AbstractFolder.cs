using System;
using System.Collections.Generic;

namespace Xceed.FileSystem
{
  public abstract class AbstractFolder : FileSystemItem
  {
    protected AbstractFolder()
    {
    }

    //////////////////////
    // Public interface:

    public bool IsRoot
    {
      get { return this.DoIsRoot; }
    }

    // A name or a relative path is taken from this folder, a rooted path from the root folder.
    public AbstractFile GetFile( string fileName )
    {
      if( fileName == null )
        throw new ArgumentNullException( "fileName" );

      AbstractFolder folder = this;

      if( this.IsPathRooted( fileName ) )
      {
        folder = this.RootFolder;
        fileName = fileName.TrimStart( '\\', '/' );
      }

      return folder.DoGetFile( FileSystemEvents.Empty.CreateSession( folder, null ), fileName );
    }

    public AbstractFolder GetFolder( string folderName )
    {
      if( folderName == null )
        throw new ArgumentNullException( "folderName" );

      AbstractFolder folder = this;

      if( this.IsPathRooted( folderName ) )
      {
        folder = this.RootFolder;
        folderName = folderName.TrimStart( '\\', '/' );
      }

      return folder.DoGetFolder( FileSystemEvents.Empty.CreateSession( folder, null ), folderName );
    }

    public FileSystemItem[] GetItems( bool recursive, params Filter[] filters )
    {
      return this.List( recursive, true, true, filters ).ToArray();
    }

    public AbstractFile[] GetFiles( bool recursive, params Filter[] filters )
    {
      return this.List( recursive, true, false, filters ).ConvertAll( item => ( AbstractFile )item ).ToArray();
    }

    public AbstractFolder[] GetFolders( bool recursive, params Filter[] filters )
    {
      return this.List( recursive, false, true, filters ).ConvertAll( item => ( AbstractFolder )item ).ToArray();
    }

    // Copies this folder (with its contents) into the destination folder.
    public FileSystemItem CopyTo( AbstractFolder destinationFolder, bool replaceExistingFiles )
    {
      return this.CopyTo( FileSystemEvents.Empty, null, destinationFolder, replaceExistingFiles );
    }

    public FileSystemItem CopyTo( FileSystemEvents events, object userData, AbstractFolder destinationFolder, bool replaceExistingFiles )
    {
      if( destinationFolder == null )
        throw new ArgumentNullException( "destinationFolder" );

      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession session = events.CreateSession( this, userData );

        using( new AutoBatchUpdate( destinationFolder.BatchUpdateable, events, userData ) )
        {
          if( !this.Exists )
            throw new ItemDoesNotExistException( this );

          this.BuildList( session, destinationFolder, true, true, true, null );

          return this.ListCopyTo( session, replaceExistingFiles );
        }
      }
      catch( Exception ex )
      {
        if( PrepareException( this, ref ex ) )
          throw;

        throw ex;
      }
    }

    // Moves this folder (with its contents) into the destination folder.
    public FileSystemItem MoveTo( AbstractFolder destinationFolder, bool replaceExistingFiles )
    {
      return this.MoveTo( FileSystemEvents.Empty, null, destinationFolder, replaceExistingFiles );
    }

    public FileSystemItem MoveTo( FileSystemEvents events, object userData, AbstractFolder destinationFolder, bool replaceExistingFiles )
    {
      if( destinationFolder == null )
        throw new ArgumentNullException( "destinationFolder" );

      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession session = events.CreateSession( this, userData );

        using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
        using( new AutoBatchUpdate( destinationFolder.BatchUpdateable, events, userData ) )
        {
          if( !this.Exists )
            throw new ItemDoesNotExistException( this );

          this.BuildList( session, destinationFolder, true, true, true, null );

          return this.ListMoveTo( session, replaceExistingFiles );
        }
      }
      catch( Exception ex )
      {
        if( PrepareException( this, ref ex ) )
          throw;

        throw ex;
      }
    }

    ////////////////////////
    // Protected interface:

    protected abstract bool DoIsRoot { get; }

    protected abstract FileSystemItem[] DoGetChildItems( FileSystemEventsSession session );
    protected abstract AbstractFile DoGetFile( FileSystemEventsSession session, string fileName );
    protected abstract AbstractFolder DoGetFolder( FileSystemEventsSession session, string folderName );

    // Creates the destination folder when missing; the contents are listed apart.
    protected override void DoCopyTo( FileSystemEventsSession session, FileSystemItem destination, bool replaceExistingFiles )
    {
      if( this.IsSameAs( destination ) )
        throw new FileSystemNotSupportedException( "Cannot copy a folder onto itself.", this );

      AbstractFolder destinationFolder = ( AbstractFolder )destination;

      if( !destinationFolder.Exists )
        destinationFolder.BuildAndListCreate( session );
    }

    protected internal override void BuildList(
      FileSystemEventsSession session,
      FileSystemItem          destination,
      bool                    forward,
      bool                    recursive,
      bool                    includeFolders,
      Filter[]                filters
    )
    {
      if( destination is AbstractFolder )
        destination = ( ( AbstractFolder )destination ).GetFolder( this.Name );

      if( forward && includeFolders )
        session.OnNewItemToProcess( this, destination );

      if( recursive )
      {
        foreach( FileSystemItem item in this.DoGetChildItems( session ) )
          item.BuildList( session, destination, forward, recursive, includeFolders, filters );
      }

      if( !forward && includeFolders )
        session.OnNewItemToProcess( this, destination );
    }

    ////////////////////////
    // Internal interface:

    // Creates this folder and its missing parent folders, the outermost first.
    internal void BuildAndListCreate( FileSystemEventsSession session )
    {
      List<AbstractFolder> missingFolders = new List<AbstractFolder>();

      for( AbstractFolder folder = this; ( folder != null ) && !folder.Exists; folder = folder.ParentFolder )
        missingFolders.Insert( 0, folder );

      foreach( AbstractFolder folder in missingFolders )
      {
        session.OnProcessingNewItem( folder, null, true );
        folder.DoCreate( session );
      }
    }

    private List<FileSystemItem> List( bool recursive, bool includeFiles, bool includeFolders, Filter[] filters )
    {
      FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession( this, null );

      foreach( FileSystemItem item in this.DoGetChildItems( session ) )
      {
        if( includeFiles || ( item is AbstractFolder ) )
          item.BuildList( session, null, true, recursive, includeFolders, filters );
      }

      List<FileSystemItem> items = new List<FileSystemItem>();

      foreach( KeyValuePair<FileSystemItem, FileSystemItem> pair in session.Items )
      {
        if( pair.Key is AbstractFile ? includeFiles : Filter.IsItemMatchingAll( pair.Key, filters ) )
          items.Add( pair.Key );
      }

      return items;
    }
  }
}
