using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace FileTransfer
{
  public class DownloadHelper
  {
    public static readonly int BufferSize = 4096;

    /// <summary>
    /// Downloads file to phone with progressbar
    /// </summary>
    /// <param name="urlToDownload">URI to download from</param>
    /// <param name="progessReporter">Progressbar</param>
    /// <returns>Downloaded file in byte[]</returns>
    public static async Task<byte[]> CreateDownloadTask( string urlToDownload, IProgress<DownloadBytesProgress> progessReporter )
    {
      var receivedBytes = 0;
      var totalBytes = 0;

      var result = new List<byte>();

      var client = new WebClient();

      using ( var stream = await client.OpenReadTaskAsync( urlToDownload ) )
      {
        var buffer = new byte[BufferSize];
        totalBytes = int.Parse( client.ResponseHeaders[HttpResponseHeader.ContentLength] );
        while ( true )
        {
          int bytesRead = await stream.ReadAsync( buffer, 0, buffer.Length );

          if ( bytesRead == 0 )
          {
            await Task.Yield();
            break;
          }

          result.AddRange( buffer.Take( bytesRead ) );
          receivedBytes = receivedBytes + bytesRead;
          if ( progessReporter != null )
          {
            var args = new DownloadBytesProgress( urlToDownload, receivedBytes, totalBytes );
            progessReporter.Report( args );
          }
        }
      }

      return result.ToArray();
    }

    /// <summary>
    /// Gets file's MD5
    /// </summary>
    /// <param name="token">Exchange's token</param>
    /// <param name="id">File's id in db</param>
    /// <returns>MD5 sum</returns>
    public static string GetMD5( string token, int id )
    {
      string MD5 = "";
      var sc = new ServiceConnector();
      sc.OnGetMD5Completed += delegate(GetMD5CompletedEventArgs e) { 
          MD5 = e.Result;
      };
      sc.GetMD5(token, id);
      do
      {
          
      }while(MD5 == "");
      return MD5;
    }

  }
}
