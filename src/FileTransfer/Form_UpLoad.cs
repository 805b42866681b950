/*
 * Lets the user embed local files as controls in a rich text box, uploads each of them through an
 * FtpConnection when Send is clicked, and passes the filled message object to subscribers of
 * MessageRecived. Init fills the sender, time and recipient labels and subscribes to the
 * connection's completion event. SendFiles walks the embedded controls by position, calls Upload
 * for each file and advances the progress bar. OnSuessMessageReceived writes each remote path into
 * RemotingFileDictionary by local path and records failures; GetRemotingFileDictionary then
 * re-keys those paths by control position, so only completions already received by then are
 * reflected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
namespace FileTransfer
{
    //文件上传窗口
    public partial class Form_UpLoad : Form
    {
        #region 相关变量

        /// <summary>
        /// Matches the SendFiles signature so the send can be run through Control.Invoke.
        /// </summary>
        private delegate void AccpentDelegate(ExRichTextBox.ExRichTextBox ExRichTextBox, ExRichTextBox.ExRichTextBox ExRichTextBox1);
        /// <summary>
        /// Matches the RefreshProcess signature so progress updates can be marshalled with Invoke.
        /// </summary>
        private delegate void UpdateUI(ProcessinfoEx vProcessinfoExInformation);

        private FtpConnection vFtpConnection;
        private ObjectClassEx vObjectClassEx;//信息对象
        /// <summary>
        /// Holds file names only, not full paths, of uploads reported as failed; SendFiles
        /// recreates it on each send.
        /// </summary>
        ArrayList UpLoadFileErrorList;//记录添加失败文件

        //位置、本地文件路径
        private Dictionary<int, string> LoacationFileDictionary;
        //本地文件路径、远程文件路径
        private Dictionary<string, string> RemotingFileDictionary;
        #endregion

        //信息接收事件
        public event EventHandler<MessageEventArgs> MessageRecived = delegate { };

        //重载构造函数
        public Form_UpLoad(ObjectClassEx vObjectClassEx, FTPServerParmsgEx vFTPServerParmsgEx)
        {
            // Must run before Init, because Init writes into the label controls created here.
            InitializeComponent();

            //初始化窗口
            Init(vObjectClassEx, vFTPServerParmsgEx);

            //初始化相关变量
            this.vObjectClassEx = vObjectClassEx;
        }

        /// <summary>
        /// 初始化窗口
        /// </summary>
        /// <param name="vObjectClassEx">信息</param>
        /// <param name="vFTPServerParmsgEx">FTP服务器信息</param>
        private void Init(ObjectClassEx vObjectClassEx, FTPServerParmsgEx vFTPServerParmsgEx)
        {
            //信息基本信息
            label_SendMessageUserText.Text = vObjectClassEx.MessageSendUserName;
            label_SendMessageTimeText.Text = vObjectClassEx.MessageSendDateTime;
            label_RecoviedMessageUsersText.Text = vObjectClassEx.MessageUsers;

            //fpt连接
            vFtpConnection = new FtpConnection(vFTPServerParmsgEx);

            //文件发送成功事件
            this.vFtpConnection.SuessMessageReceived += new EventHandler<TranferSuessEventArgs>(OnSuessMessageReceived);
        }

        /// <summary>
        /// 触发发送消息事件
        /// </summary>
        /// <param name="vObjectClassEx">通讯对象</param>

        private void OnMessageReceied(ObjectClassEx vObjectClassEx)
        {
            // MessageRecived starts with an empty delegate, so raising it needs no null check even
            // when nothing has subscribed.
            this.MessageRecived(this, new MessageEventArgs(vObjectClassEx));//触发事件
        }
 
        /// <summary>
        /// 取消按钮事件
        /// </summary>
        /// <param name="sender">事件触发对象</param>
        /// <param name="e">触发事件参数</param>
        private void button_Canel_Click(object sender, EventArgs e)
        {
            this.Close();
        }



        //发送文件
        private void SendFiles(ExRichTextBox.ExRichTextBox RTBSendFileControl, ExRichTextBox.ExRichTextBox RTBSendMessageBody)
        {
            // A fresh list keeps failures from an earlier send out of this send's report.
            UpLoadFileErrorList=new ArrayList();

            // With no inserted controls nothing is uploaded, no event is raised and no message box
            // appears, but the button handler still closes the form.
            if (RTBSendFileControl.InsertControlDictionaryPastion != null && RTBSendFileControl.InsertControlDictionaryPastion.Count > 0)
            {
                //确定远存文件字典
                RemotingFileDictionary = new Dictionary<string, string>();

                //初始化文件控件位置转换为本地文件路径集合
                LoacationFileDictionary = new Dictionary<int, string>();

                //初始化字典
                int count = RTBSendFileControl.InsertControlDictionaryPastion.Count;
                // The index starts at 1, so with three files the bar moves through 1/3, 2/3 and
                // 3/3.
                int index=1;

                foreach (var vVariable in RTBSendFileControl.InsertControlDictionaryPastion)
                {
                    // Controls whose Tag is not a FileObjectEx are skipped and appear in neither
                    // dictionary.
                    if (vVariable.Value.Tag is ExRichTextBox.FileObjectEx)
                    {
                        ExRichTextBox.FileObjectEx vFileObjectEx = vVariable.Value.Tag as ExRichTextBox.FileObjectEx;

                        string localFilePath=vFileObjectEx.FilePath;

                        // Keys are control positions taken from the source dictionary, so they
                        // cannot collide here.
                        LoacationFileDictionary.Add(vVariable.Key, localFilePath);

                        // The same file inserted at two positions shares one remote-path slot,
                        // while Upload is still called once per position.
                        if(!RemotingFileDictionary.ContainsKey(localFilePath))
                           RemotingFileDictionary.Add(localFilePath, "");//追加FTP文件路径为空


                        //发送本地文件至远端FTP服务器
                        vFtpConnection.Upload(localFilePath);

                        //进度条改写
                        this.ProcessChange(new ProcessinfoEx(count, index, 1));
                        index++;
                    }
                }

                //发送位置与位置本地
                vObjectClassEx.LocationFileControlDictionary = LoacationFileDictionary;

                //发送数据内容
                vObjectClassEx.RemotingFileControlDictionary = GetRemotingFileDictionary();                
           
                // Stored as 24-hour text with seconds precision.
                vObjectClassEx.MessageEndDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // Only plain Text is taken, so any rich formatting in the message box is dropped.
                vObjectClassEx.MessageBody = RTBSendMessageBody.Text;

                //触动收到信息
                OnMessageReceied(vObjectClassEx);

                // Counts only the failures reported through the completion event before this
                // point.
                if (UpLoadFileErrorList.Count == 0)
                    MessageBox.Show("发送文件完成");
                else
                {
                    // Joins names with commas, e.g. a.txt and b.doc become "a.txt,b.doc".
                    string failedFileNames="";
                    foreach (var item in UpLoadFileErrorList)
                    {
                        if (failedFileNames != "")
                            failedFileNames = failedFileNames + "," + item.ToString();
                        else
                            failedFileNames = item.ToString();
                    }

                    //发送失败的文件名
                    MessageBox.Show(string.Format("发送以下文件【{0}】失败", failedFileNames));
                }
            }
        }

        //按控件位置取得远端文件路径
        private Dictionary<int, string> GetRemotingFileDictionary()
        {
            // Maps each control position to the remote path of its file, so the receiver can place
            // each remote file where its control sat. Every local path was added to
            // RemotingFileDictionary in SendFiles, so the indexer lookup finds an entry.
            Dictionary<int, string> remotingFileDictionary = new Dictionary<int, string>();

            foreach (var item in LoacationFileDictionary)
            {
                remotingFileDictionary.Add(item.Key, RemotingFileDictionary[item.Value]);
            }

            return remotingFileDictionary;
        }

        //事件监视返回值
        private void OnSuessMessageReceived(object sender, TranferSuessEventArgs e)
        {
            // Ignores completions for paths that were not registered during this send.
            if (RemotingFileDictionary.ContainsKey(e.LocationFilePath))
            {
                RemotingFileDictionary[e.LocationFilePath] = e.RemotingFilePath;
                
            }

            // The remote path is stored above even when the transfer is reported as failed.
            if (!e.Sucess)
            {
                this.UpLoadFileErrorList.Add(Path.GetFileName(e.LocationFilePath));
            }
        }

        /// <summary>
        /// 进度条更改
        /// </summary>
        /// <param name="vProcessinfoExInformation">进度条位置信息</param>
        private void ProcessChange(ProcessinfoEx vProcessinfoExInformation)
        {
            object[] args=new object[1];
            args[0]=vProcessinfoExInformation;

            UpdateUI vUpdateUI = new UpdateUI(RefreshProcess);
            // Invoke runs RefreshProcess on the UI thread, and runs it synchronously when the
            // caller is already on that thread.
            this.Invoke(vUpdateUI,args);
        }

        //刷新进度条
        private void RefreshProcess(ProcessinfoEx vProcessinfoExInformation)
        {
            // Maximum is set before Value so that the new Value is checked against the new range
            // rather than the old one.
            this.toolStripProgressBar_Value.Maximum = vProcessinfoExInformation.MaxValue;
            this.toolStripProgressBar_Value.Step = vProcessinfoExInformation.Step;
            this.toolStripProgressBar_Value.Value = vProcessinfoExInformation.Value;
        }

        /// <summary>
        /// 发送按钮
        /// </summary>
        /// <param name="sender">事件触发对话</param>
        /// <param name="e">触发事件参数</param>
        private void button_Accpent_Click(object sender, EventArgs e)
        {
            // The designer hides the status strip, so progress becomes visible only once sending
            // starts.
            this.statusStrip_Status.Visible = true;

            object[] args=new object[2];
            args[0]=exRichTextBox_FileControls;
            args[1] = exRichTextBox_MessageText;

            AccpentDelegate cb = new AccpentDelegate(SendFiles);
            // Called from the UI thread, Invoke runs SendFiles synchronously, so the form closes
            // only after every Upload call has returned and the result message box has been
            // dismissed.
            this.Invoke(cb, args);

            this.Close();
        }

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="sender">选择按钮</param>
        /// <param name="e">触发文件参数</param>
        private void button_SelectFiles_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // Several files can be picked at once; cancelling leaves the file box unchanged.
            dialog.Multiselect = true;

            //选择多个文件
            if (DialogResult.OK == dialog.ShowDialog())
            {
                string[] filesPath = dialog.FileNames;

                foreach (var item in filesPath)
                {
                    // The false flag marks the file as local, which lets ProcessStart open it on
                    // double-click.
                    ExRichTextBox.FileObjectEx fileitem = new ExRichTextBox.FileObjectEx(item, false);//文件对象

                    ExRichTextBox.FileControl vFileControls = new ExRichTextBox.FileControl(fileitem);//文件控件

                    this.exRichTextBox_FileControls.InsertControl(vFileControls);     //插入文件到RTB中                      
                }
            }
            dialog.Dispose();
        }

        //打开单个文件
        private void exRichTextBox_FileControls_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Opens whichever embedded file control is currently selected.
            this.ProcessStart(exRichTextBox_FileControls);
        }

        //查找文件控件
        private Control FindControl(ExRichTextBox.ExRichTextBox rtbox_SendMessage)
        {
            Control result = null;

            // Only an embedded object selection yields a control; plain text selection returns
            // null.
            if (rtbox_SendMessage.SelectionType == RichTextBoxSelectionTypes.Object)
            {

                result = rtbox_SendMessage.SelectionControl(rtbox_SendMessage.SelectionStart);

            }

            return result;
        }

        /// <summary>
        /// 打开文件处理
        /// </summary>
        /// <param name="vExRichTextBox">文件控件RTB</param>
        private void ProcessStart(ExRichTextBox.ExRichTextBox vExRichTextBox)
        {
            try
            {
                Control currentControl = this.FindControl(vExRichTextBox);    //获取当前文件对象

                // Any exception in this block, including one from opening the file, is handled by
                // the catch below.
                if (currentControl != null && (currentControl as ExRichTextBox.FileControl).Tag is ExRichTextBox.FileObjectEx)
                {
                    ExRichTextBox.FileObjectEx vFileObject = (currentControl as ExRichTextBox.FileControl).Tag as ExRichTextBox.FileObjectEx;

                    // Files flagged as remote are not opened from this window.
                    if (!vFileObject.IsRemotingFile)
                        Process.Start(vFileObject.FilePath);
                }
            }
            catch (Exception er)
            {
                MessageManager.ErrorManagerBox.Show("ECSM0010051E", er);
            }
        }
    }
}
