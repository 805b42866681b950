/*
 * Runs an FTP server process for the dialog tests and tells them where it is. The constructor
 * makes a fresh root folder and picks a port by having the system assign one to a loopback
 * listener, then releasing it. It starts pyftpdlib on that port with write access for one user and
 * polls with TCP connects until the port answers. Parameters builds connection settings for any
 * password. Dispose kills the process and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FileTransfer.Tests
{
    /// <summary>
    /// Debian's pyftpdlib on 127.0.0.1, on a free port, sharing a temporary folder with one
    /// user who may write.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        public const string User = "user";
        public const string Password = "12345";

        private readonly Process process;

        public FtpServer()
        {
            Root = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Debian's python3, which has python3-pyftpdlib, whatever python3 comes first on PATH.
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d \"{1}\" -u {2} -P {3}", Port, Root, User, Password))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            // Standard error is read asynchronously and thrown away, so the redirected pipe keeps
            // draining while the server writes its log.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            // Up to 101 attempts, 100 ms apart or about 10 s, stopping early with an error if the
            // process has exited.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        break;
                }
                catch (SocketException)
                {
                    if (i == 100 || process.HasExited)
                        throw new InvalidOperationException("pyftpdlib did not start on port " + Port);
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; private set; }

        public string Root { get; private set; }

        public FTPServerParmsgEx Parameters(string password)
        {
            return new FTPServerParmsgEx
            {
                RemoteHost = "127.0.0.1",
                RemotePort = Port,
                RemoteUser = User,
                RemotePass = password,
                RemotingDirpath = "inbox"
            };
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
