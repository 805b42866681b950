using System;

namespace FileTransfer
{
    /// <summary>
    /// FTP连接，窗口经此上传和下载文件，传输由SocketConnectFTP完成
    /// </summary>
    public class FtpConnection
    {
        private SocketConnectFTP vSocketConnectFTP;
        private string vRemotingDirpath;

        /// <summary>
        /// 传输结果通知事件（每个文件一次）
        /// </summary>
        public event EventHandler<TranferSuessEventArgs> SuessMessageReceived;

        public FtpConnection(FTPServerParmsgEx vFTPServerParmsgEx)
        {
            vSocketConnectFTP = new SocketConnectFTP();
            vSocketConnectFTP.RemoteHost = vFTPServerParmsgEx.RemoteHost;
            vSocketConnectFTP.RemotePort = vFTPServerParmsgEx.RemotePort;
            vSocketConnectFTP.RemoteUser = vFTPServerParmsgEx.RemoteUser;
            vSocketConnectFTP.RemotePass = vFTPServerParmsgEx.RemotePass;
            // A null directory becomes empty, which is the FTP root.
            vRemotingDirpath = vFTPServerParmsgEx.RemotingDirpath ?? "";

            //成功结果直接转发；失败结果由本类带上文件路径通知
            vSocketConnectFTP.SuessMessageReceived += OnSocketMessageReceived;
        }

        /// <summary>
        /// 上传本地文件至FTP目录
        /// </summary>
        /// <param name="vLocationFilePath">本地文件路径</param>
        public void Upload(string vLocationFilePath)
        {
            // Set again on every upload because a previous DownLoadFile may have left another
            // file's directory here.
            vSocketConnectFTP.RemotingDirpath = vRemotingDirpath;
            if (!vSocketConnectFTP.FTPUploadFile(vLocationFilePath))
                OnSuessMessageReceived(new TranferSuessEventArgs("", vLocationFilePath, false));
        }

        /// <summary>
        /// 下载FTP文件至本地目录
        /// </summary>
        /// <param name="vRemotingFilePath">FTP文件路径，如ftp://127.0.0.1:2121/DirA/a.txt</param>
        /// <param name="vLocationDirPath">本地存储目录路径</param>
        public void DownLoadFile(string vRemotingFilePath, string vLocationDirPath)
        {
            //上传失败的文件FTP路径为空，按接收失败通知
            if (vRemotingFilePath == "")
            {
                OnSuessMessageReceived(new TranferSuessEventArgs(vRemotingFilePath, "", false));
                return;
            }
            //取得主机后的目录和文件名
            string path = vRemotingFilePath.Substring(vRemotingFilePath.IndexOf('/', "ftp://".Length) + 1);
            int index = path.LastIndexOf('/');
            vSocketConnectFTP.RemotingDirpath = index < 0 ? "" : path.Substring(0, index);
            if (!vSocketConnectFTP.FTPDownload(vLocationDirPath, path.Substring(index + 1)))
                OnSuessMessageReceived(new TranferSuessEventArgs(vRemotingFilePath, "", false));
        }

        private void OnSocketMessageReceived(object sender, TranferSuessEventArgs e)
        {
            // Failed results from SocketConnectFTP stop here; Upload and DownLoadFile raise them
            // with the file path filled in.
            if (e.Sucess)
                OnSuessMessageReceived(e);
        }

        /// <summary>
        /// Raised with this connection as sender; nothing happens when no one has subscribed.
        /// </summary>
        private void OnSuessMessageReceived(TranferSuessEventArgs e)
        {
            if (SuessMessageReceived != null)
                SuessMessageReceived(this, e);
        }
    }
}
