namespace POSUpdater.OffLine
{
    partial class UpdateClientForm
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

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblClientPathTitle = new System.Windows.Forms.Label();
            this.lblClientPath = new System.Windows.Forms.Label();
            this.lblUpdateDir = new System.Windows.Forms.Label();
            this.txtUpdateDir = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnUpgrade = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // lblClientPathTitle
            // 
            this.lblClientPathTitle.AutoSize = true;
            this.lblClientPathTitle.Location = new System.Drawing.Point(12, 15);
            this.lblClientPathTitle.Name = "lblClientPathTitle";
            this.lblClientPathTitle.Text = "POS 目录：";
            // 
            // lblClientPath
            // 
            this.lblClientPath.AutoSize = true;
            this.lblClientPath.Location = new System.Drawing.Point(110, 15);
            this.lblClientPath.Name = "lblClientPath";
            // 
            // lblUpdateDir
            // 
            this.lblUpdateDir.AutoSize = true;
            this.lblUpdateDir.Location = new System.Drawing.Point(12, 48);
            this.lblUpdateDir.Name = "lblUpdateDir";
            this.lblUpdateDir.Text = "升级包目录：";
            // 
            // txtUpdateDir
            // 
            this.txtUpdateDir.Location = new System.Drawing.Point(110, 45);
            this.txtUpdateDir.Name = "txtUpdateDir";
            this.txtUpdateDir.Size = new System.Drawing.Size(300, 21);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(420, 43);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(80, 25);
            this.btnBrowse.Text = "浏览...";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnUpgrade
            // 
            this.btnUpgrade.Location = new System.Drawing.Point(110, 80);
            this.btnUpgrade.Name = "btnUpgrade";
            this.btnUpgrade.Size = new System.Drawing.Size(100, 28);
            this.btnUpgrade.Text = "开始升级";
            this.btnUpgrade.Click += new System.EventHandler(this.btnUpgrade_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 120);
            this.lblStatus.Name = "lblStatus";
            // 
            // folderBrowserDialog
            // 
            this.folderBrowserDialog.Description = "请选择存放离线升级包（*.zip）的目录";
            // 
            // UpdateClientForm
            // 
            this.ClientSize = new System.Drawing.Size(520, 150);
            this.Controls.Add(this.lblClientPathTitle);
            this.Controls.Add(this.lblClientPath);
            this.Controls.Add(this.lblUpdateDir);
            this.Controls.Add(this.txtUpdateDir);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnUpgrade);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "UpdateClientForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "POS 离线升级";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblClientPathTitle;
        private System.Windows.Forms.Label lblClientPath;
        private System.Windows.Forms.Label lblUpdateDir;
        private System.Windows.Forms.TextBox txtUpdateDir;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnUpgrade;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
    }
}
