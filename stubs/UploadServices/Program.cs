// Stands in for the image uploader's upload web services (sign-in, settings, geo-location,
// client download, projects) and for the server side of the engine's uploads.
// Usage: UploadServices [port] [user] [password] [clientVersion] [country region]
// (defaults: 5088 uploader@example.com upload 1.0.0.0 US AMF)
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
                if (args.Length > 3)
                    host.Service.CurrentClientVersion = args[3];
                if (args.Length > 5)
                    host.Service.SetLocation(args[4], args[5]);
                host.Start();
                Console.WriteLine("Upload services on {0} for user {1} in {2}/{3}, client version {4}; Ctrl+C stops.", host.BaseUrl, userName,
                    host.Service.Location.CountryCode, host.Service.Location.RegionCode, host.Service.CurrentClientVersion);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
