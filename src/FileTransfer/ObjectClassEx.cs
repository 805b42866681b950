using System.Collections.Generic;

namespace FileTransfer
{
    /// <summary>
    /// 信息对象（发送者、接收者、内容及附带文件）
    /// </summary>
    public class ObjectClassEx
    {
        /// <summary>
        /// 发送者
        /// </summary>
        public string MessageSendUserName { get; set; }

        /// <summary>
        /// 发送时间
        /// </summary>
        public string MessageSendDateTime { get; set; }

        /// <summary>
        /// 接收者
        /// </summary>
        public string MessageUsers { get; set; }

        /// <summary>
        /// 信息内容
        /// </summary>
        public string MessageBody { get; set; }

        /// <summary>
        /// 文件控件位置与本地文件路径
        /// </summary>
        public Dictionary<int, string> LocationFileControlDictionary { get; set; }

        /// <summary>
        /// 文件控件位置与FTP文件路径（ftp://）
        /// </summary>
        public Dictionary<int, string> RemotingFileControlDictionary { get; set; }

        /// <summary>
        /// 文件保存目录
        /// </summary>
        public string LocationDirPath { get; set; }

        /// <summary>
        /// 处理完成时间
        /// </summary>
        public string MessageEndDateTime { get; set; }

        /// <summary>
        /// 是否已处理
        /// </summary>
        public bool IsSend { get; set; }
    }
}
