// Stands in for the image uploader's upload web services (sign-in, settings, geo-location,
// client download, projects) and for the server side of the engine's uploads.
// Usage: UploadServices [port] [user] [password]   (defaults: 5088 uploader@example.com upload)
using System;
using System.Threading;

namespace UploadServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5088;
            string userName = args.Length > 1 ? args[1] : "uploader@example.com";
            string password = args.Length > 2 ? args[2] : "upload";

            using (var host = new UploadServiceHost(port, userName, password))
            {
                host.Start();
                Console.WriteLine("Upload services on {0} for user {1}; Ctrl+C stops.", host.BaseUrl, userName);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
