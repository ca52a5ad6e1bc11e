using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xceed.FileSystem;
using Xunit;

namespace Tests.FileSystemBase
{
  // An in-memory file system: paths map to contents (null for a folder); attribute changes wait for EndUpdate.
  class Store
  {
    public Dictionary<string, byte[]> Items = new Dictionary<string, byte[]> { { "", null } };
    public Dictionary<string, DateTime> Dates = new Dictionary<string, DateTime>();
    public int DateWrites;
  }

  class MemFile : AbstractFile, IBatchUpdateable
  {
    public readonly Store S; readonly string m_path; int m_batch; DateTime? m_pending;
    public MemFile( Store s, string path ) { S = s; m_path = path; }
    public override string HostedFullName { get { return "mem:" + m_path; } }
    public override bool IsSameAs( FileSystemItem t ) { return t is MemFile && ( ( MemFile )t ).m_path == m_path; }
    protected override bool DoExists { get { return S.Items.ContainsKey( m_path ); } }
    protected override string DoFullName { get { return m_path; } }
    protected override string DoName { get { return m_path.Substring( m_path.LastIndexOf( '\\' ) + 1 ); } set { throw new NotSupportedException(); } }
    protected override FileAttributes DoAttributes { get { return FileAttributes.Normal; } set { } }
    protected override AbstractFolder DoParentFolder { get { return new MemFolder( S, m_path.Substring( 0, m_path.LastIndexOf( '\\' ) ) ); } }
    protected override AbstractFolder DoRootFolder { get { return new MemFolder( S, "" ); } }
    protected override bool DoHasCreationDateTime { get { return false; } }
    protected override DateTime DoCreationDateTime { get; set; }
    protected override DateTime DoLastAccessDateTime { get; set; }
    protected override DateTime DoLastWriteDateTime
    {
      get { return m_pending ?? ( S.Dates.ContainsKey( m_path ) ? S.Dates[ m_path ] : DateTime.MinValue ); }
      set { m_pending = value; }
    }
    protected override IBatchUpdateable BatchUpdateable { get { return this; } }
    protected override long DoSize { get { return S.Items[ m_path ].Length; } }
    protected override void DoRefresh( FileSystemEventsSession session ) { }
    protected override void DoCreate( FileSystemEventsSession session ) { S.Items[ m_path ] = new byte[ 0 ]; }
    protected override void DoDelete( FileSystemEventsSession session ) { S.Items.Remove( m_path ); }
    protected override Stream DoOpenRead( FileSystemEventsSession session, FileShare share ) { return new MemoryStream( S.Items[ m_path ] ); }
    protected override Stream DoOpenWrite( FileSystemEventsSession session, bool overwrite, FileShare share ) { return new Sink( this ); }
    public void BeginUpdate() { BeginUpdate( null, null ); }
    public void BeginUpdate( FileSystemEvents events, object userData ) { m_batch++; }
    public void EndUpdate() { EndUpdate( null, null ); }
    public void EndUpdate( FileSystemEvents events, object userData )
    {
      if( --m_batch == 0 && m_pending.HasValue ) { S.Dates[ m_path ] = m_pending.Value; m_pending = null; S.DateWrites++; }
    }
    class Sink : MemoryStream
    {
      readonly MemFile m_file;
      public Sink( MemFile file ) { m_file = file; }
      public override void Close() { m_file.S.Items[ m_file.m_path ] = ToArray(); base.Close(); }
    }
  }

