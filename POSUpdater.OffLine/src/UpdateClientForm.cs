/*
 * Window for upgrading a POS machine offline. The user picks a folder of packages, and the form
 * passes it to UpdateUtil.Upgrade with the updater's parent folder as the target; progress is
 * reported on lblStatus.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace POSUpdater.OffLine
{
    /// <summary>
    /// 没有门店中心的 POS 机的离线升级窗体；升级的是升级程序所在目录的上一级目录
    /// </summary>
    public partial class UpdateClientForm : Form
    {
        /// <summary>
        /// BaseDirectory ends with a separator, so it is trimmed first; without the trim,
        /// GetDirectoryName would return the updater's own folder. For example, C:\POS\Updater\
        /// becomes C:\POS.
        /// </summary>
        private readonly string _clientPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));

        public UpdateClientForm()
        {
            InitializeComponent();
            lblClientPath.Text = _clientPath;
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
            // The button stays disabled while the upgrade runs on the UI thread. The label
            // overload catches the upgrade's exceptions, so the button is enabled again after a
            // failure too.
            btnUpgrade.Enabled = false;
            // An empty except is passed here, whereas the store-centre form passes its target
            // folder.
            UpdateUtil.Upgrade(txtUpdateDir.Text, _clientPath, string.Empty, lblStatus);
            btnUpgrade.Enabled = true;
        }
    }
}
