using System;
using System.IO;

namespace TormeNia.Main
{
  //A java.io.File port: a path that may name a file or a directory. Times are Java
  // milliseconds since 1970-01-01 UTC.
  public class File
  {
    public static readonly string separator = Path.DirectorySeparatorChar.ToString();

    private string path;

    public File(string path)
    {
      this.path = path;
    }

    public bool exists() => System.IO.File.Exists(path) || Directory.Exists(path);

    //deletes a file or an empty directory, false when nothing was deleted
    public bool delete()
    {
      if (System.IO.File.Exists(path))
      {
        System.IO.File.Delete(path);
        return true;
      }
      if (Directory.Exists(path) && Directory.GetFileSystemEntries(path).Length == 0)
      {
        Directory.Delete(path);
        return true;
      }
      return false;
    }

    //creates this directory only when its parent exists
    public bool mkdir()
    {
      if (exists())
        return false;
      string parent = Path.GetDirectoryName(Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
      if (parent != null && !Directory.Exists(parent))
        return false;
      Directory.CreateDirectory(path);
      return true;
    }

    public bool mkdirs()
    {
      if (exists())
        return false;
      Directory.CreateDirectory(path);
      return true;
    }

    //0 when there is no such file
    public long length() => System.IO.File.Exists(path) ? new FileInfo(path).Length : 0L;

    //0 when there is no such file or directory
    public long lastModified()
    {
      if (!exists())
        return 0L;
      return new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds();
    }

    public bool setLastModified(long time)
    {
      if (!exists())
        return false;
      System.IO.File.SetLastWriteTimeUtc(path, DateTimeOffset.FromUnixTimeMilliseconds(time).UtcDateTime);
      return true;
    }

    //the names of the entries of this directory, null when it is not a directory
    public string[] list()
    {
      if (!Directory.Exists(path))
        return null;
      string[] entries = Directory.GetFileSystemEntries(path);
      for (int i = 0; i < entries.Length; i++)
        entries[i] = Path.GetFileName(entries[i]);
      return entries;
    }

    public string getDirectoryName() => Path.GetDirectoryName(path);

    public string getFullName() => Path.GetFullPath(path);

    public override string ToString() => path;
  }
}
