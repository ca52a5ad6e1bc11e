// Stand-in for Xceed.Utils.Paths.Path of the maker's outside utility assembly (which can't be had):
// the file-system side of the libraries always separates folders with '\', whatever the OS.
namespace Xceed.Utils.Paths
{
  public static class Path
  {
    public const char DirectorySeparatorChar = '\\';
    private const char AltDirectorySeparatorChar = '/';

    // The part after the last separator ("" when the path ends with one).
    public static string GetFileNameSimple( string path )
    {
      if( path == null )
        return null;

      int index = path.LastIndexOfAny( new char[] { DirectorySeparatorChar, AltDirectorySeparatorChar } );

      return path.Substring( index + 1 );
    }

    // The part before the last separator ("" when there is none).
    public static string GetDirectoryNameSimple( string path )
    {
      if( path == null )
        return null;

      int index = path.LastIndexOfAny( new char[] { DirectorySeparatorChar, AltDirectorySeparatorChar } );

      return ( index < 0 ) ? string.Empty : path.Substring( 0, index );
    }
  }
}
