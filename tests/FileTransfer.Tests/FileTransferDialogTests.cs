/*
 * Drives the upload, download and scheduled-message forms end to end against the FTP server of the
 * FtpServer fixture. Each test builds a message and points the forms at the server through
 * Parameters. It then presses private buttons or calls protected mouse handlers through
 * reflection. Finally it checks the message the form raises, the files on both sides and the box
 * texts that Dialogs collected. Parallel runs are turned off for the assembly, so the shared
 * server folder and Dialogs' scan of every open form see one test at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ExRichTextBox;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileTransfer.Tests
{
    /// <summary>
    /// xUnit shares one FtpServer among all tests of the class but builds a new instance of this
    /// class per test. So localDir is new for each test, while the server's folder keeps files from
    /// earlier tests.
    /// </summary>
    public class FileTransferDialogTests : IClassFixture<FtpServer>, IDisposable
    {
        private readonly FtpServer server;
        private readonly string localDir = Path.Combine(Path.GetTempPath(), "ftlocal-" + Guid.NewGuid().ToString("N"));

        public FileTransferDialogTests(FtpServer server)
        {
            this.server = server;
            Directory.CreateDirectory(localDir);
        }

        public void Dispose()
        {
            Directory.Delete(localDir, true);
        }

        /// <summary>
        /// Each call returns a new message, so a test may set its folder or replace its file
        /// dictionaries without affecting another test.
        /// </summary>
        private static ObjectClassEx NewMessage()
        {
            return new ObjectClassEx
            {
                MessageSendUserName = "张三",
                MessageSendDateTime = "2024-01-05 09:07:03",
                MessageUsers = "李四,王五",
                MessageBody = "今天中午订餐，请选择："
            };
        }

        private string LocalFile(string name, byte[] content)
        {
            string path = Path.Combine(localDir, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        // What the select-files button does with the chosen paths.
        private static Form_UpLoad UploadForm(ObjectClassEx message, FTPServerParmsgEx parameters, params string[] files)
        {
            // The form is shown first. Each path is then put into its private file box as a
            // FileControl around a FileObjectEx built with false, which is what the upload later
            // reads back.
            Form_UpLoad form = new Form_UpLoad(message, parameters);
            form.Show();
            foreach (string file in files)
                Dialogs.Field<ExRichTextBox.ExRichTextBox>(form, "exRichTextBox_FileControls").InsertControl(new FileControl(new FileObjectEx(file, false)));
            return form;
        }

        /// <summary>
        /// Subscribes to the form's MessageRecived event through reflection and clicks the named
        /// private button with PerformClick. Returns the message of the last event raised during
        /// the click, or null when none was raised. Boxes that the click opens are answered by the
        /// caller's Dialogs.
        /// </summary>
        private static ObjectClassEx Click(Form form, string button)
        {
            ObjectClassEx received = null;
            EventHandler<MessageEventArgs> handler = (s, e) => received = e.Message;
            form.GetType().GetEvent("MessageRecived").AddEventHandler(form, handler);
            Dialogs.Field<Button>(form, button).PerformClick();
            return received;
        }

        [Fact]
        public void UploadThenDownload_CarriesTheFilesOverFtp()
        {
            // Holds a zero, CR, LF, LF and 255, so a transfer that rewrites line endings or text
            // alters the bytes and fails the comparisons on the server and after the download.
            byte[] binary = { 0, 13, 10, 10, 255, 65 };
            string a = LocalFile("a.bin", binary);
            string b = LocalFile("b.txt", new byte[] { 104, 105, 10 });
            string saveDir = Path.Combine(localDir, "save");
            Directory.CreateDirectory(saveDir);

            ObjectClassEx sent;
            using (Dialogs dialogs = new Dialogs())
            {
                Form_UpLoad upload = UploadForm(NewMessage(), server.Parameters(FtpServer.Password), a, b);
                sent = Click(upload, "button_Accpent");
                // Dialogs answers OK, and exactly one box, the completion text, may appear.
                Assert.Equal(new[] { "发送文件完成" }, dialogs.Boxes);
            }

            string prefix = string.Format("ftp://127.0.0.1:{0}/inbox/", server.Port);
            Assert.Equal(new[] { a, b }, sent.LocationFileControlDictionary.Values);
            Assert.Equal(new[] { prefix + "a.bin", prefix + "b.txt" }, sent.RemotingFileControlDictionary.Values);
            // Equal keys pair each local file with its remote copy, in the order the files were
            // inserted.
            Assert.Equal(sent.LocationFileControlDictionary.Keys, sent.RemotingFileControlDictionary.Keys);
            Assert.Equal(binary, File.ReadAllBytes(Path.Combine(server.Root, "inbox", "a.bin")));

            // The message the upload raised goes to the download form, with the save folder as its
            // destination.
            sent.LocationDirPath = saveDir;
            Form_DownLoad download = new Form_DownLoad(sent, server.Parameters(FtpServer.Password));
            download.Show();
            ObjectClassEx received;
            using (Dialogs dialogs = new Dialogs())
            {
                received = Click(download, "button_Send");
                Assert.Equal(new[] { "接收文件完成" }, dialogs.Boxes);
            }

            Assert.True(received.IsSend);
            Assert.NotNull(received.MessageEndDateTime);
            Assert.Equal(new[] { Path.Combine(saveDir, "a.bin"), Path.Combine(saveDir, "b.txt") }, received.LocationFileControlDictionary.Values);
            Assert.Equal(binary, File.ReadAllBytes(Path.Combine(saveDir, "a.bin")));
            // The list now shows the local files.
            var shown = Dialogs.Field<ExRichTextBox.ExRichTextBox>(download, "exRichTextBox_FileControls").InsertControlDictionaryPastion.Values
                .Select(c => (FileObjectEx)c.Tag).ToList();
            // After the download, the list shows the local copies, in the same order as the
            // received local paths.
            Assert.Equal(received.LocationFileControlDictionary.Values, shown.Select(f => f.FilePath));
            Assert.All(shown, f => Assert.False(f.IsRemotingFile));
        }

        [Fact]
        public void RefusedLogin_NamesTheFailedFiles()
        {
            string a = LocalFile("a.txt", new byte[] { 1 });
            // Same user with a wrong password, so the server refuses the login.
            FTPServerParmsgEx refused = server.Parameters("wrong");

            using (Dialogs dialogs = new Dialogs())
            {
                ObjectClassEx sent = Click(UploadForm(NewMessage(), refused, a), "button_Accpent");
                Assert.Equal("发送以下文件【a.txt】失败", dialogs.Boxes.Last());
                // The file that was not sent keeps an empty remote path.
                Assert.Equal("", sent.RemotingFileControlDictionary.Values.Single());

                // The receiver names the file that was not sent as failed and still receives the others.
                Directory.CreateDirectory(Path.Combine(server.Root, "inbox"));
                File.WriteAllBytes(Path.Combine(server.Root, "inbox", "c.txt"), new byte[] { 2 });
                // Key 0 keeps its empty remote path, and key 1 points at c.txt, which exists on
                // the server. Only the empty entry fails, and its name is empty, so the box shows
                // nothing between the brackets while c.txt still arrives.
                sent.RemotingFileControlDictionary.Add(1, string.Format("ftp://127.0.0.1:{0}/inbox/c.txt", server.Port));
                sent.LocationDirPath = localDir;
                Form_DownLoad partly = new Form_DownLoad(sent, server.Parameters(FtpServer.Password));
                partly.Show();
                Click(partly, "button_Send");
                Assert.Equal("接收以下文件【】失败", dialogs.Boxes.Last());
                Assert.True(File.Exists(Path.Combine(localDir, "c.txt")));

                ObjectClassEx message = NewMessage();
                message.LocationDirPath = localDir;
                message.RemotingFileControlDictionary = new Dictionary<int, string> { { 0, string.Format("ftp://127.0.0.1:{0}/inbox/b.txt", server.Port) } };
                Form_DownLoad download = new Form_DownLoad(message, refused);
                download.Show();
                Click(download, "button_Send");
                // The failed file is named by the last part of its remote path, and nothing is
                // written locally.
                Assert.Equal("接收以下文件【b.txt】失败", dialogs.Boxes.Last());
                Assert.False(File.Exists(Path.Combine(localDir, "b.txt")));
            }
        }

        [Fact]
        public void RefusedStoreAndMissingFile_AreReportedAsFailed()
        {
            // The server cannot store r.txt where a folder of that name is, and has no missing.txt.
            Directory.CreateDirectory(Path.Combine(server.Root, "inbox", "r.txt"));
            string r = LocalFile("r.txt", new byte[] { 1 });
            // This local missing.txt, holding the byte 3, sits where the failed download of the
            // server's absent missing.txt would write; the last assertion shows it is left
            // unchanged.
            string kept = LocalFile("missing.txt", new byte[] { 3 });

            using (Dialogs dialogs = new Dialogs())
            {
                ObjectClassEx sent = Click(UploadForm(NewMessage(), server.Parameters(FtpServer.Password), r), "button_Accpent");
                Assert.Equal(new[] { "发送以下文件【r.txt】失败" }, dialogs.Boxes);
                Assert.Equal("", sent.RemotingFileControlDictionary.Values.Single());

                ObjectClassEx message = NewMessage();
                message.LocationDirPath = localDir;
                message.RemotingFileControlDictionary = new Dictionary<int, string> { { 0, string.Format("ftp://127.0.0.1:{0}/inbox/missing.txt", server.Port) } };
                Form_DownLoad download = new Form_DownLoad(message, server.Parameters(FtpServer.Password));
                download.Show();
                Click(download, "button_Send");
                Assert.Equal("接收以下文件【missing.txt】失败", dialogs.Boxes.Last());
                Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(kept));
            }
        }

        [Fact]
        public void DeleteFile_RemovesTheFileAndClosesItsConnection()
        {
            Directory.CreateDirectory(Path.Combine(server.Root, "inbox"));
            File.WriteAllBytes(Path.Combine(server.Root, "inbox", "d.txt"), new byte[] { 4 });
            FTPServerParmsgEx parameters = server.Parameters(FtpServer.Password);
            SocketConnectFTP ftp = new SocketConnectFTP { RemoteHost = parameters.RemoteHost, RemotePort = parameters.RemotePort, RemoteUser = parameters.RemoteUser, RemotePass = parameters.RemotePass, RemotingDirpath = "inbox", LocationDirPath = localDir };
            // Counts the established TCP connections, as the system lists them, whose remote port
            // is the server's. Comparing the counts from before and after both deletions shows
            // whether their connections were left open.
            Func<int> open = () => System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(c => c.RemoteEndPoint.Port == server.Port && c.State == System.Net.NetworkInformation.TcpState.Established);
            int before = open();

            Assert.True(ftp.DeleteFile("d.txt"));
            Assert.False(File.Exists(Path.Combine(server.Root, "inbox", "d.txt")));
            // A second delete of the same file, now gone, returns false.
            Assert.False(ftp.DeleteFile("d.txt"));
            Assert.Equal(before, open());
        }

        [Fact]
        public void UploadForm_DoubleClickOnAFileControlOpensTheLocalFile()
        {
            // With no desktop's file opener, Mono starts the file itself: a script that leaves a mark.
            string marker = Path.Combine(localDir, "opened");
            // The script is made executable before the double click, so the system can start it.
            string script = LocalFile("open.sh", System.Text.Encoding.ASCII.GetBytes("#!/bin/sh\ntouch '" + marker + "'\n"));
            System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            Form_UpLoad form = UploadForm(NewMessage(), server.Parameters(FtpServer.Password), script);
            Control fileControl = Dialogs.Field<ExRichTextBox.ExRichTextBox>(form, "exRichTextBox_FileControls").InsertControlDictionaryPastion.Values.Single();

            using (Dialogs dialogs = new Dialogs())
            {
                // Calls Control's protected double-click handler through reflection; the call
                // reaches the file control's own override, as a real double click would.
                typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(fileControl, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0) });
                // Waits up to 50 × 100 ms, or 5 s, for the script to leave its mark; no message
                // box may appear meanwhile.
                for (int i = 0; i < 50 && !File.Exists(marker); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.Empty(dialogs.Boxes);
            }
            Assert.True(File.Exists(marker));
        }

        /// <summary>
        /// Each row gives the link text that is clicked, the Reserved value it must leave and how
        /// many boxes the click raises; the one box of the second row is answered OK.
        /// </summary>
        [Theory]
        [InlineData("[订餐]", true, 0)]
        [InlineData("[不订餐]", false, 1)]
        public void ScheduledForm_LinkClickRecordsTheChoiceAndCloses(string link, bool reserved, int boxes)
        {
            ScheduledForm form = new ScheduledForm(NewMessage(), server.Parameters(FtpServer.Password));
            form.Show();
            ExRichTextBox.ExRichTextBox text = Dialogs.Field<ExRichTextBox.ExRichTextBox>(form, "exRichTextBox_MessageText");
            // Takes the position of the character just inside the link's opening bracket, nudged
            // one pixel right and down below, so the click lands on the link's text.
            var point = text.GetPositionFromCharIndex(text.Text.IndexOf(link) + 1);

            using (Dialogs dialogs = new Dialogs())
            {
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(text, new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X + 1, point.Y + 1, 0) });
                Assert.Equal(boxes, dialogs.Boxes.Count);
            }

            Assert.True(form.IsDisposed || !form.Visible);
            Assert.True(form.Confirmed);
            Assert.Equal(reserved, form.Reserved);
            Assert.Equal(DialogResult.OK, form.DialogResult);
        }

        [Fact]
        public void ScheduledForms_TakeTheResultsOfTheirDownloads()
        {
            Directory.CreateDirectory(Path.Combine(server.Root, "inbox"));
            File.WriteAllBytes(Path.Combine(server.Root, "inbox", "c.txt"), new byte[] { 2 });
            string remote = string.Format("ftp://127.0.0.1:{0}/inbox/c.txt", server.Port);

            using (Dialogs dialogs = new Dialogs())
            {
                // The scheduled message's connection reports a received and a failed file.
                ScheduledForm scheduled = new ScheduledForm(NewMessage(), server.Parameters(FtpServer.Password));
                // The form's private connection is driven directly: one download succeeds and one
                // asks for a file the server lacks. Only the failed name may reach
                // DownFileErrorList.
                FtpConnection connection = Dialogs.Field<FtpConnection>(scheduled, "vFtpConnection");
                connection.DownLoadFile(remote, localDir);
                connection.DownLoadFile(remote.Replace("c.txt", "missing.txt"), localDir);
                Assert.Equal(new[] { "missing.txt" }, Dialogs.Field<System.Collections.ArrayList>(scheduled, "DownFileErrorList").Cast<string>());

                // Accepting the statistics receives its files into the save folder.
                ObjectClassEx message = NewMessage();
                message.LocationDirPath = Path.Combine(localDir, "save");
                Directory.CreateDirectory(message.LocationDirPath);
                message.RemotingFileControlDictionary = new Dictionary<int, string> { { 0, remote } };
                StatisScheduledForm statis = new StatisScheduledForm(message, server.Parameters(FtpServer.Password));
                statis.Show();
                ObjectClassEx received = null;
                statis.MessageRecived += (s, e) => received = e.Message;
                // The send handler is called through reflection with a null sender.
                typeof(StatisScheduledForm).GetMethod("button_Send_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(statis, new object[] { null, EventArgs.Empty });
                Assert.Equal(new[] { "接收文件完成" }, dialogs.Boxes);
                Assert.Equal(new[] { Path.Combine(message.LocationDirPath, "c.txt") }, received.LocationFileControlDictionary.Values);
                Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(message.LocationDirPath, "c.txt")));
            }
        }

        [Fact]
        public void ScheduledForm_ClosedWithoutChoice_AsksAndTakesTheAnswer()
        {
            ScheduledForm form = new ScheduledForm(NewMessage(), server.Parameters(FtpServer.Password));
            form.Show();
            // The box raised on close is answered Cancel. That must leave no confirmation, no
            // reservation and Cancel as the form's result.
            using (Dialogs dialogs = new Dialogs(DialogResult.Cancel))
            {
                form.Close();
                Assert.Equal(new[] { "是否订餐？" }, dialogs.Boxes);
            }
            Assert.False(form.Confirmed);
            Assert.False(form.Reserved);
            Assert.Equal(DialogResult.Cancel, form.DialogResult);
        }
    }
}
