/*
 * Shows a scheduled message in a read-only dialog and collects a yes/no meal-order answer from it.
 * The constructor fills the sender, time and recipient labels and the message body from an
 * ObjectClassEx, then appends two clickable links, "[订餐]" and "[不订餐]". A link click passes through
 * DisposeLinkText to MessageRecviedFuncation, which sets Reserved and Confirmed and closes the
 * form. On the first FormClosing, an unconfirmed form asks the question in a MessageBox and sets
 * DialogResult and Reserved from the answer. An FtpConnection built from the server parameters
 * reports each download back into LoacationFileDictionary or DownFileErrorList.
 */
using DevExpress.XtraEditors;
using ExRichTextBox;
using FileTransfer.Properties;
using MessageManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace FileTransfer
{
    /// <summary>
    /// 定时消息提示框
    /// </summary>
    public partial class ScheduledForm : Form
    {
        #region 字段

        /// <summary>
        /// 下载文件失败名单
        /// </summary>
        private ArrayList DownFileErrorList = new ArrayList();
        public event EventHandler<MessageEventArgs> MessageRecived;
        private FtpConnection vFtpConnection;
        private ObjectClassEx vObjectClassEx;
        private Dictionary<string, string> LoacationFileDictionary = new Dictionary<string, string>();
        /// <summary>
        /// 定时消息文件夹
        /// </summary>
        private string vLocationDirPath;

        #endregion

        #region 构造函数

        /// <summary>
        /// InitializeComponent must run first because Init writes into the designer's controls.
        /// AddDinnerLink runs after Init so the links land below the appended message body.
        /// </summary>
        public ScheduledForm(ObjectClassEx vObjectClassEx, FTPServerParmsgEx vFTPServerParmsgEx)
        {
            InitializeComponent();
            Init(vObjectClassEx, vFTPServerParmsgEx);
            // Init reads the parameter directly, so storing the field after it changes nothing
            // there.
            this.vObjectClassEx = vObjectClassEx;
            //加入"订餐"，"不订餐"链接。
            AddDinnerLink();
            exRichTextBox_MessageText.LinkClicked += new LinkClickedEventHandler(exRichTextBox_MessageText_LinkClicked);
        }

        #endregion

        #region 事件

        /// <summary>
        /// 链接Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exRichTextBox_MessageText_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Only non-blank link text is forwarded. If sender is not an ExRichTextBox, the cast
            // gives null and the resulting exception is swallowed by DisposeLinkText's catch.
            if(e != null && e.LinkText != null && e.LinkText.Trim() != "")
            {
                DisposeLinkText(e.LinkText, sender as ExRichTextBox.ExRichTextBox);
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="vObjectClassEx"></param>
        /// <param name="vFTPServerParmsgEx"></param>
        private void Init(ObjectClassEx vObjectClassEx, FTPServerParmsgEx vFTPServerParmsgEx)
        {
            try
            {
                label_SendMessageUserText.Text = vObjectClassEx.MessageSendUserName;
                label_SendMessageTimeText.Text = vObjectClassEx.MessageSendDateTime;
                label_RecoviedMessageUsersText.Text = vObjectClassEx.MessageUsers;
                // AppendText adds to the box, which the designer leaves empty, so the body becomes
                // its first text.
                exRichTextBox_MessageText.AppendText(vObjectClassEx.MessageBody);
                vLocationDirPath = vObjectClassEx.LocationDirPath;
                vFtpConnection = new FtpConnection(vFTPServerParmsgEx);
                // Download results from this connection arrive in OnSuessMessageReceived, which
                // updates the dictionary and error list.
                vFtpConnection.SuessMessageReceived += new EventHandler<TranferSuessEventArgs>(OnSuessMessageReceived);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 根据传来的图片列表重新加载控件
        /// </summary>
        /// <param name="ExRichTextBox"></param>
        delegate void AccpentDelegate(ExRichTextBox.ExRichTextBox ExRichTextBox); 
        delegate void UpdateUI(ProcessinfoEx vProcessinfoExInformation);
        /// <summary>
        /// Clears the box, then inserts one FileControl per path in the dictionary's enumeration
        /// order. The int keys are not used.
        /// </summary>
        private void RefreshInsertControl(ExRichTextBox.ExRichTextBox exRichTextBox_FileControls,Dictionary<int,string> vLocalFilePathDictionary)
        {
            exRichTextBox_FileControls.Clear();
            foreach (KeyValuePair<int,string> vLocalFilePath in vLocalFilePathDictionary)
            {
                FileObjectEx vFileObjectEx = new FileObjectEx(vLocalFilePath.Value, false);
                FileControl vFileControl = new FileControl(vFileObjectEx);
                exRichTextBox_FileControls.InsertControl(vFileControl);
            }
        }
        /// <summary>
        /// 消息接收或处理完毕激发的事件
        /// </summary>
        /// <param name="vObjectClassEx"></param>
        private void OnMessageReceied(ObjectClassEx vObjectClassEx)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (null != MessageRecived)
                this.MessageRecived(this, new MessageEventArgs(vObjectClassEx));
        }

        private void button_Canel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void OnSuessMessageReceived(object sender, TranferSuessEventArgs e)
        {
            if (e.Sucess)
            {
                // Only remote paths already present as keys get their local path filled in. A
                // success for an unknown path is dropped rather than added.
                if (LoacationFileDictionary.ContainsKey(e.RemotingFilePath))
                {
                    LoacationFileDictionary[e.RemotingFilePath] = e.LocationFilePath;
                }
            }
            else
            {
                // Only the file name is kept, e.g. "dir\b.txt" becomes "b.txt".
                DownFileErrorList.Add(Path.GetFileName(e.RemotingFilePath));
            }
        }
        bool itsConfirmed = false;
        public bool Confirmed
        {
            get { return itsConfirmed; }
            set { itsConfirmed = value; }
        }

        /// <summary>
        /// 添加订餐链接。
        /// </summary>
        private void AddDinnerLink()
        {
            // The leading line break puts the links on their own line after the body. Both link
            // texts must match the strings compared in MessageRecviedFuncation exactly.
            exRichTextBox_MessageText.AppendText("\r\n");
            exRichTextBox_MessageText.HitTextValue("[订餐]", "", HitTextType.Link);
            exRichTextBox_MessageText.AppendText("\t\t");
            exRichTextBox_MessageText.HitTextValue("[不订餐]", "", HitTextType.Link);
            exRichTextBox_MessageText.AppendText("\t\t");
        }


        /// <summary>
        /// 解析link文本
        /// </summary>
        /// <param name="linkText"></param>
        /// <param name="exRichTextBox"></param>
        private void DisposeLinkText(string linkText, ExRichTextBox.ExRichTextBox exRichTextBox)
        {
            try
            {
                // The box maps the clicked text back to what HitTextValue registered. A null
                // result or a non-Link type does nothing.
                HitTextTypeObjectFuncationClass vHitTextTypeObjectFuncationClass = exRichTextBox.DisopseHitText(linkText);
                if (null != vHitTextTypeObjectFuncationClass)
                {
                    HitTextType vTextType = vHitTextTypeObjectFuncationClass.TextType;
                    switch (vTextType)
                    {
                        case HitTextType.Link:
                            {
                                MessageRecviedFuncation(vHitTextTypeObjectFuncationClass.HitText);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch
            {
            }
        } 
        
        /// <summary>
        /// 订餐处理
        /// </summary>
        bool itsReserved = false;
        public bool Reserved
        {
            get { return itsReserved; }
            set { itsReserved = value; }
        }

        private void MessageRecviedFuncation(string vMessageText)
        {
            // Trim lets surrounding whitespace match, and any other text is ignored. Confirmed is
            // set before Close so FormClosing skips its question and sets DialogResult to OK.
            if (vMessageText.Trim() == "[订餐]")
            {
                itsReserved = true;
                Confirmed = true;      
                Close();
            }
            else if (vMessageText.Trim() == "[不订餐]")
            {
                Reserved = false;
                Confirmed = true;
                // The declining path confirms with a message box before the form closes, and the
                // ordering path does not.
                NormalManagerBox.Show("系统提示", "不订餐成功。", NormalManagerButtons.Yes);
                Close();
            }
        }
        /// <summary>
        /// 关闭针
        /// </summary>
        bool reminded = false;
        private void ScheduledForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The reminded flag limits the question to the first FormClosing, so a later close
            // attempt passes straight through. e.Cancel is never set, so either answer lets the
            // form close.
            if (!reminded)
            {
                reminded = true;
                if (!Confirmed)
                {
                    // OK means order: DialogResult becomes OK and Reserved true. Cancel gives
                    // DialogResult Cancel and Reserved false.
                    if (DialogResult.OK == MessageBox.Show("是否订餐？", "系统提示", MessageBoxButtons.OKCancel))
                    {
                        DialogResult = DialogResult.OK;
                        Reserved = true;
                    }
                    else
                    {
                        DialogResult = DialogResult.Cancel;
                        Reserved = false;
                    }
                }
                else
                    DialogResult = DialogResult.OK;
            }
        }
        #endregion
    }
    #region 下载事件

    /// <summary>
    /// Carries a single read-only message string. The internal constructor means only this assembly
    /// can create instances.
    /// </summary>
    public class FtpConnectionEventArgs : EventArgs
    {
        private string mMessage;
        internal FtpConnectionEventArgs(string message)
        {
            mMessage = message;
        }
        public string Message
        {
            get
            {
                return mMessage;
            }
        } 
    }
    #endregion

}
