using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using MessageManager;
using System.Net.Sockets;
using System.Net;

namespace FileTransfer
{
    /// <summary>
    /// FTP文件传输连接类
    /// </summary>
    public class SocketConnectFTP
    {
        #region 变量区
        /// <summary>
        /// Passed to IPAddress.Parse for an IPv4 socket, so it must be a literal address rather
        /// than a host name; otherwise the parse throws into the caller's outer catch.
        /// </summary>
        private string remoteHost;
        private string remoteUser;
        private string remotePass;
        private int remotePort;
        private string remotingDirpath;
        /// <summary>
        /// Read only by DeleteFile to build the local path it reports; FTPDownload takes its target
        /// directory as a parameter instead.
        /// </summary>
        private string locationDirPath;

        #endregion
        #region 属性
        /// <summary>
        /// FTP主机IP或名称
        /// </summary>
        public string RemoteHost
        {
            get { return remoteHost; }
            set { remoteHost = value; }
        }

        /// <summary>
        /// 连接FTP的用户名称
        /// </summary>
        public string RemoteUser
        {
            get { return remoteUser; }
            set { remoteUser = value; }
        }
        /// <summary>
        /// 连接FTP的密码
        /// </summary>
        public string RemotePass
        {
            get { return remotePass; }
            set { remotePass = value; }
        }
        /// <summary>
        /// FTP连接端口号
        /// </summary>
        public int RemotePort
        {
            get { return remotePort; }
            set { remotePort = value; }
        }
        /// <summary>
        /// FTP中的目录路径（相对于FTP根路径）
        /// 如在FTP根路径下的目录DirA
        /// 则该属性值为DirA
        /// </summary>
        public string RemotingDirpath
        {
            get { return remotingDirpath; }
            set { remotingDirpath = value; }
        }
        /// <summary>
        /// 本地目录路径
        /// 如c:/
        /// </summary>
        public string LocationDirPath
        {
            get { return locationDirPath; }
            set { locationDirPath = value; }
        }

        /// <summary>
        /// 传输结果通知事件
        /// </summary>
        public event EventHandler<TranferSuessEventArgs> SuessMessageReceived;

        #endregion

        #region 上传和下载
        /// <summary>
        /// 上传文件
        /// 如需连接FTP上传该文件，则需在属性设置中
        /// RemotingDirpath属性指定连接FTP的相对目录
        /// 如：DirA
        /// 上传前会先尝试在FTP中创建该目录
        /// </summary>
        /// <param name="vLoctionFilePath">本地文件路径</param>
        /// <returns>成功返回true，反之false</returns>
        public bool FTPUploadFile(string vLoctionFilePath)
        {
            string ftpServerIP = remoteHost;
            string ftpUserID = remoteUser;
            string ftpPassword = remotePass;
            int ftpPort = remotePort;
            int nTotalBytes = 0;

            try
            {
                // Resolves a relative path against the current directory so the stream open and
                // the reported local path use the same absolute form.
                vLoctionFilePath = Path.GetFullPath(vLoctionFilePath);
                //取得文件路径 
                FileInfo fileInf = new FileInfo(vLoctionFilePath);
                // A zero-length file returns false before any connection is made and raises no
                // event.
                int nTotalBufferSize = (int)fileInf.Length;
                if (nTotalBufferSize == 0)
                {
                    return false;
                }
                Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ftpServerIP), ftpPort);//远程端口号

