/*
 * Holds two kinds of event data. One is a single file's transfer result: its FTP path, local path
 * and success flag. The other carries a whole message object. FtpConnection leaves the path it
 * does not know as an empty string, which is the FTP path on a failed upload and the local path on
 * a failed download.
 */
using System;

namespace FileTransfer
{
    /// <summary>
    /// 文件传输结果事件参数
    /// </summary>
    public class TranferSuessEventArgs : EventArgs
    {
        public TranferSuessEventArgs(string vRemotingFilePath, string vLocationFilePath, bool vSucess)
        {
            RemotingFilePath = vRemotingFilePath;
            LocationFilePath = vLocationFilePath;
            Sucess = vSucess;
        }

        /// <summary>
        /// FTP文件路径（ftp://）
        /// </summary>
        public string RemotingFilePath { get; private set; }

        /// <summary>
        /// 本地文件路径
        /// </summary>
        public string LocationFilePath { get; private set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Sucess { get; private set; }
    }

    /// <summary>
    /// 信息事件参数
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Keeps the reference, so handlers work on the same message object the dialog holds.
        /// </summary>
        public MessageEventArgs(ObjectClassEx vObjectClassEx)
        {
            Message = vObjectClassEx;
        }

        /// <summary>
        /// 信息对象
        /// </summary>
        public ObjectClassEx Message { get; private set; }
    }
}
