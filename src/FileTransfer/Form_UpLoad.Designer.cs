namespace FileTransfer
{
    partial class Form_UpLoad
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_UpLoad));
            this.label_SendMessageUser = new System.Windows.Forms.Label();
            this.label_SendMessageUserText = new System.Windows.Forms.Label();
            this.label_SendMessageTime = new System.Windows.Forms.Label();
            this.label_SendMessageTimeText = new System.Windows.Forms.Label();
            this.label_RecoviedMessageUsers = new System.Windows.Forms.Label();
            this.label_RecoviedMessageUsersText = new System.Windows.Forms.Label();
            this.label_Messagetext = new System.Windows.Forms.Label();
            this.label_File = new System.Windows.Forms.Label();
            this.statusStrip_Status = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel_Lable = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar_Value = new System.Windows.Forms.ToolStripProgressBar();
            this.button_Canel = new System.Windows.Forms.Button();
            this.button_Accpent = new System.Windows.Forms.Button();
            this.button_SelectFiles = new System.Windows.Forms.Button();
            this.exRichTextBox_FileControls = new ExRichTextBox.ExRichTextBox();
            this.exRichTextBox_MessageText = new ExRichTextBox.ExRichTextBox();
            this.PanelControl_Show = new DevExpress.XtraEditors.PanelControl();
            this.statusStrip_Status.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_SendMessageUser
            // 
            this.label_SendMessageUser.AutoSize = true;
            this.label_SendMessageUser.Location = new System.Drawing.Point(11, 14);
            this.label_SendMessageUser.Name = "label_SendMessageUser";
            this.label_SendMessageUser.Size = new System.Drawing.Size(53, 12);
            this.label_SendMessageUser.TabIndex = 0;
            this.label_SendMessageUser.Text = "发送者：";
            // 
            // label_SendMessageUserText
            // 
            this.label_SendMessageUserText.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label_SendMessageUserText.Location = new System.Drawing.Point(62, 10);
            this.label_SendMessageUserText.Name = "label_SendMessageUserText";
            this.label_SendMessageUserText.Size = new System.Drawing.Size(118, 18);
            this.label_SendMessageUserText.TabIndex = 1;
            this.label_SendMessageUserText.Text = "label2";
            this.label_SendMessageUserText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_SendMessageTime
            // 
            this.label_SendMessageTime.AutoSize = true;
            this.label_SendMessageTime.Location = new System.Drawing.Point(186, 13);
            this.label_SendMessageTime.Name = "label_SendMessageTime";
            this.label_SendMessageTime.Size = new System.Drawing.Size(65, 12);
            this.label_SendMessageTime.TabIndex = 2;
            this.label_SendMessageTime.Text = "发送时间：";
            // 
            // label_SendMessageTimeText
            // 
            this.label_SendMessageTimeText.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label_SendMessageTimeText.Location = new System.Drawing.Point(256, 11);
            this.label_SendMessageTimeText.Name = "label_SendMessageTimeText";
            this.label_SendMessageTimeText.Size = new System.Drawing.Size(112, 16);
            this.label_SendMessageTimeText.TabIndex = 3;
            this.label_SendMessageTimeText.Text = "label4";
            this.label_SendMessageTimeText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_RecoviedMessageUsers
            // 
            this.label_RecoviedMessageUsers.AutoSize = true;
            this.label_RecoviedMessageUsers.Location = new System.Drawing.Point(11, 44);
            this.label_RecoviedMessageUsers.Name = "label_RecoviedMessageUsers";
            this.label_RecoviedMessageUsers.Size = new System.Drawing.Size(53, 12);
            this.label_RecoviedMessageUsers.TabIndex = 4;
            this.label_RecoviedMessageUsers.Text = "接收者：";
            // 
            // label_RecoviedMessageUsersText
            // 
            this.label_RecoviedMessageUsersText.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label_RecoviedMessageUsersText.Location = new System.Drawing.Point(62, 39);
            this.label_RecoviedMessageUsersText.Name = "label_RecoviedMessageUsersText";
            this.label_RecoviedMessageUsersText.Size = new System.Drawing.Size(305, 21);
            this.label_RecoviedMessageUsersText.TabIndex = 5;
            this.label_RecoviedMessageUsersText.Text = "label6";
            this.label_RecoviedMessageUsersText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_Messagetext
            // 
            this.label_Messagetext.AutoSize = true;
            this.label_Messagetext.Location = new System.Drawing.Point(13, 71);
            this.label_Messagetext.Name = "label_Messagetext";
            this.label_Messagetext.Size = new System.Drawing.Size(65, 12);
            this.label_Messagetext.TabIndex = 6;
            this.label_Messagetext.Text = "附加信息：";
            // 
            // label_File
            // 
            this.label_File.AutoSize = true;
            this.label_File.Location = new System.Drawing.Point(12, 132);
            this.label_File.Name = "label_File";
            this.label_File.Size = new System.Drawing.Size(65, 12);
            this.label_File.TabIndex = 7;
            this.label_File.Text = "文件列表：";
            // 
            // statusStrip_Status
            // 
            this.statusStrip_Status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel_Lable,
            this.toolStripProgressBar_Value});
            this.statusStrip_Status.Location = new System.Drawing.Point(0, 262);
            this.statusStrip_Status.Name = "statusStrip_Status";
            this.statusStrip_Status.Size = new System.Drawing.Size(380, 22);
            this.statusStrip_Status.TabIndex = 8;
            this.statusStrip_Status.Text = "statusStrip1";
            this.statusStrip_Status.Visible = false;
            // 
            // toolStripStatusLabel_Lable
            // 
            this.toolStripStatusLabel_Lable.Name = "toolStripStatusLabel_Lable";
            this.toolStripStatusLabel_Lable.Size = new System.Drawing.Size(65, 17);
            this.toolStripStatusLabel_Lable.Text = "进度信息：";
            // 
            // toolStripProgressBar_Value
            // 
            this.toolStripProgressBar_Value.Name = "toolStripProgressBar_Value";
            this.toolStripProgressBar_Value.Size = new System.Drawing.Size(100, 16);
            // 
            // button_Canel
            // 
            this.button_Canel.Location = new System.Drawing.Point(247, 235);
            this.button_Canel.Name = "button_Canel";
            this.button_Canel.Size = new System.Drawing.Size(58, 23);
            this.button_Canel.TabIndex = 10;
            this.button_Canel.Text = "取 消";
            this.button_Canel.UseVisualStyleBackColor = true;
            this.button_Canel.Click += new System.EventHandler(this.button_Canel_Click);
            // 
            // button_Accpent
            // 
            this.button_Accpent.Location = new System.Drawing.Point(311, 236);
            this.button_Accpent.Name = "button_Accpent";
            this.button_Accpent.Size = new System.Drawing.Size(57, 23);
            this.button_Accpent.TabIndex = 11;
            this.button_Accpent.Text = "发 送";
            this.button_Accpent.UseVisualStyleBackColor = true;
            this.button_Accpent.Click += new System.EventHandler(this.button_Accpent_Click);
            // 
            // button_SelectFiles
            // 
            this.button_SelectFiles.Location = new System.Drawing.Point(12, 236);
            this.button_SelectFiles.Name = "button_SelectFiles";
            this.button_SelectFiles.Size = new System.Drawing.Size(75, 23);
            this.button_SelectFiles.TabIndex = 14;
            this.button_SelectFiles.Text = "选择文件";
            this.button_SelectFiles.UseVisualStyleBackColor = true;
            this.button_SelectFiles.Click += new System.EventHandler(this.button_SelectFiles_Click);
            // 
            // exRichTextBox_FileControls
            // 
            this.exRichTextBox_FileControls.EnableAutoDragDrop = true;
            this.exRichTextBox_FileControls.HiglightColor = ExRichTextBox.RtfColor.White;
            this.exRichTextBox_FileControls.InsertControlDictionary = ((System.Collections.Generic.Dictionary<uint, System.Windows.Forms.Control>)(resources.GetObject("exRichTextBox_FileControls.InsertControlDictionary")));
            this.exRichTextBox_FileControls.Location = new System.Drawing.Point(12, 147);
            this.exRichTextBox_FileControls.Name = "exRichTextBox_FileControls";
            this.exRichTextBox_FileControls.Size = new System.Drawing.Size(357, 82);
            this.exRichTextBox_FileControls.TabIndex = 13;
            this.exRichTextBox_FileControls.Text = "";
            this.exRichTextBox_FileControls.TextColor = ExRichTextBox.RtfColor.Black;
            this.exRichTextBox_FileControls.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.exRichTextBox_FileControls_MouseDoubleClick);
            // 
            // exRichTextBox_MessageText
            // 
            this.exRichTextBox_MessageText.HiglightColor = ExRichTextBox.RtfColor.White;
            this.exRichTextBox_MessageText.InsertControlDictionary = ((System.Collections.Generic.Dictionary<uint, System.Windows.Forms.Control>)(resources.GetObject("exRichTextBox_MessageText.InsertControlDictionary")));
            this.exRichTextBox_MessageText.Location = new System.Drawing.Point(12, 87);
            this.exRichTextBox_MessageText.Name = "exRichTextBox_MessageText";
            this.exRichTextBox_MessageText.Size = new System.Drawing.Size(356, 42);
            this.exRichTextBox_MessageText.TabIndex = 12;
            this.exRichTextBox_MessageText.Text = "";
            this.exRichTextBox_MessageText.TextColor = ExRichTextBox.RtfColor.Black;
            // 
            // PanelControl_Show
            // 
            this.PanelControl_Show.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.PanelControl_Show.Controls.Add(this.button_SelectFiles);
            this.PanelControl_Show.Controls.Add(this.exRichTextBox_FileControls);
            this.PanelControl_Show.Controls.Add(this.exRichTextBox_MessageText);
            this.PanelControl_Show.Controls.Add(this.button_Accpent);
            this.PanelControl_Show.Controls.Add(this.button_Canel);
            this.PanelControl_Show.Controls.Add(this.statusStrip_Status);
            this.PanelControl_Show.Controls.Add(this.label_File);
            this.PanelControl_Show.Controls.Add(this.label_Messagetext);
            this.PanelControl_Show.Controls.Add(this.label_RecoviedMessageUsersText);
            this.PanelControl_Show.Controls.Add(this.label_RecoviedMessageUsers);
            this.PanelControl_Show.Controls.Add(this.label_SendMessageTimeText);
            this.PanelControl_Show.Controls.Add(this.label_SendMessageTime);
            this.PanelControl_Show.Controls.Add(this.label_SendMessageUserText);
            this.PanelControl_Show.Controls.Add(this.label_SendMessageUser);
            this.PanelControl_Show.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelControl_Show.Location = new System.Drawing.Point(0, 0);
            this.PanelControl_Show.Name = "PanelControl_Show";
            this.PanelControl_Show.Size = new System.Drawing.Size(380, 284);
            this.PanelControl_Show.TabIndex = 3;
            // 
            // Form_UpLoad
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(380, 284);
            this.Controls.Add(this.PanelControl_Show);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Form_UpLoad";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "文件发送";
            this.statusStrip_Status.ResumeLayout(false);
            this.statusStrip_Status.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label_SendMessageUser;
        private System.Windows.Forms.Label label_SendMessageUserText;
        private System.Windows.Forms.Label label_SendMessageTime;
        private System.Windows.Forms.Label label_SendMessageTimeText;
        private System.Windows.Forms.Label label_RecoviedMessageUsers;
        private System.Windows.Forms.Label label_RecoviedMessageUsersText;
        private System.Windows.Forms.Label label_Messagetext;
        private System.Windows.Forms.Label label_File;
        private System.Windows.Forms.StatusStrip statusStrip_Status;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_Lable;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar_Value;
        private System.Windows.Forms.Button button_Canel;
        private System.Windows.Forms.Button button_Accpent;
        private ExRichTextBox.ExRichTextBox exRichTextBox_MessageText;
        private ExRichTextBox.ExRichTextBox exRichTextBox_FileControls;
        private System.Windows.Forms.Button button_SelectFiles;
        private DevExpress.XtraEditors.PanelControl PanelControl_Show;
    }
}