                try
                {
                    // A failed connect or a bad greeting returns false from here without raising
                    // SuessMessageReceived; CreateConnection has already closed the socket when it
                    // returns false.
                    clientSocket.Connect(ep);
                    bool bOpenSucess = this.CreateConnection(clientSocket);
                    if (!bOpenSucess)
                    {
                        //没有正常回应
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    ErrorManagerBox.Show("ECSM0010042E", ex);
                    clientSocket.Close();
                    return false;
                }

                Console.WriteLine("连接到FTP服务器{0}成功！", ftpServerIP);
                // The USER reply is not checked; only PASS decides whether login failed, with any
                // 2xx reply counting as accepted.
                SendCommand("USER " + ftpUserID, clientSocket, 331);
                if (SendCommand("PASS " + ftpPassword, clientSocket, 230) < 0)
                {
                    //登录被拒绝
                    clientSocket.Close();
                    return false;
                }
                if (remotingDirpath.Trim() != "")
                {
                    // The MKD result is ignored, so a directory that already exists does not stop
                    // the upload; CWD then moves into it so STOR stores the file relative to it.
                    SendCommand("MKD " + remotingDirpath, clientSocket, 257);
                    SendCommand("CWD " + remotingDirpath, clientSocket, 250);
                }
                SendCommand("TYPE I", clientSocket, 200);
                string strFile = fileInf.FullName;
                // PASV is sent before STOR so the server's passive listener exists and the data
                // connection is already open when the transfer starts.
                Socket dataSocket = this.createDataSocket(clientSocket);
                string strRemotingFileName = System.IO.Path.GetFileName(strFile);
                // Any 1xx reply, such as 125 or 150, counts as the server being ready to receive,
                // because SendCommand compares only the first digit.
                if (SendCommand("STOR " + strRemotingFileName, clientSocket, 150) < 0)
                {
                    //服务器拒绝保存
                    dataSocket.Close();
                    clientSocket.Close();
                    return false;
                }
                FileStream inFs = null;
                try
                {
                    //发送数据流
                    inFs = new FileStream(vLoctionFilePath, FileMode.Open, FileAccess.Read);
                    // The file is sent in 512-byte chunks; only nReadSize bytes of the buffer go
                    // out each time, so the last partial chunk is not padded.
                    byte[] bufferByte = new byte[512];
                    int nReadSize;
                    while ((nReadSize = inFs.Read(bufferByte, 0, bufferByte.Length)) > 0)
                    {
                        dataSocket.Send(bufferByte, nReadSize, SocketFlags.None);
                        nTotalBytes += nReadSize;
                    }
                    inFs.Close();
                }
                catch (Exception ex)
                {
                    ErrorManagerBox.Show("ECSM0010043E", ex);
                    if (inFs != null) inFs.Close();
                    dataSocket.Close();
                    clientSocket.Close();
                    return false;
                }

                // Closing the data connection marks the end of the file for the server; it has to
                // happen before waiting on the control reply, or the server keeps waiting for more
                // data.
                if (dataSocket.Connected)
                {
                    dataSocket.Close();
                }
                reply(clientSocket);//等待传输完成回应（226），之前断开连接服务器会放弃文件
                if (clientSocket.Connected)
                {
                    clientSocket.Close();
                }
                string strFTPPath;
                if (remotingDirpath.Trim() != "")
                {
                    strFTPPath = string.Format("ftp://{0}:{1}/{2}/{3}", remoteHost, remotePort, remotingDirpath, strRemotingFileName);
                }
                else
                {
                    strFTPPath = string.Format("ftp://{0}:{1}/{2}", remoteHost, remotePort, strRemotingFileName);
                }
                this.OnTransferSucessMessage(strFTPPath, vLoctionFilePath, true);
                return true;
            }
            catch (Exception ex)
            {
                // Errors outside the inner handlers, such as an unparsable host or a missing local
                // file, land here and raise a failure event carrying only the local path.
                ErrorManagerBox.Show("ECSM0010043E", ex);
                this.OnTransferSucessMessage("", vLoctionFilePath, false);
            }
            return false;
        }
        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="LocationDirPath">本地存储目录路径</param>
        /// <param name="ClientFileName">下载文件名称</param>
        /// <returns>成功返回true，反之false</returns>
        public bool FTPDownload(string LocationDirPath, string ClientFileName)
        {
            string ftpServerIP = remoteHost;
            string ftpUserID = remoteUser;
            string ftpPassword = remotePass;
            int ftpPort = remotePort;
            // Declared outside the try so the outer catch can close whatever was opened before the
            // failure.
            Socket clientSocket = null;
            Socket dataSocket = null;
            FileStream fileStream = null;
            try
            {

                clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ftpServerIP), ftpPort);//远程端口号