  class MemFolder : AbstractFolder
  {
    readonly Store S; readonly string m_path;
    public MemFolder( Store s, string path ) { S = s; m_path = path; }
    public override string HostedFullName { get { return "mem:" + m_path; } }
    public override bool IsSameAs( FileSystemItem t ) { return t is MemFolder && ( ( MemFolder )t ).m_path == m_path; }
    protected override bool DoExists { get { return S.Items.ContainsKey( m_path ); } }
    protected override string DoFullName { get { return m_path + "\\"; } }
    protected override string DoName { get { return m_path.Substring( m_path.LastIndexOf( '\\' ) + 1 ); } set { throw new NotSupportedException(); } }
    protected override FileAttributes DoAttributes { get { return FileAttributes.Directory; } set { } }
    protected override AbstractFolder DoParentFolder { get { return m_path == "" ? null : new MemFolder( S, m_path.Substring( 0, m_path.LastIndexOf( '\\' ) ) ); } }
    protected override AbstractFolder DoRootFolder { get { return new MemFolder( S, "" ); } }
    protected override DateTime DoCreationDateTime { get; set; }
    protected override DateTime DoLastAccessDateTime { get; set; }
    protected override DateTime DoLastWriteDateTime { get; set; }
    protected override bool DoIsRoot { get { return m_path == ""; } }
    protected override bool IsPathRooted( string path ) { return path.StartsWith( "\\" ); }
    protected override void DoRefresh( FileSystemEventsSession session ) { }
    protected override void DoCreate( FileSystemEventsSession session ) { S.Items[ m_path ] = null; }
    protected override void DoDelete( FileSystemEventsSession session )
    {
      if( S.Items.Keys.Any( k => k.StartsWith( m_path + "\\" ) ) ) throw new IOException( "not empty" );
      S.Items.Remove( m_path );
    }
    protected override FileSystemItem[] DoGetChildItems( FileSystemEventsSession session )
    {
      return S.Items.Where( p => p.Key.StartsWith( m_path + "\\" ) && p.Key.LastIndexOf( '\\' ) == m_path.Length )
        .Select( p => p.Value == null ? ( FileSystemItem )new MemFolder( S, p.Key ) : new MemFile( S, p.Key ) ).ToArray();
    }
    protected override AbstractFile DoGetFile( FileSystemEventsSession session, string name ) { return new MemFile( S, m_path + "\\" + name ); }
    protected override AbstractFolder DoGetFolder( FileSystemEventsSession session, string name ) { return new MemFolder( S, m_path + "\\" + name ); }
  }

  public class FileSystemTests
  {
    [Fact]
    public void FileCopyTo_CreatesMissingFolders_CopiesData_AppliesDatesInOneBatch()
    {
      var s = new Store();
      s.Items[ @"\src" ] = null;
      s.Items[ @"\src\a.txt" ] = new byte[] { 1, 2, 3 };
      s.Dates[ @"\src\a.txt" ] = new DateTime( 2020, 1, 2 );
      var root = new MemFolder( s, "" );

      root.GetFile( @"\src\a.txt" ).CopyTo( root.GetFile( @"\x\y\b.txt" ), false );

      Assert.Null( s.Items[ @"\x" ] );
      Assert.Null( s.Items[ @"\x\y" ] );
      Assert.Equal( new byte[] { 1, 2, 3 }, s.Items[ @"\x\y\b.txt" ] );
      Assert.Equal( new DateTime( 2020, 1, 2 ), s.Dates[ @"\x\y\b.txt" ] );
      Assert.Equal( 1, s.DateWrites );

      Assert.Throws<ItemAlreadyExistsException>( () => root.GetFile( @"\src\a.txt" ).CopyTo( root.GetFile( @"\x\y\b.txt" ), false ) );
    }

    [Fact]
    public void FolderDelete_DeletesContentsFirst_ListingFindsFilesRecursively()
    {
      var s = new Store();
      foreach( string folder in new[] { @"\d", @"\d\e" } ) s.Items[ folder ] = null;
      s.Items[ @"\d\1" ] = new byte[ 1 ];
      s.Items[ @"\d\e\2" ] = new byte[ 2 ];
      var d = new MemFolder( s, @"\d" );

      Assert.Equal( new[] { @"\d\1", @"\d\e\2" }, d.GetFiles( true ).Select( f => f.FullName ).OrderBy( n => n ) );
      Assert.Single( d.GetFiles( false ) );
      Assert.Equal( new[] { @"\d\e\" }, d.GetFolders( true ).Select( f => f.FullName ) );

      d.Delete();

      Assert.Equal( new[] { "" }, s.Items.Keys );
    }
  }
}
