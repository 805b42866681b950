using System;

namespace FileTransfer
{
  /// <summary>
  /// Represents files to upload to server
  /// </summary>
  public class FileModel
  {
    public FileModel( string fileName, byte[] content, string Uri )
    {
      Content = content;
      FileName = fileName;
      Path = Uri;
    }

    public byte[] Content { get; set; }

    public string FileName { get; set; }

    public string Path { get; set; }
  }
}
