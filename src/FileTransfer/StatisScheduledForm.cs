/*
 * Shows the details of a scheduled message and downloads its attached files over FTP. The
 * constructor fills the labels from the message object and subscribes to the connection's
 * transfer-result event. A download run goes from Accepent through RecovedFiles. The event handler
 * records a local path or an error for each file. The run then rebuilds the path map, redraws the
 * file controls as local files and raises MessageRecived with the updated message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using ExRichTextBox;
using MessageManager;
using DevExpress.XtraEditors;

namespace FileTransfer
{
    public partial class StatisScheduledForm : Form
    {
        /// <summary>
        /// Names of files whose transfer reported failure; Accepent creates a new list for each
        /// run, and the summary message box joins the names with commas.
        /// </summary>
        private ArrayList DownFileErrorList;
        FtpConnection  vFtpConnection;
        ObjectClassEx vObjectClassEx;
        private string vLocationDirPath;
        /// <summary>
        /// Maps each remote path to its local path. Entries start as the remote path itself and are
        /// overwritten only when a success event arrives for that path.
        /// </summary>
        private Dictionary<string, string> LoacationFileDictionary;
        #region Events

        /// <summary>
        /// Raised once at the end of each download run, carrying the message object with its local
        /// paths, end time and IsSend flag updated.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageRecived;

        #endregion
        /// <summary>
        /// Init reads only its parameters, so the field is assigned afterwards; Accepent,
        /// RecovedFiles and GetLocationFileDictionary all read it.
        /// </summary>
        public StatisScheduledForm(ObjectClassEx vObjectClassEx,FTPServerParmsgEx vFTPServerParmsgEx)
        {
            InitializeComponent();
            Init(vObjectClassEx,vFTPServerParmsgEx);
            this.vObjectClassEx = vObjectClassEx;
        }

        private void Init(ObjectClassEx vObjectClassEx,FTPServerParmsgEx vFTPServerParmsgEx)
        {
            try
            {
                label_SendMessageUserText.Text = vObjectClassEx.MessageSendUserName;
                label_SendMessageTimeText.Text = vObjectClassEx.MessageSendDateTime;
                label_RecoviedMessageUsersText.Text = vObjectClassEx.MessageUsers;
                exRichTextBox_MessageText.AppendText(vObjectClassEx.MessageBody);
                vLocationDirPath = vObjectClassEx.LocationDirPath;
                vFtpConnection = new FtpConnection(vFTPServerParmsgEx);
                // Transfer outcomes come back only through this event, so without the subscription
                // no local path or error would ever be recorded.
                vFtpConnection.SuessMessageReceived += new System.EventHandler<TranferSuessEventArgs>(OnSuessMessageReceived);

            }
            catch (Exception)
            {
                throw;
            }
        }
        private bool reminded = false;

        /// <summary>
        /// Builds one FileControl per remote path, with the flag set to true so the control is
        /// marked as a remote file.
        /// </summary>
        private void InsertControl(ExRichTextBox.ExRichTextBox exRichTextBox_FileControls, Dictionary<int, string> vRemotingFilePathDictionary)
        {
            foreach (KeyValuePair<int, string> item in vRemotingFilePathDictionary)
            {
                FileObjectEx vFileObjectEx = new FileObjectEx(item.Value, true);
                FileControl nFileControl = new FileControl(vFileObjectEx);
                exRichTextBox_FileControls.InsertControl(nFileControl);
            }
        }
        private void RefreshInsertControl(ExRichTextBox.ExRichTextBox exRichTextBox_FileControls, Dictionary<int, string> vLocalFilePathDictionary)
        {
            // The box is cleared first so the remote-file controls are replaced, not joined, by
            // the local ones.
            exRichTextBox_FileControls.Clear();
            foreach (KeyValuePair<int, string> item in vLocalFilePathDictionary)
            {
                FileObjectEx vFileObjectEx = new FileObjectEx(item.Value, false);
                FileControl nFileControl = new FileControl(vFileObjectEx);
                exRichTextBox_FileControls.InsertControl(nFileControl);
            }
        }
        private void OnMessageReceied(ObjectClassEx vObjectClassEx)
        {
            if (MessageRecived != null)
                MessageRecived(this, new MessageEventArgs(vObjectClassEx));

        }
        /// <summary>
        /// 接受文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Send_Click(object sender, EventArgs e)
        {
            // The strip is visible only while Accepent runs, because Invoke waits for the call to
            // return before the strip is hidden again.
            statusStrip_Status.Visible = true;
            AccpentDelegate vAccpentDelegate = new AccpentDelegate(Accepent);
            object[] myArray = new object[1];
            myArray[0] = exRichTextBox_MessageText;
            this.Invoke(vAccpentDelegate, myArray);
            statusStrip_Status.Visible = false;
        }
        private void Accepent(ExRichTextBox.ExRichTextBox exRichTextBox_FileControls)
        { 
            DownFileErrorList = new ArrayList();
            RecovedFiles(exRichTextBox_FileControls, vObjectClassEx.RemotingFileControlDictionary, vLocationDirPath);
            // Must run after RecovedFiles, which is where LocationFileControlDictionary is filled
            // with the downloaded paths.
            RefreshInsertControl(exRichTextBox_FileControls, vObjectClassEx.LocationFileControlDictionary);

        }
        private void button_Canel_Click(object sender, EventArgs e)
        {
            Close();
        }
        delegate void AccpentDelegate(ExRichTextBox.ExRichTextBox ExRichTextBox);
        private void RecovedFiles(ExRichTextBox.ExRichTextBox RTBSendFileControl, Dictionary<int, string> RemotingFileDictionary, string vLocalDirPath)
        {

            int filecount = RemotingFileDictionary.Count;
            int fileIndex = 1;
            LoacationFileDictionary = new Dictionary<string, string>();
            foreach (KeyValuePair<int, string> item in RemotingFileDictionary)
            {
                //从服务器下载文件
                if (!LoacationFileDictionary.ContainsKey(item.Value))
                {
                    LoacationFileDictionary.Add(item.Value, item.Value);
                }
                vFtpConnection.DownLoadFile(item.Value, vLocalDirPath);
                // fileIndex is 1-based and reaches filecount on the last file. For 3 files it
                // reports 1/3, 2/3, then 3/3.
                ProcessChange(new ProcessinfoEx(filecount, fileIndex, 1));
                fileIndex++;
            }
            // Any file that reported no success by this point keeps its remote path as the value
            // in the result.
            vObjectClassEx.LocationFileControlDictionary=GetLocationFileDictionary();
            vObjectClassEx.MessageEndDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            vObjectClassEx.IsSend = true;
            this.OnMessageReceied(vObjectClassEx);
            if (DownFileErrorList.Count==0)
                MessageBox.Show("接收文件完成");
            else
            {
                // For failed files a.txt and b.doc the loop builds "a.txt,b.doc".
                string fileDownErrorString="";
                foreach (var item in DownFileErrorList)
                {
                    if (fileDownErrorString != "")
                        fileDownErrorString = fileDownErrorString + "," + item.ToString();
                    else
                        fileDownErrorString = item.ToString();
                }
                MessageBox.Show(string.Format("接收以下文件【{0}】失败",fileDownErrorString));
            }
        }

        /// <summary>
        /// Relies on Accepent and RecovedFiles having created DownFileErrorList and
        /// LoacationFileDictionary. A success for a path not in the map is ignored, and a failure
        /// stores only the file name, not the full remote path.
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
            else 
            {
                DownFileErrorList.Add( System.IO.Path.GetFileName(e.RemotingFilePath));
            }
        }

        private Dictionary<int, string> GetLocationFileDictionary()
        {
            Dictionary<int, string> LocationFileDictionary = new Dictionary<int, string>();
            foreach (KeyValuePair<int, string> item in vObjectClassEx.RemotingFileControlDictionary)
                LocationFileDictionary.Add(item.Key, LoacationFileDictionary[item.Value]);
            return LocationFileDictionary;
        }

        private void ProcessChange(ProcessinfoEx vProcessinfoExInformation)
        {
            object[] myArray = new object[1];
            myArray[0] = vProcessinfoExInformation;
            UpdateUI dg = new UpdateUI(RefreshProcess);
            // Invoke runs RefreshProcess on the form's UI thread and blocks until it returns.
            this.Invoke(dg, myArray);
        }

        private void RefreshProcess(ProcessinfoEx vProcessinfoExInformation)
        {

        }

        delegate void UpdateUI(ProcessinfoEx vProcessinfoExInformation);
        private void button_SelectSavePath_Click(object sender, EventArgs e)
        {

            FolderBrowserDialog vFolderBrowserDialog = new FolderBrowserDialog();
            if (System.Windows.Forms.DialogResult.OK == vFolderBrowserDialog.ShowDialog())
            {
                // The chosen folder is used by the next download run; if the dialog is cancelled,
                // the folder from the message object is kept.
                vLocationDirPath = vFolderBrowserDialog.SelectedPath;
            }
        }
        private System.Windows.Forms.Control FindControl(ExRichTextBox.ExRichTextBox rtbox_SendMessage)
        {
            System.Windows.Forms.Control vControl = null;
            // A control can be returned only when the selection is an embedded object; plain text
            // gives null.
            if (rtbox_SendMessage.SelectionType == RichTextBoxSelectionTypes.Object)
            {
                vControl = rtbox_SendMessage.SelectionControl(rtbox_SendMessage.SelectionStart);
            }
            return vControl;
        }
        private void ProcessStart(ExRichTextBox.ExRichTextBox vExRichTextBox)
        {
            try
            {
                System.Windows.Forms.Control vControl = FindControl(vExRichTextBox);
                if (vControl != null)
                {
                    if ((vControl as FileControl).Tag is FileObjectEx)
                    {
                        FileObjectEx vFileObjectEx = (vControl as FileControl).Tag as FileObjectEx;
                        // Only local files are opened with their associated program, so remote
                        // entries do nothing on double-click. Any exception from the lookup or the
                        // launch is caught and dropped.
                        if (!vFileObjectEx.IsRemotingFile)
                            Process.Start(vFileObjectEx.FilePath);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        private void exRichTextBox_FileControls_MouseDoubleClick(object sender, MouseEventArgs e)
        {

        }

        private void ScheduledForm_FormClosing(object sender, FormClosingEventArgs e)
        {

        }
    }
}
