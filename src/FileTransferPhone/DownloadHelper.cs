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

      using ( var client = new WebClient() )
      using ( var stream = await client.OpenReadTaskAsync( urlToDownload ) )
      {
        var buffer = new byte[BufferSize];
        //stays 0 when the server sends no length, e.g. in chunked transfer
        int.TryParse( client.ResponseHeaders[HttpResponseHeader.ContentLength], out totalBytes );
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
      //waits until the service has answered; a failed call throws here
      sc.GetMD5(token, id).GetAwaiter().GetResult();
      return MD5;
    }

  }
}
