/*
 * Base for file items that wraps size, open, create, copy and move operations around hooks that
 * subclasses implement. Each public entry point checks its arguments, creates an events session
 * (FileSystemEvents.Empty when the caller passes none) and calls a Do* or List* method. Exceptions
 * go through PrepareException, which either rethrows the original or throws a replacement.
 * DoCopyTo streams bytes from this file into the destination, reports progress per chunk, and
 * deletes a destination it created if the copy fails. The copy buffer size defaults to a static
 * value shared by every instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Xceed.Utils;

namespace Xceed.FileSystem
{
  public abstract class AbstractFile : FileSystemItem
  {
    public const
      FileShare DefaultReadFileShare = FileShare.Read;
    public const
      FileShare DefaultWriteFileShare = FileShare.None;

    /// <summary>
    /// Size reads this value and passes any exception through PrepareException.
    /// </summary>
    protected abstract long   DoSize { get; }

    protected abstract Stream DoOpenRead ( FileSystemEventsSession session, FileShare share );
    protected abstract Stream DoOpenWrite( FileSystemEventsSession session, bool overwrite, FileShare share );


    //////////////////////
    // Public interface:


    public long Size
    {
      get
      {
        try
        {
          return this.DoSize;
        }
        catch ( Exception ex )
        {
          // When PrepareException returns true, the bare throw keeps the original stack trace;
          // otherwise ex may have been swapped through the ref parameter and that object is
          // thrown.
          if( PrepareException( this, ref ex ) )
            throw;

          throw ex;
        }
      }
    }

    public static int DefaultStreamBufferSize
    {
      get{ return mg_defaultStreamBufferSize; }
      set
      {
        // Zero or negative sizes are rejected because this value sizes the copy buffer in
        // DoCopyTo; a zero-length buffer makes Read return 0 at once, so nothing would be copied.
        if( value <= 0 )
          throw new ArgumentException( "Buffer size value cannot be <= 0" );

        mg_defaultStreamBufferSize = value;
      }
    }


    public Stream OpenRead()
    {
      return this.OpenRead( FileSystemEvents.Empty, null, FileShare.Read );
    }

    public Stream OpenRead( FileShare share )
    {
      return this.OpenRead( FileSystemEvents.Empty, null, share );
    }

    public Stream OpenRead( FileSystemEvents events, object userData )
    {
      return this.OpenRead( events, userData, FileShare.Read );
    }

    /// <summary>
    /// The other OpenRead overloads end here; they pass FileShare.Read and an empty event set by
    /// default.
    /// </summary>
    public Stream OpenRead( FileSystemEvents events, object userData, FileShare share )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        // Each call gets a new session, and CurrentItem points at this file before the hook runs.
        FileSystemEventsSession newSession = events.CreateSession( this, userData );
        newSession.CurrentItem = this;
        return this.DoOpenRead( newSession, share );
      }
      catch( Exception ex )
      {
        if( PrepareException( this, ref ex ) )
          throw;

        throw ex;
      }
    }


    public Stream OpenWrite( bool overwrite )
    {
      // Write overloads default to FileShare.None, so other handles cannot share the open file.
      return this.OpenWrite( FileSystemEvents.Empty, null, overwrite, FileShare.None );
    }

    public Stream OpenWrite( bool overwrite, FileShare share )
    {
      return this.OpenWrite( FileSystemEvents.Empty, null, overwrite, share );
    }

    public Stream OpenWrite( FileSystemEvents events, object userData, bool overwrite )
    {
      return this.OpenWrite( events, userData, overwrite, FileShare.None );
    }

    public Stream OpenWrite( FileSystemEvents events, object userData, bool overwrite, FileShare share )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession newSession = events.CreateSession( this, userData );
        newSession.CurrentItem = this;
        return this.DoOpenWrite( newSession, overwrite, share );
      }
      catch( Exception ex )
      {
        if( PrepareException( this, ref ex ) )
          throw;

        throw ex;
      }
    }


    public Stream CreateWrite()
    {
      return this.CreateWrite( FileSystemEvents.Empty, null, FileShare.None );
    }

    public Stream CreateWrite( FileShare share )
    {
      return this.CreateWrite( FileSystemEvents.Empty, null, share );
    }

    public Stream CreateWrite( FileSystemEvents events, object userData )
    {
      return this.CreateWrite( events, userData, FileShare.None );
    }

    public Stream CreateWrite( FileSystemEvents events, object userData, FileShare share )
    {
      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession newSession = events.CreateSession( this, userData );

        // The batch update covers both the creation of parent folders and the file itself, and
        // ends when the using block exits.
        using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
        {
          // The session first hears about a new item with no source or target, then gets
          // OnProcessingNewItem for this file once any missing parent folders exist.
          newSession.OnNewItemToProcess( null, null );

          // Create directory structure (if it is not existing) to be able to create the file:
          AbstractFolder parentFolder = this.ParentFolder;
          
          // Missing ancestors are created through the same session, so they raise events before
          // the file itself does.
          if( !parentFolder.Exists )
            parentFolder.BuildAndListCreate( newSession );
          
          newSession.OnProcessingNewItem( this, null, false );

          try
          {
            // OnCompletion runs in the finally block even if DoCreateWrite throws, but the
            // returned stream stays open for the caller to close.
            return this.DoCreateWrite( newSession, share );
          }
          finally
          {
            newSession.OnCompletion();
          }
        }
      }
      catch( Exception ex )
      {
        if( PrepareException( this, ref ex ) )
          throw;

        throw ex;
      }
    }

    public FileSystemItem CopyTo( AbstractFile destinationFile, bool replaceIfExists )
    {
      return this.CopyTo( FileSystemEvents.Empty, null, destinationFile, replaceIfExists );
    }

    public FileSystemItem CopyTo( FileSystemEvents events, object userData, AbstractFile destinationFile, bool replaceIfExists )
    {
      if( destinationFile == null )
        throw new ArgumentNullException( "destinationFile" );

      if( events == null )
        throw new ArgumentNullException( "events" );

      // The session is created before the try block, so exceptions from CreateSession do not pass
      // through PrepareException.
      FileSystemEventsSession newSession = events.CreateSession( this, userData );

      try
      {
        // Copy batches only the destination; MoveTo also batches the source because that side
        // changes too.
        using( new AutoBatchUpdate( destinationFile.BatchUpdateable, events, userData ) )
        {
          newSession.OnNewItemToProcess( this, destinationFile );

          return this.ListCopyTo( newSession, replaceIfExists );
        }
      }
      catch( Exception ex )
      {
        if( PrepareException( this, ref ex ) )
          throw;

        throw ex;
      }
    }

    public FileSystemItem MoveTo( AbstractFile destinationFile, bool replaceIfExists )
    {
      return this.MoveTo( FileSystemEvents.Empty, null, destinationFile, replaceIfExists );
    }

    public FileSystemItem MoveTo( FileSystemEvents events, object userData, AbstractFile destinationFile, bool replaceIfExists )
    {
      if( destinationFile == null )
        throw new ArgumentNullException( "destinationFile" );

      if( events == null )
        throw new ArgumentNullException( "events" );

      try
      {
        FileSystemEventsSession newSession = events.CreateSession( this, userData );

        using( new AutoBatchUpdate( this.BatchUpdateable, events, userData ) )
        using( new AutoBatchUpdate( destinationFile.BatchUpdateable, events, userData ) )
        {
          newSession.OnNewItemToProcess( this, destinationFile );

          return this.ListMoveTo( newSession, replaceIfExists );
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


    protected override void DoCopyTo(
      FileSystemEventsSession session,
      FileSystemItem destination,
      bool replaceExistingFiles
    )
    {
      // Checks run in this order: the source must exist, it must not be the destination, and an
      // existing destination needs replaceExistingFiles and must not be read-only.
      if( !this.Exists )
        throw new ItemDoesNotExistException( this );

      if( this.IsSameAs( destination ) )
        throw new FileSystemNotSupportedException( "Cannot copy a file onto itself.", this );

      if( destination.Exists )
      {
        if ( ! replaceExistingFiles )
          throw new ItemAlreadyExistsException( destination );

        if( ( destination.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
          throw new ItemIsReadOnlyException( destination );
      }


      FileShare fileShare;
      // The cast throws InvalidCastException if the destination is not a file.
      AbstractFile destinationFile = ( AbstractFile ) destination;
      session.Events.BeginSubOperation();

      try
      {
        // Properties are applied before any data is written, and again through ApplyPropertiesTo
        // after the copy finishes.
        destinationFile.ApplyPropertiesFrom( session.Events, session.UserData, this );
      }
      finally
      {
        session.Events.EndSubOperation();
      }

      // This flag is set only when this method creates the destination, so a file that existed
      // before is overwritten but never deleted on failure.
      bool mustDeleteFile = false;

      try
      {
        fileShare = this.GetAutomaticReadFileShare();

        using( Stream reader = this.OpenRead( session.Events, session.UserData, fileShare ) )
        {
          Stream writer = null;
          session.Events.BeginSubOperation();

          try
          {
            fileShare = destinationFile.GetAutomaticWriteFileShare();

            if( destinationFile.Exists )
            {
              writer = destinationFile.OpenWrite( session.Events, session.UserData, true, fileShare );
            }
            else
            {
              writer = destinationFile.CreateWrite( session.Events, session.UserData, fileShare );
              mustDeleteFile = true;
            }
          }
          finally
          {
            session.Events.EndSubOperation();
          }

          try
          {
            // Both sides propose a buffer size and the smaller one wins; for example 65536 and
            // 8192 give an 8192-byte buffer.
            int readerBufferSize = this      .GetStreamBufferSize( session, reader, writer, destinationFile );
            int writerBufferSize = destinationFile.GetStreamBufferSize( session, reader, writer, destinationFile );

            readerBufferSize = Math.Min( readerBufferSize, writerBufferSize );

            byte[] readBuffer = new byte[ readerBufferSize ];
            int    readCount  = 0;
          
            // Progress lags by one chunk, so a chunk is reported only after its write has
            // returned. For chunks of 8192, 8192 and 1000 bytes, the first read reports nothing,
            // the next two reads report 8192 each, and the final 1000 is reported after the loop,
            // for 17384 in total.
            for( int bytesRead; ( bytesRead = reader.Read( readBuffer, 0, readBuffer.Length ) ) > 0; )
            {
              // Notify the number of bytes that we actually read the last time, so that our progress indicator
              // will be in sync with what we do actually later:
              if( readCount > 0 )
                session.OnBytesProcessed( readCount );

              readCount = bytesRead;
              
              // Write the currently read bytes:
              writer.Write( readBuffer, 0, bytesRead );
            }

            if( readCount > 0 )
              session.OnBytesProcessed( readCount );
          }
          catch( IOException ioex )
          {
            // Only IOException is wrapped with this item as context; other exceptions propagate
            // unchanged to the outer catch.
            throw new FileSystemIOException( "An I/O exception occurred while copying the data from the item to its destination.", this, ioex );
          }
          finally
          {
            // The writer is closed here, while the using statement disposes the reader.
            writer.Close();
          }
        }
      }
      catch
      {
        // Deleting the half-written destination is best effort; any failure in Delete is swallowed
        // so that the original exception is rethrown.
        if( mustDeleteFile )
        {
          try
          {
            destinationFile.Delete();
          }
          catch {}
        }

        throw;
      }

      session.Events.BeginSubOperation();

      try
      {
        this.ApplyPropertiesTo( session.Events, session.UserData, destinationFile );
      }
      finally
      {
        session.Events.EndSubOperation();
      }
    }

    /// <summary>
    /// The item is created first and then opened with overwrite set to true, which does not fail
    /// because the file now exists.
    /// </summary>
    protected virtual Stream DoCreateWrite( FileSystemEventsSession session, FileShare share )
    {
      if( this.Exists )
        throw new ItemAlreadyExistsException( this );

      // The sub-operation brackets the create and open steps that run inside another operation's
      // session.
      session.Events.BeginSubOperation();

      try
      {
        this.DoCreate( session );
        return this.DoOpenWrite( session, true, share );
      }
      finally
      {
        session.Events.EndSubOperation();
      }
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
      // When the target is a folder, it is mapped to a file with the same name inside it. A file
      // has no children, so recursive and includeFolders do not apply.
      if( destination is AbstractFolder )
        destination = ( ( AbstractFolder ) destination ).GetFile( this.Name );

      // The file is queued only if it matches every filter.
      if( Filter.IsItemMatchingAll( this, filters ) )
        session.OnNewItemToProcess( this, destination );
    }

    /// <summary>
    /// Subclasses can override this to size the copy buffer from the streams involved; DoCopyTo
    /// uses the smaller of the source's and the destination's answers.
    /// </summary>
    protected virtual int GetStreamBufferSize( FileSystemEventsSession session, Stream sourceStream, Stream destinationStream, FileSystemItem destinationFile )
    {
      return DefaultStreamBufferSize;
    }

    /// <summary>
    /// DoCopyTo uses this share mode when opening the source for reading.
    /// </summary>
    protected virtual FileShare GetAutomaticReadFileShare()
    {
      return FileShare.Read;
    }

    /// <summary>
    /// DoCopyTo uses this share mode when opening or creating the destination.
    /// </summary>
    protected virtual FileShare GetAutomaticWriteFileShare()
    {
      return FileShare.None;
    }


    ////////////////////////
    // Internal interface:


    // Constructors:


    protected AbstractFile()
    {
    }

    /// <summary>
    /// Static, so a change made through DefaultStreamBufferSize affects every file in the process.
    /// </summary>
    private static int
      mg_defaultStreamBufferSize = 65536;
  }
}