                try
                {
                    clientSocket.Connect(ep);
                    bool bOpenSucess = this.CreateConnection(clientSocket);
                    if (!bOpenSucess)
                    {
                        //没有正常回应
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    ErrorManagerBox.Show("ECSM0010044E", ex);
                    clientSocket.Close();
                    return false;
                }

                Console.WriteLine("连接到FTP服务器{0}成功！", ftpServerIP);
                SendCommand("USER " + ftpUserID, clientSocket, 331);
                if (SendCommand("PASS " + ftpPassword, clientSocket, 230) < 0)
                {
                    //登录被拒绝
                    clientSocket.Close();
                    return false;
                }
                if (remotingDirpath.Trim() != "")
                {
                    SendCommand("CWD " + remotingDirpath, clientSocket, 250);
                }
                SendCommand("TYPE I", clientSocket, 200);//二进制传输，与上传相同
                dataSocket = this.createDataSocket(clientSocket);

                //下载文件 
                long lTotalBytes = 0;
                // REST 0 asks the server to start the following RETR at byte offset zero, so the
                // whole file is sent; the 350 reply is not checked.
                SendCommand("REST " + lTotalBytes, clientSocket, 350);

                if (SendCommand("RETR " + ClientFileName, clientSocket, 150) < 0)
                {
                    //文件不存在或无权读取
                    dataSocket.Close();
                    clientSocket.Close();
                    return false;
                }
                byte[] bufferByte = new byte[1024];
                int nReadNum = 0;
                int nTotalNum = 0;
                // Combines the directory with the server-side name and normalises it; a name such
                // as ..\x.txt resolves outside the directory and is rejected by IsUnderDirectory.
                string strLoacalFilePath = Path.GetFullPath(Path.Combine(LocationDirPath, ClientFileName));
                if (!IsUnderDirectory(LocationDirPath, strLoacalFilePath))
                {
                    // Lands in the outer catch, which closes the stream and both sockets and
                    // raises a failure event with empty paths.
                    throw new UnauthorizedAccessException("Invalid file name: " + ClientFileName);
                }
                // Deleting first makes FileMode.Append act as a fresh create, so an older copy is
                // replaced rather than extended.
                if (File.Exists(strLoacalFilePath)) File.Delete(strLoacalFilePath);
                fileStream = new FileStream(strLoacalFilePath, FileMode.Append);
                while (true)
                {
                    // Reads until Receive returns 0, which happens when the server closes the data
                    // connection after the last byte; the completion reply on the control
                    // connection is not read before it is closed.
                    nReadNum = dataSocket.Receive(bufferByte, bufferByte.Length, SocketFlags.None);
                    if (nReadNum <= 0) break;
                    fileStream.Write(bufferByte, 0, nReadNum);
                    nTotalNum += nReadNum;
                }
                fileStream.Close();

                if (dataSocket.Connected)
                {
                    dataSocket.Close();
                }
                if (clientSocket.Connected)
                {
                    clientSocket.Close();
                }
                string strFTPPath;
                if (remotingDirpath.Trim() != "")
                {
                    strFTPPath = string.Format("ftp://{0}:{1}/{2}/{3}", remoteHost, remotePort, remotingDirpath, ClientFileName);
                }
                else
                {
                    strFTPPath = string.Format("ftp://{0}:{1}/{2}", remoteHost, remotePort, ClientFileName);
                }
                this.OnTransferSucessMessage(strFTPPath, strLoacalFilePath, true);
                return true;
            }
            catch (Exception ex)
            {
                if (fileStream != null) fileStream.Close();
                if (dataSocket != null) dataSocket.Close();
                if (clientSocket != null) clientSocket.Close();
                ErrorManagerBox.Show("ECSM0010045E", ex);
                this.OnTransferSucessMessage("", "", false);
            }
            return false;
        }
        /// <summary>
        /// 从指定服务器上删除文件
        /// </summary>
        /// <param name="fileName">FTP服务器中的文件</param>
        /// <returns>成功返回true，反之false</returns>
        public bool DeleteFile(string fileName)
        {
            string ftpServerIP = remoteHost;
            string ftpUserID = remoteUser;
            string ftpPassword = remotePass;
            int ftpPort = remotePort;
            try
            {
                Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ftpServerIP), ftpPort);//远程端口号

                try
                {
                    clientSocket.Connect(ep);
                    bool bOpenSucess = this.CreateConnection(clientSocket);
                    if (!bOpenSucess)
                    {
                        //没有正常回应
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    ErrorManagerBox.Show("ECSM0010046E", ex);
                    clientSocket.Close();
                    return false;
                }

                Console.WriteLine("连接到FTP服务器{0}成功！", ftpServerIP);
                SendCommand("USER " + ftpUserID, clientSocket, 331);
                if (SendCommand("PASS " + ftpPassword, clientSocket, 230) < 0)
                {
                    //登录被拒绝
                    clientSocket.Close();
                    return false;
                }
                if (remotingDirpath.Trim() != "")
                    SendCommand("CWD " + remotingDirpath, clientSocket, 250);
                // Success is any 2xx reply; the control socket is closed before the result is
                // checked so both outcomes release it.
                int nDeleReply = SendCommand("DELE " + fileName, clientSocket, 250);
                clientSocket.Close();
                if (nDeleReply < 0)
                {
                    //删除被拒绝
                    return false;
                }
                string strFTPPath;
                if (remotingDirpath.Trim() != "")
                {
                    strFTPPath = string.Format("ftp://{0}:{1}/{2}/{3}", remoteHost, remotePort, remotingDirpath, fileName);
                }
                else
                {
                    strFTPPath = string.Format("ftp://{0}:{1}/{2}", remoteHost, remotePort, fileName);
                }
                // Only builds the local path reported in the success event from LocationDirPath;
                // no local file is touched.
                string strLoacalPath = System.IO.Path.Combine(locationDirPath, fileName);
                this.OnTransferSucessMessage(strFTPPath, strLoacalPath, true);
                return true;
            }
            catch (Exception ex)
            {
                // Unlike the transfers, failures here raise no SuessMessageReceived event.
                ErrorManagerBox.Show("ECSM0010047E", ex);
                return false;
            }
        }
        #endregion


        #region private Method
        /// <summary>
        /// Checks that an already-normalised fullPath lies inside baseDir, with null or empty
        /// meaning the current directory. A separator is appended to the root so a sibling with a
        /// shared prefix does not match: for base C:\dl, C:\dl\a.txt passes while C:\dlx\a.txt and
        /// C:\x.txt fail. Case is ignored.
        /// </summary>
        private static bool IsUnderDirectory(string baseDir, string fullPath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Raises SuessMessageReceived only when a handler is attached; the same event carries both
        /// success and failure, told apart by vSucess.
        /// </summary>
        private void OnTransferSucessMessage(string vRemotingfilepath, string vlocationfilepath, bool vSucess)
        {
            if (SuessMessageReceived != null)
            {
                SuessMessageReceived(this, new TranferSuessEventArgs(vRemotingfilepath, vlocationfilepath, vSucess));
            }
        }

        #endregion

        #region ftp制限
        /// <summary>
        /// Reads the greeting sent after the TCP connect; anything other than 220 closes the socket
        /// and returns false. A reply shorter than three characters or with a non-numeric code
        /// throws to the caller.
        /// </summary>
        private bool CreateConnection(Socket clientSocket)
        {
            string strMsg = "";//回应消息 
            strMsg = reply(clientSocket);
            int nReplyCode = Convert.ToInt32(strMsg.Substring(0, 3));
            //正常连接消息为220            
            if (nReplyCode != 220)
            {
                clientSocket.Close();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Collects one server reply by reading 2048-byte blocks until a read returns fewer bytes
        /// than the buffer, so a read of exactly 2048 bytes triggers another blocking read. A
        /// closed connection returns 0 bytes and ends the loop. The text is decoded with the system
        /// default encoding.
        /// </summary>
        private string reply(Socket clientSocket)
        {
            string strMsg = "";
            //命令回应消息 
            int bytes = 2048;
            byte[] buf = new byte[bytes];
            Encoding MyEncoding = Encoding.Default;
            while (true)
            {
                int n = clientSocket.Receive(buf, buf.Length, SocketFlags.None);
                strMsg += MyEncoding.GetString(buf, 0, n);
                if (n < buf.Length)
                {
                    break;
                }
            }
            return strMsg;
        }
        /// <summary>
        /// Sends the command with CRLF appended, encoded with code page 936, then reads its reply.
        /// Only the first digit is compared with expectedReplyCode: for expected 250, a 257 reply
        /// also passes while 550 returns -1. A matching 213 reply returns the number after the
        /// code, e.g. "213 4096" gives 4096; other matches return 0.
        /// </summary>
        private int SendCommand(string usercommand, Socket clientSocket, int expectedReplyCode)
        {
            string strMsg = "";
            byte[] bCmd = Encoding.GetEncoding(936).GetBytes((usercommand + "\r\n").ToCharArray());//转换命令为ANSI格式字节 
            //Send data        
            clientSocket.Send(bCmd, bCmd.Length, SocketFlags.None);
            strMsg = reply(clientSocket);
            //回应码首位（回应类别）不同为失败，返回-1；如传输开始回应125与150同类
            if (strMsg.Substring(0, 1) != expectedReplyCode.ToString().Substring(0, 1))
            {
                return -1;
            }
            else
            {
                try
                {
                    if (Convert.ToInt32(strMsg.Substring(0, 3)) == 213)
                    {
                        //返回文件大小
                        return Convert.ToInt32(strMsg.Substring(4, strMsg.Length - 4));
                    }
                }
                catch (Exception ex)
                {
                    ErrorManagerBox.Show("ECSM0010048E", ex);

                    Console.WriteLine(ex);
                    return 0;
                }
                return 0;
            }
        }
        private Socket createDataSocket(Socket clientSocket)
        {
            string strMsg = "";
            string usercommand = "PASV";

            // PASV is encoded with the default encoding and must get 227; any other code closes
            // the control socket and returns null, so the caller gets no data socket.
            byte[] bCmd = Encoding.Default.GetBytes((usercommand + "\r\n").ToCharArray());//转换命令为ANSI格式字节 

            //Send data        
            clientSocket.Send(bCmd, bCmd.Length, SocketFlags.None);
            strMsg = reply(clientSocket);
            //回应227 Entering Passive Mode (h1,h2,h3,h4,p1,p2).
            if (Convert.ToInt32(strMsg.Substring(0, 3)) != 227)
            {
                clientSocket.Close();
                return null;
            }
            // Takes the text between the parentheses, e.g. 192,168,1,5,19,137, to split into six
            // numbers.
            int istart = strMsg.IndexOf("(");
            int iend = strMsg.IndexOf(")");
            string addressText = strMsg.Substring(istart + 1, iend - istart - 1);
            int[] parts = new int[6];

            int len = addressText.Length;
            int partCount = 0;
            string digits = "";
            // Characters other than digits are skipped; a number is stored at each comma and at
            // the last character, so the final part is captured without a trailing comma.
            for (int i = 0; i < len && partCount <= 6; i++)
            {
                char ch = char.Parse(addressText.Substring(i, 1));
                if (char.IsDigit(ch))
                    digits = digits + ch;
                if (ch == ',' || i + 1 == len)
                {
                    try
                    {
                        parts[partCount++] = int.Parse(digits);
                        digits = "";
                    }
                    catch (Exception ex)
                    {
                        ErrorManagerBox.Show("ECSM0010049E", ex);

                    }
                }
            }
            string ipAddress = parts[0] + "." + parts[1] + "." + parts[2] + "." + parts[3];
            // The port is p1*256+p2: for 19,137 this gives 4864+137 = 5001.
            int port = (parts[4] << 8) + parts[5];

            Socket dataSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // The data address comes from the PASV reply itself, not from the control connection's
            // endpoint.
            IPEndPoint ep = new IPEndPoint(Dns.Resolve(ipAddress).AddressList[0], port);//远程端口号
            try
            {
                dataSocket.Connect(ep);
            }
            catch (Exception ex)
            {
                ErrorManagerBox.Show("ECSM0010049E", ex);
                //与PASV失败相同，关闭连接并返回null
                dataSocket.Close();
                clientSocket.Close();
                return null;
            }
            return dataSocket;
        }
        #endregion
    }


}
