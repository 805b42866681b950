// Opens the FileTransfer dialogs one after another, as the messaging program would:
// upload (the sender), download of what was sent (a receiver), the scheduled dinner message and
// its statistics. Usage: FileTransferDialogs.exe [port] [user] [password] [saveDir]
// against an FTP server on 127.0.0.1 (default port 2121, user "user", password "12345").
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using FileTransfer;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        FTPServerParmsgEx server = new FTPServerParmsgEx();
        server.RemoteHost = "127.0.0.1";
        server.RemotePort = args.Length > 0 ? int.Parse(args[0]) : 2121;
        server.RemoteUser = args.Length > 1 ? args[1] : "user";
        server.RemotePass = args.Length > 2 ? args[2] : "12345";
        server.RemotingDirpath = "files";
        string saveDir = args.Length > 3 ? args[3] : Path.Combine(Path.GetTempPath(), "FileTransferDialogs");
        Directory.CreateDirectory(saveDir);

        ObjectClassEx message = NewMessage("发送文件，请查收。");
        message.RemotingFileControlDictionary = new Dictionary<int, string>();
        Form_UpLoad upload = new Form_UpLoad(message, server);
        upload.MessageRecived += (s, e) => Print("upload", e.Message);
        upload.ShowDialog();

        // The receiver gets the message that was sent, with its ftp:// files.
        message.LocationDirPath = saveDir;
        Form_DownLoad download = new Form_DownLoad(message, server);
        download.MessageRecived += (s, e) => Print("download", e.Message);
        download.ShowDialog();

        ScheduledForm scheduled = new ScheduledForm(NewMessage("今天中午订餐，请选择："), server);
        DialogResult result = scheduled.ShowDialog();
        Console.WriteLine("scheduled: DialogResult={0} Reserved={1} Confirmed={2}", result, scheduled.Reserved, scheduled.Confirmed);

        new StatisScheduledForm(NewMessage("订餐统计：订餐 3 人，不订餐 1 人。"), server).ShowDialog();
    }

    static ObjectClassEx NewMessage(string body)
    {
        ObjectClassEx message = new ObjectClassEx();
        message.MessageSendUserName = "张三";
        message.MessageSendDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        message.MessageUsers = "李四,王五";
        message.MessageBody = body;
        return message;
    }

    static void Print(string dialog, ObjectClassEx message)
    {
        Console.WriteLine("{0}: end {1}, IsSend {2}", dialog, message.MessageEndDateTime, message.IsSend);
        foreach (var item in message.LocationFileControlDictionary)
            Console.WriteLine("  local  {0}: {1}", item.Key, item.Value);
        foreach (var item in message.RemotingFileControlDictionary)
            Console.WriteLine("  remote {0}: {1}", item.Key, item.Value);
    }
}
