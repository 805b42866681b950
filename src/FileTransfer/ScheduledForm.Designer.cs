namespace FileTransfer
{
    partial class ScheduledForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScheduledForm));
            this.label_SendMessageUser = new System.Windows.Forms.Label();
            this.label_SendMessageUserText = new System.Windows.Forms.Label();
            this.label_SendMessageTime = new System.Windows.Forms.Label();
            this.label_SendMessageTimeText = new System.Windows.Forms.Label();
            this.label_RecoviedMessageUsers = new System.Windows.Forms.Label();
            this.label_RecoviedMessageUsersText = new System.Windows.Forms.Label();
            this.label_Messagetext = new System.Windows.Forms.Label();
            this.statusStrip_Status = new System.Windows.Forms.StatusStrip();
            this.button_Canel = new System.Windows.Forms.Button();
            this.exRichTextBox_MessageText = new ExRichTextBox.ExRichTextBox();
            this.PanelControl_Show = new DevExpress.XtraEditors.PanelControl();
            ((System.ComponentModel.ISupportInitialize)(this.PanelControl_Show)).BeginInit();
            this.PanelControl_Show.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_SendMessageUser
            // 
            this.label_SendMessageUser.AutoSize = true;
            this.label_SendMessageUser.Location = new System.Drawing.Point(9, 12);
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
            this.label_SendMessageTimeText.Location = new System.Drawing.Point(248, 9);
            this.label_SendMessageTimeText.Name = "label_SendMessageTimeText";
            this.label_SendMessageTimeText.Size = new System.Drawing.Size(120, 18);
            this.label_SendMessageTimeText.TabIndex = 3;
            this.label_SendMessageTimeText.Text = "label4";
            this.label_SendMessageTimeText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_RecoviedMessageUsers
            // 
            this.label_RecoviedMessageUsers.AutoSize = true;
            this.label_RecoviedMessageUsers.Location = new System.Drawing.Point(9, 42);
            this.label_RecoviedMessageUsers.Name = "label_RecoviedMessageUsers";
            this.label_RecoviedMessageUsers.Size = new System.Drawing.Size(53, 12);
            this.label_RecoviedMessageUsers.TabIndex = 4;
            this.label_RecoviedMessageUsers.Text = "接收者：";
            // 
            // label_RecoviedMessageUsersText
            // 
            this.label_RecoviedMessageUsersText.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label_RecoviedMessageUsersText.Location = new System.Drawing.Point(62, 37);
            this.label_RecoviedMessageUsersText.Name = "label_RecoviedMessageUsersText";
            this.label_RecoviedMessageUsersText.Size = new System.Drawing.Size(305, 28);
            this.label_RecoviedMessageUsersText.TabIndex = 5;
            this.label_RecoviedMessageUsersText.Text = "label6";
            this.label_RecoviedMessageUsersText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_Messagetext
            // 
            this.label_Messagetext.AutoSize = true;
            this.label_Messagetext.Location = new System.Drawing.Point(11, 69);
            this.label_Messagetext.Name = "label_Messagetext";
            this.label_Messagetext.Size = new System.Drawing.Size(65, 12);
            this.label_Messagetext.TabIndex = 6;
            this.label_Messagetext.Text = "消息内容：";
            // 
            // statusStrip_Status
            // 
            this.statusStrip_Status.Location = new System.Drawing.Point(0, 262);
            this.statusStrip_Status.Name = "statusStrip_Status";
            this.statusStrip_Status.Size = new System.Drawing.Size(380, 22);
            this.statusStrip_Status.TabIndex = 8;
            this.statusStrip_Status.Text = "statusStrip1";
            // 
            // button_Canel
            // 
            this.button_Canel.Location = new System.Drawing.Point(310, 236);
            this.button_Canel.Name = "button_Canel";
            this.button_Canel.Size = new System.Drawing.Size(59, 23);
            this.button_Canel.TabIndex = 10;
            this.button_Canel.Text = "关闭";
            this.button_Canel.UseVisualStyleBackColor = true;
            this.button_Canel.Click += new System.EventHandler(this.button_Canel_Click);
            // 
            // exRichTextBox_MessageText
            // 
            this.exRichTextBox_MessageText.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.exRichTextBox_MessageText.HiglightColor = ExRichTextBox.RtfColor.White;
            this.exRichTextBox_MessageText.InsertControlDictionary = ((System.Collections.Generic.Dictionary<uint, System.Windows.Forms.Control>)(resources.GetObject("exRichTextBox_MessageText.InsertControlDictionary")));
            this.exRichTextBox_MessageText.Location = new System.Drawing.Point(12, 87);
            this.exRichTextBox_MessageText.Name = "exRichTextBox_MessageText";
            this.exRichTextBox_MessageText.PictureKeyValues = ((System.Collections.Hashtable)(resources.GetObject("exRichTextBox_MessageText.PictureKeyValues")));
            this.exRichTextBox_MessageText.ReadOnly = true;
            this.exRichTextBox_MessageText.Size = new System.Drawing.Size(356, 136);
            this.exRichTextBox_MessageText.TabIndex = 12;
            this.exRichTextBox_MessageText.Text = "";
            this.exRichTextBox_MessageText.TextColor = ExRichTextBox.RtfColor.Black;
            // 
            // PanelControl_Show
            // 
            this.PanelControl_Show.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.PanelControl_Show.Controls.Add(this.label_SendMessageTime);
            this.PanelControl_Show.Controls.Add(this.exRichTextBox_MessageText);
            this.PanelControl_Show.Controls.Add(this.button_Canel);
            this.PanelControl_Show.Controls.Add(this.statusStrip_Status);
            this.PanelControl_Show.Controls.Add(this.label_Messagetext);
            this.PanelControl_Show.Controls.Add(this.label_RecoviedMessageUsersText);
            this.PanelControl_Show.Controls.Add(this.label_RecoviedMessageUsers);
            this.PanelControl_Show.Controls.Add(this.label_SendMessageTimeText);
            this.PanelControl_Show.Controls.Add(this.label_SendMessageUserText);
            this.PanelControl_Show.Controls.Add(this.label_SendMessageUser);
            this.PanelControl_Show.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelControl_Show.Location = new System.Drawing.Point(0, 0);
            this.PanelControl_Show.Name = "PanelControl_Show";
            this.PanelControl_Show.Size = new System.Drawing.Size(380, 284);
            this.PanelControl_Show.TabIndex = 3;
            // 
            // ScheduledForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(380, 284);
            this.Controls.Add(this.PanelControl_Show);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ScheduledForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "定时消息";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScheduledForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.PanelControl_Show)).EndInit();
            this.PanelControl_Show.ResumeLayout(false);
            this.PanelControl_Show.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label label_SendMessageUser;
        private System.Windows.Forms.Label label_SendMessageUserText;
        private System.Windows.Forms.Label label_SendMessageTime;
        private System.Windows.Forms.Label label_SendMessageTimeText;
        private System.Windows.Forms.Label label_RecoviedMessageUsers;
        private System.Windows.Forms.Label label_RecoviedMessageUsersText;
        private System.Windows.Forms.Label label_Messagetext;
        private System.Windows.Forms.StatusStrip statusStrip_Status;
        private System.Windows.Forms.Button button_Canel;
        private ExRichTextBox.ExRichTextBox exRichTextBox_MessageText;
        private DevExpress.XtraEditors.PanelControl PanelControl_Show;
    }
}
