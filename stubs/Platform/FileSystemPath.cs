// Stand-in for ReSharper's FileSystemPath: real path work on a path string, absolute or relative.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JetBrains.Util
{
  public sealed class FileSystemPath : IEquatable<FileSystemPath>
  {
    private static readonly char[] Separators = { '/', '\\' };

    public static readonly FileSystemPath Empty = new FileSystemPath(string.Empty);

    public FileSystemPath(string path)
    {
      path = (path ?? string.Empty).Replace('\\', System.IO.Path.DirectorySeparatorChar).Replace('/', System.IO.Path.DirectorySeparatorChar);
      if (System.IO.Path.IsPathRooted(path))
        path = System.IO.Path.GetFullPath(path);
      if (path.Length > 1 && path != System.IO.Path.GetPathRoot(path))
        path = path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
      FullPath = path;
    }

    public string FullPath { get; private set; }

    public bool IsEmpty
    {
      get { return FullPath.Length == 0; }
    }

    public bool IsAbsolute
    {
      get { return System.IO.Path.IsPathRooted(FullPath); }
    }

    public string Name
    {
      get { return System.IO.Path.GetFileName(FullPath); }
    }

    public string NameWithoutExtension
    {
      get { return System.IO.Path.GetFileNameWithoutExtension(FullPath); }
    }

    /// <summary>The folder that holds this path; Empty for a root folder or a bare name.</summary>
    public FileSystemPath Directory
    {
      get
      {
        var directory = IsEmpty ? null : System.IO.Path.GetDirectoryName(FullPath);
        return string.IsNullOrEmpty(directory) ? Empty : new FileSystemPath(directory);
      }
    }

    public FileSystemPath Combine(string relativePath)
    {
      return new FileSystemPath(System.IO.Path.Combine(FullPath, new FileSystemPath(relativePath).FullPath));
    }

    public FileSystemPath Combine(FileSystemPath relativePath)
    {
      return Combine(relativePath.FullPath);
    }

    /// <summary>This path as seen from the given folder, such as "..\b\c.xml".</summary>
    public FileSystemPath ConvertToRelativePath(FileSystemPath folder)
    {
      var from = folder.FullPath.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
      var to = FullPath.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
      if (System.IO.Path.GetPathRoot(folder.FullPath) != System.IO.Path.GetPathRoot(FullPath))
        return this;
      var common = 0;
      while (common < from.Length && common < to.Length && from[common] == to[common])
        common++;
      var parts = Enumerable.Repeat("..", from.Length - common).Concat(to.Skip(common));
      return new FileSystemPath(string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), parts));
    }

    /// <summary>Every folder above this path, nearest first.</summary>
    public IEnumerable<FileSystemPath> GetParentDirectories()
    {
      for (var directory = Directory; directory != Empty; directory = directory.Directory)
        yield return directory;
    }

    public bool Equals(FileSystemPath other)
    {
      return !ReferenceEquals(other, null) && FullPath == other.FullPath;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as FileSystemPath);
    }

    public override int GetHashCode()
    {
      return FullPath.GetHashCode();
    }

    public static bool operator ==(FileSystemPath left, FileSystemPath right)
    {
      return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
    }

    public static bool operator !=(FileSystemPath left, FileSystemPath right)
    {
      return !(left == right);
    }

    public override string ToString()
    {
      return FullPath;
    }
  }
}
