using System.IO;

namespace TormeNia.Main
{
  //A java.io.RandomAccessFile port: mode "r" opens an existing file read-only, "rw" opens or
  // creates it for reading and writing. As in Java, other handles may open the same file.
  public class RandomAccessFile : FileStream
  {
    public RandomAccessFile(FileInfo file, string mode)
      : base(file.FullName, mode == "r" ? FileMode.Open : FileMode.OpenOrCreate,
          mode == "r" ? FileAccess.Read : FileAccess.ReadWrite, FileShare.ReadWrite)
    {
    }
  }
}
