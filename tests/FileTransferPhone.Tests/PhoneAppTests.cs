/*
 * Runs the phone app's MainActivity through Phone, acting as a person would: typing, tapping,
 * choosing menu items, picking files, answering dialogs, and reading the screen and the log of
 * what was shown. One ExchangeServer on a free loopback port serves all tests, though some point
 * the app at an unused address or a raw TCP server instead. Each test gets a fresh folder, a
 * random token and reset app statics. Runs are not parallel, because those statics, SettingsFile
 * and Phone are shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using FileExchangeServer;
using FileTransfer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileTransferPhone.Tests
{
    /// <summary>
    /// The phone app on the stand-in Android, driven as a person would, against the exchange server
    /// replacement on 127.0.0.1.
    /// </summary>
    public class PhoneAppTests : IDisposable
    {
        /// <summary>
        /// Static initializers run in the order they are written, so Server exists before
        /// StartServer starts it. Both are made once for all tests, and the server is not stopped
        /// here.
        /// </summary>
        static readonly ExchangeServer Server = new ExchangeServer();
        static readonly string ServerAddress = StartServer();
        readonly string folder = Path.Combine(Path.GetTempPath(), "FileTransferPhone.Tests", Guid.NewGuid().ToString("N"));
        readonly string downloads;
        /// <summary>
        /// The first ten hex digits of a new GUID, the length the app accepts, so each test fills
        /// its own box on the shared server.
        /// </summary>
        readonly string token = Guid.NewGuid().ToString("N").Substring(0, 10);
        TcpListener rawServer;
        int requests;

        static string StartServer()
        {
            string address = FreeAddress();
            Server.Start(address);
            return address;
        }

        /// <summary>An address on 127.0.0.1 where no server listens.</summary>
        static string FreeAddress()
        {
            // The system gives the listener a free port, which is released at once, so connections
            // to the returned address are normally refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        /// <summary>A server on 127.0.0.1 that answers each request with the raw HTTP response and counts the requests.</summary>
        string RawServer(string response)
        {
            rawServer = new TcpListener(IPAddress.Loopback, 0);
            rawServer.Start();
            // Accepts connections one after another. Each one is counted, has up to 4096 bytes
            // read once and gets the fixed response before it is closed. Dispose stops the
            // listener, after which the accept throws and the loop ends.
            Task.Run(() =>
            {
                while (true)
                {
                    using (TcpClient client = rawServer.AcceptTcpClient())
                    {
                        Interlocked.Increment(ref requests);
                        client.GetStream().Read(new byte[4096], 0, 4096);
                        client.GetStream().Write(Encoding.ASCII.GetBytes(response));
                    }
                }
            });
            return "http://127.0.0.1:" + ((IPEndPoint)rawServer.LocalEndpoint).Port;
        }

        public PhoneAppTests()
        {
            // Earlier tests leave a token, files and list flags in these statics.
            Addons.Token = null;
            Addons.files = null;
            Addons.list = false;
            Addons.listText = false;
            Phone.Online = true;
            Phone.Start<MainActivity>(folder);
            downloads = Directory.CreateDirectory(Path.Combine(folder, "Download")).FullName;
            // Answers the dialog shown at start with OK, then points the app at the shared server.
            Phone.Answer("OK");
            SettingsFile.Update(SettingsFile.Option.serverAddress, ServerAddress);
        }

        public void Dispose()
        {
            Addons.list = false;
            Addons.listText = false;
            rawServer?.Stop();
        }

        static void WaitFor(Func<bool> condition)
        {
            // Checks up to 150 times, 100 ms apart or about 15 s, on the app's side through
            // Phone.Run; a failure reports the screen text.
            for (int i = 0; i < 150 && !Phone.Run(condition); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(Phone.Run(condition), Phone.Screen());
        }

        static bool WasShown(string line) => Phone.Run(() => Phone.Shown.Contains(line));

        string MakeFile(string name, int size)
        {
            string path = Path.Combine(folder, name);
            // Byte i is i × 7 wrapped at 256, so i = 37 gives 259, stored as 3. Content depends
            // only on size, so files of equal size are equal.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }

        void GiveToken(string field, string button, string value)
        {
            Phone.Type(field, value);
            Phone.Tap(button);
        }

        void QueueFiles(params string[] files)
        {
            Phone.Tap("button");
            Phone.Pick(files);
        }

        [Fact]
        public void StartShowsChangelogOnceThenTheUpdateNoticeAfterAVersionChange()
        {
            Assert.Contains(Phone.Shown, l => l.StartsWith("dialog: Welcome to FileTransfer"));
            Assert.Equal("1.1", SettingsFile.GetOption(SettingsFile.Option.codeVersion));
            // A second start with the same stored version shows no dialog. Setting the version
            // back to 1.0 brings the what's-new dialog and writes 1.1 again.
            Phone.Start<MainActivity>(folder);
            Assert.DoesNotContain(Phone.Shown, l => l.StartsWith("dialog:"));
            Assert.Contains("[Files]  Text", Phone.Screen());

            SettingsFile.Update(SettingsFile.Option.codeVersion, "1.0");
            Phone.Start<MainActivity>(folder);
            Assert.Contains(Phone.Shown, l => l.StartsWith("dialog: What's new"));
            Assert.Equal("1.1", SettingsFile.GetOption(SettingsFile.Option.codeVersion));
        }

        [Fact]
        public void FilesAreSentListedAndDownloadedWithTheirMD5()
        {
            GiveToken("editText1", "button4", token);
            QueueFiles(MakeFile("one.txt", 10), MakeFile("two.bin", 300000));
            GiveToken("editText1", "button4", token);
            Phone.Tap("button2");
            WaitFor(() => WasShown("toast: two.bin sent, all files are sent"));
            Assert.True(WasShown("toast: one.txt sent"));
            // The server keeps the files under the token in the order they were sent.
            Assert.Equal(new[] { "one.txt", "two.bin" }, Server.Boxes[token].Files.Select(f => f.FileName));

            Phone.Choose("Settings");
            Phone.Type("downloadPath", downloads);
            Phone.Tap("saveButton");
            // Turning checkBox1 on lists the box's files; turning it off at the end empties the
            // list.
            Phone.Tap("checkBox1");
            WaitFor(() => Phone.Screen().Contains("1. [ ] two.bin"));
            Phone.Tap("button6");
            WaitFor(() => WasShown("toast: Files downloaded to the download path"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "two.bin")), File.ReadAllBytes(Path.Combine(downloads, "two.bin")));
            Assert.Contains(Phone.Shown, l => l.StartsWith("notification 0: File downloaded | one.txt"));
            Assert.Contains(Phone.Shown, l => l.StartsWith("notification 1: File downloaded | two.bin"));

            Phone.Tap("checkBox1");
            Assert.Contains("listView1: (empty)", Phone.Screen());
        }

        [Fact]
        public void ACheckedFileWhoseMD5DiffersRaisesTheAlertAndIsDownloadedAgain()
        {
            GiveToken("editText1", "button4", token);
            QueueFiles(MakeFile("one.txt", 10));
            GiveToken("editText1", "button4", token);
            Phone.Tap("button2");
            WaitFor(() => WasShown("toast: one.txt sent, all files are sent"));
            string md5 = Server.Boxes[token].Files[0].MD5;
            // A wrong MD5 on the server makes the check after downloading fail; the true value is
            // restored before answering Again.
            Server.Boxes[token].Files[0].MD5 = "0";

            Phone.Tap("checkBox1");
            WaitFor(() => Phone.Screen().Contains("0. [ ] one.txt"));
            Phone.Tap("listView1", 0);
            Phone.Tap("button5");
            WaitFor(() => WasShown("dialog: MD5 error | The downloaded file is corrupted. Download it again? | [Again] [Leave it]"));
            Assert.DoesNotContain(Phone.Shown, l => l.StartsWith("notification"));
            Assert.False(WasShown("toast: Files downloaded to the download path"));
            Server.Boxes[token].Files[0].MD5 = md5;
            Phone.Answer("Again");
            WaitFor(() => WasShown("toast: Files downloaded to the download path"));
            Assert.Contains(Phone.Shown, l => l.StartsWith("notification 0: File downloaded | one.txt"));
        }

        [Fact]
        public void AFailedDownloadIsReportedAndTheNextOneRuns()
        {
            GiveToken("editText1", "button4", token);
            QueueFiles(MakeFile("one.txt", 10));
            GiveToken("editText1", "button4", token);
            Phone.Tap("button2");
            WaitFor(() => WasShown("toast: one.txt sent, all files are sent"));
            Phone.Tap("checkBox1");
            WaitFor(() => Phone.Screen().Contains("0. [ ] one.txt"));

            // The download goes to an address where nothing listens. Once the progress bar is
            // gone, the error dialog is answered OK, and the next download from the shared server
            // must succeed.
            SettingsFile.Update(SettingsFile.Option.serverAddress, FreeAddress());
            Phone.Tap("button6");
            WaitFor(() => !Phone.Screen().Contains("progressBar"));
            Phone.Answer("OK");
            SettingsFile.Update(SettingsFile.Option.serverAddress, ServerAddress);
            Phone.Tap("button6");
            WaitFor(() => WasShown("toast: Files downloaded to the download path"));
        }

        [Fact]
        public async Task TheMD5FromAnUnreachableServerFailsInsteadOfHanging()
        {
            SettingsFile.Update(SettingsFile.Option.serverAddress, FreeAddress());
            Task<string> md5 = Task.Run(() => DownloadHelper.GetMD5(token, 1));
            // If GetMD5 hangs, WaitAsync throws a TimeoutException after 10 s rather than the
            // WebException, and the test fails.
            await Assert.ThrowsAsync<WebException>(() => md5.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task AFileSentWithoutItsLengthIsDownloaded()
        {
            // A chunked body with one 3-byte chunk, abc, and the closing zero chunk; there is no
            // Content-Length, so the download must read to the last chunk.
            string address = RawServer("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n3\r\nabc\r\n0\r\n\r\n");
            Assert.Equal("abc", Encoding.ASCII.GetString(await DownloadHelper.CreateDownloadTask(address + "/GetFile.aspx?token=" + token + "&fileId=1", null)));
        }

        [Fact]
        public void AFileThatCouldNotBeSentStaysQueuedAndAQueueClearedWhileSendingStopsNothing()
        {
            GiveToken("editText1", "button4", token);
            QueueFiles(MakeFile("one.txt", 10));
            GiveToken("editText1", "button4", token);
            SettingsFile.Update(SettingsFile.Option.serverAddress, FreeAddress());
            Phone.Tap("button2");
            WaitFor(() => !Phone.Screen().Contains("progressBar"));
            Phone.Answer("OK");
            Assert.False(WasShown("toast: one.txt sent, all files are sent"));
            // The file that could not be sent stays first in the queue.
            Assert.Contains("0. one.txt", Phone.Screen());

            SettingsFile.Update(SettingsFile.Option.serverAddress, ServerAddress);
            // Both taps run in one turn on the app's side, so the queue is cleared just as the
            // send starts. No crash may follow, and the server gets the one file only.
            Phone.Run(() => { Phone.Tap("button2"); Phone.Tap("checkBox1"); });
            WaitFor(() => !Phone.Screen().Contains("progressBar"));
            Assert.DoesNotContain(Phone.Shown, l => l.StartsWith("crash"));
            Assert.Single(Server.Boxes[token].Files);
        }

        [Fact]
        public void RefreshWithoutNetworkSaysSoOncePerRound()
        {
            // the polling loops of earlier tests end within their 2 s pause
            Thread.Sleep(2100);
            GiveToken("editText1", "button4", token);
            Phone.Tap("checkBox1");
            Phone.Online = false;
            WaitFor(() => WasShown("toast: No internet connection"));
            Thread.Sleep(500);
            Phone.Online = true;
            // Only one toast may appear, although the app stayed offline for another half second.
            Assert.Equal(1, Phone.Run(() => Phone.Shown.Count(l => l == "toast: No internet connection")));
        }

        [Fact]
        public void TextsAreSentListedAndCopiedOrOpened()
        {
            Phone.Tab(1);
            GiveToken("textBox1", "button2", token);
            Phone.Type("textBox2", "see example.com/page");
            Phone.Tap("button3");
            WaitFor(() => Phone.Screen().Contains("textBox2: []"));
            Phone.Type("textBox2", "plain words");
            Phone.Tap("button3");
            WaitFor(() => Phone.Screen().Contains("1. plain words"));

            Phone.Tap("list1", 1);
            Assert.True(WasShown("clipboard holds: plain words"));
            Phone.Tap("list1", 0);
            Phone.Answer("Open");
            Assert.True(WasShown("opens android.intent.action.VIEW http://example.com/page"));

            // Dismissing the open choice with Back must not stop further texts from being sent.
            Phone.Tap("list1", 0);
            Phone.Back();
            Phone.Type("textBox2", "after the link");
            Phone.Tap("button3");
            WaitFor(() => Phone.Screen().Contains("2. after the link"));
        }

        [Fact]
        public void ATokenGivenTwiceKeepsOneTextPollingLoop()
        {
            // the polling loops of earlier tests end within their 2 s pause
            Thread.Sleep(2100);
            SettingsFile.Update(SettingsFile.Option.serverAddress, RawServer("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n"));
            Phone.Tab(1);
            GiveToken("textBox1", "button2", token);
            GiveToken("textBox1", "button2", token);
            // The count must reach 3 and still be 3 half a second later; a second polling loop
            // would add requests.
            WaitFor(() => requests >= 3);
            Thread.Sleep(500);
            Assert.Equal(3, requests);
        }

        [Fact]
        public void OnlyATokenOfTenCharactersIsTaken()
        {
            GiveToken("editText1", "button4", "123456789");
            // Nine characters are refused, and no token is shown.
            Assert.True(WasShown("toast: Wrong token: it has 10 characters"));
            Assert.Contains("textView1: No token yet", Phone.Screen());

            Phone.Tab(1);
            Phone.Tap("button1");
            // The QR image's token appears on the label. A second scan, left with Back and no
            // image, must give the invalid-token toast.
            Phone.ShowToCamera(Path.Combine(AppContext.BaseDirectory, "token-qr.png"));
            WaitFor(() => Phone.Screen().Contains("label1: Token: ABCDE12345"));
            Phone.Tap("button1");
            Phone.Back();
            WaitFor(() => WasShown("toast: Invalid token: it has 10 characters"));
        }

        [Fact]
        public void AFileOverFiveMegabytesIsRefused()
        {
            GiveToken("editText1", "button4", token);
            // 5 MB is 5 × 1024 × 1024 = 5242880 bytes: one byte more is refused, while exactly
            // that size is queued.
            QueueFiles(MakeFile("big.bin", 5242881));
            Assert.True(WasShown("toast: The file is bigger than 5 MB"));
            QueueFiles(MakeFile("limit.bin", 5242880));
            Assert.Contains("0. limit.bin", Phone.Screen());
            Assert.DoesNotContain("big.bin", Phone.Screen());
        }

        [Fact]
        public void AmongSeveralPickedFilesOneTooBigOrUnreadableIsLeftOut()
        {
            GiveToken("editText1", "button4", token);
            // A file that is too big, a path with no file and a readable file: each bad one gets
            // its own toast, and only one.txt is queued.
            QueueFiles(MakeFile("big.bin", 5242881), Path.Combine(folder, "deleted.txt"), MakeFile("one.txt", 10));
            Assert.True(WasShown("toast: The file is bigger than 5 MB"));
            Assert.True(WasShown("toast: The file could not be read"));
            Assert.Contains("0. one.txt", Phone.Screen());
            Assert.DoesNotContain("big.bin", Phone.Screen());
        }

        [Fact]
        public void ClearingTheQueueEmptiesTheListAndThenSaysItIsEmpty()
        {
            GiveToken("editText1", "button4", token);
            QueueFiles(MakeFile("one.txt", 10), MakeFile("one.txt", 10));
            GiveToken("editText1", "button4", token);
            Assert.Contains("button2: (Send files)", Phone.Screen());
            // The same file picked twice is queued once.
            Assert.DoesNotContain("1. one.txt", Phone.Screen());
            Phone.Choose("Clear queue");
            Assert.Contains("listView1: (empty)", Phone.Screen());
            // An empty queue hides the send button; clearing it again only says that it is empty.
            Assert.DoesNotContain("button2", Phone.Screen());
            Phone.Choose("Clear queue");
            Assert.True(WasShown("toast: There are no files in the queue"));
        }
    }
}
