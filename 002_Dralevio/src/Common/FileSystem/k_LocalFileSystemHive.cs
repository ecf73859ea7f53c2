using System;
using System.IO;

namespace Dralevio.Common.FileSystem
{

  /// <summary>
  /// Provides a file system where the root directory physically resides on the local file system, but is considered a
  /// hive from the web perspective.
  /// </summary>
  public class k_LocalFileSystemHive : k_LocalFileSystem
  {

    /// <summary>
    /// Stored without a trailing separator so that root + separator + relative path never doubles
    /// the separator.
    /// </summary>
    private readonly string ms_RootDirectory;

    /// <summary>
    /// Paths are compared ignoring case where the file system does (Windows) and exactly where it
    /// does not (Linux, Mono).
    /// </summary>
    private static readonly StringComparison me_PathComparison =
      Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

    public k_LocalFileSystemHive(String as_RootDirectory)
    {
      if (String.IsNullOrEmpty(as_RootDirectory))
      {
        throw new ArgumentNullException("as_RootDirectory");
      }
      ms_RootDirectory = this.RemoveTrailingSeparator(as_RootDirectory);
    }

    /// <summary>
    /// Same as the one-argument constructor, but when ab_CheckDirectory is true a missing root
    /// directory is created.
    /// </summary>
    public k_LocalFileSystemHive(string as_RootDirectory, bool ab_CheckDirectory)
    {
      if (String.IsNullOrEmpty(as_RootDirectory))
      {
        throw new ArgumentNullException("as_RootDirectory");
      }
      ms_RootDirectory = this.RemoveTrailingSeparator(as_RootDirectory);
      if (ab_CheckDirectory && !Directory.Exists(ms_RootDirectory))
      {
        Directory.CreateDirectory(ms_RootDirectory);
      }
    }

    /// <summary>
    /// A leading separator means absolute within the hive. A path with a drive letter throws
    /// instead of returning false.
    /// </summary>
    public override bool IsPathAbsolute(String as_Path)
    {
      if (as_Path == null)
      {
        throw new ArgumentNullException("as_Path");
      }
      // Check for empty paths
      if (as_Path.Length == 0)
      {
        return false;
      }
      else if (as_Path.Length >= 2 && as_Path[1] == VolumeSeparatorChar)
      {
        throw new UnauthorizedAccessException("Access to requested path '" + as_Path + "' is denied");
      }
      // Leading separator marks a path absolute within the hive
      return as_Path[0] == Path.DirectorySeparatorChar;
    }


    public override string GetPhysicalPath(String as_Path)
    {
      if (as_Path == null)
      {
        throw new ArgumentNullException("as_Path");
      }
      // Check for empty paths
      if (as_Path.Length == 0)
      {
        return ms_RootDirectory;
      }
      else if (as_Path.StartsWith(ms_RootDirectory + Path.DirectorySeparatorChar, me_PathComparison))
      {
        // full path
        return EnsureWithinRoot(as_Path, as_Path);
      }
      else if (as_Path.Length >= 2 && as_Path[1] == VolumeSeparatorChar)
      {
        throw new UnauthorizedAccessException("Access to requested path '" + as_Path + "' is denied");
      }
      if (as_Path[0] != Path.DirectorySeparatorChar)
      {
        // relative path
        return EnsureWithinRoot(ms_RootDirectory + Path.DirectorySeparatorChar + as_Path, as_Path);
      }
      else if (as_Path.Length == 1)
      {
        // just wants the whole thing
        return ms_RootDirectory;
      }
      else
      {
        // leading separator
        return EnsureWithinRoot(ms_RootDirectory + as_Path, as_Path);
      }
    }

    /// <summary>
    /// True for the root itself or a path below it; the separator after the root keeps "C:\hive2"
    /// from passing as inside "C:\hive".
    /// </summary>
    private static bool IsRootOrBelow(string as_Path, string as_Root)
    {
      return as_Path.Equals(as_Root, me_PathComparison) ||
        as_Path.StartsWith(as_Root + Path.DirectorySeparatorChar, me_PathComparison);
    }

    /// <summary>
    /// Resolves ".." and "." before comparing, so a path like "a\..\..\x" under root "C:\hive"
    /// becomes "C:\x" and is refused. On success the unnormalized path is returned.
    /// </summary>
    private string EnsureWithinRoot(string as_PhysPath, string as_Path)
    {
      string ls_Root = Path.GetFullPath(ms_RootDirectory).TrimEnd(Path.DirectorySeparatorChar);
      string ls_Full = Path.GetFullPath(as_PhysPath).TrimEnd(Path.DirectorySeparatorChar);
      if (!IsRootOrBelow(ls_Full, ls_Root))
      {
        throw new UnauthorizedAccessException("Access to requested path '" + as_Path + "' is denied");
      }
      return as_PhysPath;
    }

    public override String GetMappedPath(String as_PhysPath)
    {
      if (as_PhysPath == null)
      {
        throw new ArgumentNullException("as_Path");
      }
      // Accepts the root or a path below it and returns the rest. For example, "C:\hive\a.doc"
      // maps to "\a.doc", while "C:\hive2\a.doc" is refused.
      if (!IsRootOrBelow(as_PhysPath, ms_RootDirectory))
      {
        throw new UnauthorizedAccessException("Access to requested physical path '" + as_PhysPath + "' is denied");
      }
      return as_PhysPath.Substring(ms_RootDirectory.Length);
    }
  }
}
