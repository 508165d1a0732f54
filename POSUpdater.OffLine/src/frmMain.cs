/*
 * Window for upgrading the store-centre server offline. It shows the installed service's folder
 * and current version, and lets the user pick a package folder. It then runs UpdateUtil.Upgrade on
 * the service folder and reads the version again.
 */
using System;
using System.Windows.Forms;
using DALLALIN.RMS.Infrastructure;

namespace POSUpdater.OffLine
{
    /// <summary>
    /// 门店中心服务器的离线升级窗体
    /// </summary>
    public partial class frmMain : Form
    {
        /// <summary>
        /// This is read once, when the form is created, and is empty when the service is not
        /// registered.
        /// </summary>
        private readonly string _servicePath = UpdateUtil.GetServicePath();

        public frmMain()
        {
            InitializeComponent();
            lblServicePath.Text = _servicePath;
            ShowVersion();
        }

        private void ShowVersion()
        {
            // Any failure while reading the version is logged and shown as 未知, so the form still
            // opens and can run an upgrade.
            try
            {
                lblVersion.Text = RMSDbUtil.GetCurrentVersion();
            }
            catch (Exception ex)
            {
                LogUtil.Warn("读取门店中心版本失败：" + ex.Message);
                lblVersion.Text = "未知";
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                txtUpdateDir.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void btnUpgrade_Click(object sender, EventArgs e)
        {
            btnUpgrade.Enabled = false;
            // Passing the service folder as except as well makes the backup skip its MySql and
            // ServiceUpgrate subfolders. The version is read again afterwards so the label shows
            // the state after the packages.
            UpdateUtil.Upgrade(txtUpdateDir.Text, _servicePath, _servicePath, lblStatus);
            ShowVersion();
            btnUpgrade.Enabled = true;
        }
    }
}
