using System;

namespace FileTransfer
{
  /// <summary>
  /// Represents files to upload to server
  /// </summary>
  public class FileModel
  {
    public FileModel( string fileName, byte[] content, string path )
    {
      Content = content;
      FileName = fileName;
      Path = path;
    }

    public byte[] Content { get; set; }

    public string FileName { get; set; }

    public string Path { get; set; }
  }
}
