/*
 * Snapshot of one download's progress, giving the fraction done and whether it is finished from
 * bytes received against the expected total.
 */
namespace FileTransfer
{
  public class DownloadBytesProgress
  {
    public DownloadBytesProgress( string fileName, int bytesReceived, int totalBytes )
    {
      this.Filename = fileName;
      BytesReceived = bytesReceived;
      TotalBytes = totalBytes;
    }

    public int TotalBytes { get; private set; }

    public int BytesReceived { get; private set; }


    public float PercentComplete
    {
      // A fraction, not a percentage: 2048 of 4096 bytes gives 0.5.
      get { return (float) BytesReceived / (float) TotalBytes; }
    }

    public string Filename { get; private set; }

    public bool IsFinished
    {
      // Needs the two counts to match exactly.
      get { return BytesReceived == TotalBytes; }
    }
  }
}
