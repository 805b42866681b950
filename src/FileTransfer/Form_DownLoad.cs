/*
 * Shows an incoming file message (sender, time, recipients and body), lists its remote files, and
 * on "receive" downloads each file over an FtpConnection into a chosen folder. Init fills the
 * labels, inserts one FileControl per remote path and subscribes to the connection's result event.
 * Receiving runs button_Send_Click, then Accepent, then RecovedFiles, whose per-file results come
 * back through OnSuessMessageReceived into the shared LoacationFileDictionary and
 * DownFileErrorList. Afterwards the updated message is raised through MessageRecived and the list
 * is redrawn with local paths. Double-clicking a received file opens it with Process.Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ExRichTextBox;
using MessageManager;

namespace FileTransfer
{
    public partial class Form_DownLoad : Form
    {
        /// <summary>
        /// Names of files whose download reported failure; Accepent creates it before any download
        /// because OnSuessMessageReceived adds to it.
        /// </summary>
        private ArrayList DownFileErrorList;

        /// <summary>
        /// 数据传输使用的FTP连接
        /// </summary>
        private FtpConnection vFtpConnection;
        /// <summary>
        /// The message being received; RecovedFiles writes the local path map, end time and IsSend
        /// onto this object before raising MessageRecived.
        /// </summary>
        private ObjectClassEx vObjectClassEx;
        /// <summary>
        /// Maps each remote path to its local path; seeded remote-to-remote, so a file with no
        /// success report keeps its remote path, which RefreshInsertControl then treats as still
        /// remote.
        /// </summary>
        private Dictionary<String, String> LoacationFileDictionary;
        /// <summary>
        /// Key to remote path, taken from the message; GetLocationFileDictionary reuses these keys,
        /// so both maps line up key for key.
        /// </summary>
        private Dictionary<int, String> RemotingFileDictionary;
        /// <summary>
        /// 文件保存路径
        /// </summary>
        private String vLocationDirPath;

        /// <summary>
        /// Raised once per receive, carrying the updated message object.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageRecived;

        private delegate void AccpentDelegate(ExRichTextBox.ExRichTextBox ExRichTextBox);

        private delegate void UpdateUI(ProcessinfoEx vProcessinfoExInformation);

        public Form_DownLoad(ObjectClassEx vObjectClassEx,FTPServerParmsgEx vFTPServerParmsgEx)
        {
            InitializeComponent();

            // Init reads the parameter, not the field, so assigning the field afterwards is
            // enough.
            this.Init(vObjectClassEx, vFTPServerParmsgEx);

            this.vObjectClassEx = vObjectClassEx;
        }
        private void Init(ObjectClassEx vObjectClassEx, FTPServerParmsgEx vFTPServerParmsgEx)
        {
            label_SendMessageUserText.Text = vObjectClassEx.MessageSendUserName;
            label_SendMessageTimeText.Text = vObjectClassEx.MessageSendDateTime;
            label_RecoviedMessageUsersText.Text = vObjectClassEx.MessageUsers;
            exRichTextBox_MessageText.AppendText(vObjectClassEx.MessageBody);

            RemotingFileDictionary = vObjectClassEx.RemotingFileControlDictionary;
            InsertControl(exRichTextBox_FileControls, RemotingFileDictionary);

            vLocationDirPath = vObjectClassEx.LocationDirPath;

            vFtpConnection = new FtpConnection(vFTPServerParmsgEx);
            // Subscribed before any download so that every result reaches the shared maps.
            vFtpConnection.SuessMessageReceived += new System.EventHandler
                <TranferSuessEventArgs>(OnSuessMessageReceived);
        }

        private void InsertControl(ExRichTextBox.ExRichTextBox exRichTextBox_FileControls, Dictionary<int, String> vRemotingFilePathDictionary)
        {
            // Every entry is marked remote (true), so ProcessStart will not try to open it before
            // it is received.
            foreach (KeyValuePair<int, String> kvpFilePath in vRemotingFilePathDictionary)
            {
                FileObjectEx ffObjEx = new FileObjectEx(kvpFilePath.Value, true);
                FileControl fileControl = new FileControl(ffObjEx);
                exRichTextBox_FileControls.InsertControl(fileControl);
            }
        }

        /// <summary>
        /// The RemotingFileDictionary lookup needs each key to exist there, which holds because
        /// GetLocationFileDictionary builds this map from the same keys.
        /// </summary>
        private void RefreshInsertControl(ExRichTextBox.ExRichTextBox exRichTextBox_FileControls, Dictionary<int, String> vLocalFilePathDictionary)
        {
            // Clears the remote entries so the list is not shown twice.
            exRichTextBox_FileControls.Clear();

            foreach (KeyValuePair<int, String> kvpFilePath in vLocalFilePathDictionary)
            {
                // false marks a received local file, which ProcessStart is allowed to open; a file that
                // failed keeps its remote path and stays marked remote (true), as in InsertControl.
                FileObjectEx ffObjEx = new FileObjectEx(kvpFilePath.Value, kvpFilePath.Value == RemotingFileDictionary[kvpFilePath.Key]);
                FileControl fileControl = new FileControl(ffObjEx);
                exRichTextBox_FileControls.InsertControl(fileControl);
            }
        }

        private void OnMessageReceied(ObjectClassEx vObjectClassEx)
        {
            if (null != MessageRecived)
                MessageRecived(this, new MessageEventArgs(vObjectClassEx));
        }

        private void button_Send_Click(object sender, EventArgs e)
        {
            statusStrip_Status.Visible = true;
            this.button_Send.Enabled = false;
            button_SelectSavePath.Enabled = false;

            // Invoke from the UI thread runs Accepent synchronously, so the hiding steps below
            // happen only after every download has finished.
            this.Invoke(new AccpentDelegate(Accepent), exRichTextBox_FileControls);

            // Hiding the receive and path buttons leaves receiving as a one-time action for this
            // form.
            button_Send.Visible = false;
            button_SelectSavePath.Visible = false;
            statusStrip_Status.Visible = false;

            label_FileSavePath.Text = vLocationDirPath;
            label_FileSavePath.Visible = true;
        }

        private void Accepent(ExRichTextBox.ExRichTextBox exRichTextBox_FileControls)
        {
            DownFileErrorList = new ArrayList();

            RecovedFiles(exRichTextBox_FileControls, RemotingFileDictionary, vLocationDirPath);

            // Uses the map RecovedFiles just stored on vObjectClassEx.
            RefreshInsertControl(exRichTextBox_FileControls, vObjectClassEx.LocationFileControlDictionary);
        }

        private void button_Canel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 接收文件
        /// </summary>
        /// <param name="RTBSendFileControl">发送文件</param>
        private void RecovedFiles(ExRichTextBox.ExRichTextBox RTBSendFileControl
            , Dictionary<int, String> RemotingFileDictionary, String vLocalDirPath)
        {
            // i is the 1-based number of files handled; with 3 files the progress calls pass i =
            // 1, 2, 3 alongside the count 3.
            int InputNmber = RemotingFileDictionary.Count;
            int i = 1;

            LoacationFileDictionary = new Dictionary<String, String>();
            foreach (KeyValuePair<int, String> kvp_Remoting in RemotingFileDictionary)
            {
                // Two keys with the same remote path share one entry; the guard avoids the
                // ArgumentException a second Add would throw.
                if (!LoacationFileDictionary.ContainsKey(kvp_Remoting.Value))
                {
                    LoacationFileDictionary.Add(kvp_Remoting.Value, kvp_Remoting.Value);
                }
                //调用文件传输
                vFtpConnection.DownLoadFile(kvp_Remoting.Value, vLocalDirPath);
                //进度条发生改变
                ProcessChange(new ProcessinfoEx(InputNmber, i, 1));

                i++;
            }

            // Built only after the loop, once every result has been recorded.
            vObjectClassEx.LocationFileControlDictionary = GetLocationFileDictionary();
            vObjectClassEx.MessageEndDateTime =
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            vObjectClassEx.IsSend = true;

            this.OnMessageReceied(vObjectClassEx);

            // Failed names are joined with commas, e.g. a.txt and b.txt give "a.txt,b.txt".
            if (0 == DownFileErrorList.Count) MessageBox.Show("接收文件完成");
            else
            {
                String DownErroeFileName = "";
                foreach (Object fileName in DownFileErrorList)
                {
                    if ("" != DownErroeFileName) DownErroeFileName += "," + fileName.ToString();
                    else DownErroeFileName = fileName.ToString();
                }
                MessageBox.Show(String.Format("接收以下文件【{0}】失败", DownErroeFileName));
            }
        }

        /// <summary>
        /// A success updates only paths seeded by RecovedFiles; a failure records just the file
        /// name, not its full remote path.
        /// </summary>
        private void OnSuessMessageReceived(object sender, TranferSuessEventArgs e)
        {
            if (e.Sucess)
            {
                if (LoacationFileDictionary.ContainsKey(e.RemotingFilePath))
                {
                    LoacationFileDictionary[e.RemotingFilePath] = e.LocationFilePath;
                }
            }
            else DownFileErrorList.Add(Path.GetFileName(e.RemotingFilePath));
        }

        private Dictionary<int, String> GetLocationFileDictionary()
        {
            Dictionary<int, String> retKvpFilePath = new Dictionary<int, String>();
            foreach (KeyValuePair<int, String> kvpFilePath in RemotingFileDictionary)
            {

                // The indexer cannot miss, because RecovedFiles seeded every remote path; keys
                // with the same remote path get the same local path.
                retKvpFilePath.Add(kvpFilePath.Key, LoacationFileDictionary[kvpFilePath.Value]);
            }
            return retKvpFilePath;
        }
        /// <summary>
        /// 更改进度
        /// </summary>
        /// <param name="vProcessinfoExInformation"></param>
        private void ProcessChange(ProcessinfoEx vProcessinfoExInformation)
        {
            // Marshals the update onto the UI thread through Invoke.
            this.Invoke(new UpdateUI(RefreshProcess), vProcessinfoExInformation);
        }

        /// <summary>
        /// 刷新进度
        /// </summary>
        /// <param name="vProcessinfoExInformation"></param>
        private void RefreshProcess(ProcessinfoEx vProcessinfoExInformation)
        {
            // Maximum is set before Value so that Value (at most the file count) stays inside the
            // bar's range.
            toolStripProgressBar_Value.Maximum = vProcessinfoExInformation.MaxValue;
            toolStripProgressBar_Value.Step = vProcessinfoExInformation.Step;
            toolStripProgressBar_Value.Value = vProcessinfoExInformation.Value;
        }

        /// <summary>
        /// 选择保存路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_SelectSavePath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            // Cancelling keeps the previous path, which starts as the message's LocationDirPath.
            if (DialogResult.OK == folderDialog.ShowDialog())
            {
                vLocationDirPath = folderDialog.SelectedPath;
            }
        }

        #region ProcessStart
        /// <summary>
        /// 找到选中位置对应的控件
        /// </summary>
        /// <param name="rtbox_SendMessage"></param>
        /// <returns></returns>
        private Control FindControl(ExRichTextBox.ExRichTextBox rtbox_SendMessage)
        {
            System.Windows.Forms.Control selectColl = null;
            // Returns null unless the selection is an embedded object, which makes ProcessStart do
            // nothing.
            if (rtbox_SendMessage.SelectionType == System.Windows.Forms.RichTextBoxSelectionTypes.Object)
            {
                selectColl = rtbox_SendMessage.SelectionControl(rtbox_SendMessage.SelectionStart);
            }
            return selectColl;
        }

        /// <summary>
        /// 启动文件处理程序
        /// <param name="vExRichTextBox">文件显示框</param>
        /// </summary>
        private void ProcessStart(ExRichTextBox.ExRichTextBox vExRichTextBox)
        {
            try
            {
                System.Windows.Forms.Control selectColl = FindControl(vExRichTextBox);
                ExRichTextBox.FileObjectEx vFileObjectEx;
                if (null != selectColl)
                {
                    if ((selectColl as ExRichTextBox.FileControl).Tag is ExRichTextBox.FileObjectEx)
                    {
                        vFileObjectEx = (selectColl as ExRichTextBox.FileControl).Tag as ExRichTextBox.FileObjectEx;
                        // Only entries marked local by RefreshInsertControl are opened, using the
                        // file's shell association.
                        if (!vFileObjectEx.IsRemotingFile)
                            Process.Start(vFileObjectEx.FilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while resolving or opening the file is reported here instead of
                // propagating out of the double-click handler.
                ErrorManagerBox.Show("ECSM0010050E", ex);
            }
        }
        #endregion
        #region EventHandler
        /// <summary>
        /// Double-clicking an entry in the file list opens it if it has been received.
        /// </summary>
        private void exRichTextBox_FileControls_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.ProcessStart(exRichTextBox_FileControls);
        }
        #endregion
    }
}
