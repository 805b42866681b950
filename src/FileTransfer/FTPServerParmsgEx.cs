namespace FileTransfer
{
    /// <summary>
    /// FTP服务器连接参数
    /// </summary>
    public class FTPServerParmsgEx
    {
        /// <summary>
        /// FTP主机IP
        /// </summary>
        public string RemoteHost { get; set; }

        /// <summary>
        /// FTP连接端口号
        /// </summary>
        public int RemotePort { get; set; }

        /// <summary>
        /// 连接FTP的用户名称
        /// </summary>
        public string RemoteUser { get; set; }

        /// <summary>
        /// 连接FTP的密码
        /// </summary>
        public string RemotePass { get; set; }

        /// <summary>
        /// FTP中的目录路径（相对于FTP根路径），空为根路径
        /// </summary>
        public string RemotingDirpath { get; set; }
    }
}
