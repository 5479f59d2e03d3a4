/*
 * Read-only view of a virtual file system addressed by VfsPathSystem paths, offering listing,
 * nested views per directory, object metadata, trust and length queries, and stream or text
 * readers for files.
 */
using System.Collections.Generic;
using System.IO;

namespace Carbon.Core
{
  public interface IVfsView
  {
    IEnumerable<Path<VfsPathSystem>> ListAll();
    IEnumerable<string> List(Path<VfsPathSystem> dirPath);
    IVfsView GetView(Path<VfsPathSystem> dirPath);
    VfsObjectInfo GetObjectInfo(Path<VfsPathSystem> objectPath);
    bool GetIsDirectory(Path<VfsPathSystem> objectPath);
    bool GetIsFile(Path<VfsPathSystem> objectPath);
    bool GetIsTrusted(Path<VfsPathSystem> objectPath);
    long GetLength(Path<VfsPathSystem> filePath);
    Stream OpenStream(Path<VfsPathSystem> filePath);
    TextReader OpenText(Path<VfsPathSystem> filePath);
  }

  /// <summary>
  /// Identifies a pack by a name string and a version string.
  /// </summary>
  public struct VfsPackId
  {
    public string Name;
    public string Version;
  }
}
