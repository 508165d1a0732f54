/*
 * Finds where the store-centre Windows service is installed and applies offline upgrade packages
 * to a target folder. The core Upgrade first backs the target up into a timestamped zip. It then
 * takes each *.zip package in name order, calls the progress callback, unpacks the package into a
 * work folder and copies it over the target. The Label overload wraps this for the forms and turns
 * the result or exception into status text, a log entry and a message box.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DALLALIN.RMS.Infrastructure;
using Microsoft.Win32;

namespace POSUpdater.OffLine
{
    /// <summary>
    /// 升级工具类
    /// </summary>
    public static class UpdateUtil
    {
        /// <summary>
        /// 门店中心 Windows 服务的注册名
        /// </summary>
        public const string ServiceName = "RMSStoreCenter";

        /// <summary>
        /// 获取已安装的门店中心服务所在目录，未安装时返回空字符串
        /// </summary>
        public static string GetServicePath()
        {
            // OpenSubKey returns null when the service is not registered, and the next line turns
            // that into an empty path.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName))
            {
                string imagePath = key == null ? null : key.GetValue("ImagePath") as string;
                if (string.IsNullOrWhiteSpace(imagePath))
                {
                    return string.Empty;
                }

                // ImagePath is the program's path, quoted when it holds spaces, and may carry
                // arguments after the closing quote.
                imagePath = imagePath.Trim();
                // For the value "C:\Program Files\Store\svc.exe" -x, including the quotes, only
                // the text between the quotes is kept, so the result is the folder C:\Program
                // Files\Store.
                if (imagePath.StartsWith("\""))
                {
                    imagePath = imagePath.Substring(1, imagePath.IndexOf('"', 1) - 1);
                }
                return Path.GetDirectoryName(imagePath);
            }
        }

        /// <summary>
        /// 离线升级：先备份目标目录，再按名称顺序逐个解压升级包并覆盖到目标目录。
        /// 升级包目录为空或没有升级包（*.zip）时什么也不做，返回 false。
        /// </summary>
        /// <param name="updateFileDir">升级包所在目录</param>
        /// <param name="destination">要升级的目录</param>
        /// <param name="except">备份时其下的 MySql 和 ServiceUpgrate 目录不压缩</param>
        /// <param name="progress">开始处理每个升级包时调用</param>
        public static bool Upgrade(string updateFileDir, string destination, string except, Action<UpgradeInfo> progress)
        {
            // Directory.Exists is also false for a null or empty path, so an unselected folder
            // returns false here before any backup is made.
            if (!Directory.Exists(updateFileDir))
            {
                return false;
            }
            // Packages are applied in ordinal, case-insensitive name order, so "v10.zip" comes
            // before "v9.zip".
            string[] packages = Directory.GetFiles(updateFileDir, "*.zip").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
            if (packages.Length == 0)
            {
                return false;
            }

            // The work folder lies in the updater's own folder, which the backup leaves out.
            string workDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upgrade");
            Directory.CreateDirectory(workDir);
            // The timestamp goes down to the second, so each run keeps its own backup file. The
            // backup is made before any package is applied.
            string backupZip = Path.Combine(workDir, "Backup" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
            LogUtil.Info("备份" + destination + "到" + backupZip);
            ZipHelper.ZipFileDirectory(destination, backupZip, except);

            for (int i = 0; i < packages.Length; i++)
            {
                UpgradeInfo info = new UpgradeInfo { UpdateFileDir = updateFileDir, Source = packages[i], Destination = destination, UpdateIndex = i };
                // Progress is reported before the package is unpacked, with UpdateIndex counting
                // from zero.
                progress(info);

                string unzipDir = Path.Combine(workDir, Path.GetFileNameWithoutExtension(info.Source));
                // A folder left over from an earlier run of a package with the same name is
                // removed, so none of its stale files get copied over.
                if (Directory.Exists(unzipDir))
                {
                    Directory.Delete(unzipDir, true);
                }
                ZipHelper.UnZip(info.Source, unzipDir, true);
                // Exceptions from here reach the caller. Packages already copied stay in place,
                // because nothing in this method restores the backup.
                DirectoryHelper.CopyFolder(new DirectoryInfo(unzipDir), new DirectoryInfo(info.Destination));
            }
            LogUtil.Info("升级完成：" + destination);
            return true;
        }

        /// <summary>
        /// 窗体调用的升级：在 lblStatus 上显示正在处理的升级包，并提示结果
        /// </summary>
        public static void Upgrade(string updateFileDir, string destination, string except, Label lblStatus)
        {
            try
            {
                // The progress callback and the rest of the upgrade all run synchronously on the
                // calling UI thread.
                bool upgraded = Upgrade(updateFileDir, destination, except, info =>
                {
                    lblStatus.Text = string.Format("正在升级第 {0} 个升级包：{1}", info.UpdateIndex + 1, Path.GetFileName(info.Source));
                    // Refresh repaints the label at once; otherwise the busy UI thread would not
                    // paint it until the whole upgrade ends.
                    lblStatus.Refresh();
                });
                // False means there was no folder or no package, so nothing was changed and no
                // backup was made.
                if (!upgraded)
                {
                    MessageBox.Show("升级包目录为空或其中没有升级包（*.zip），请重新选择。", "提示");
                    return;
                }
                lblStatus.Text = "升级完成";
                MessageBox.Show("升级完成。", "提示");
            }
            catch (Exception ex)
            {
                // The log gets the whole exception, including its stack trace, while the user sees
                // only its message.
                LogUtil.Warn("升级失败：" + ex);
                lblStatus.Text = "升级失败";
                MessageBox.Show("升级失败：" + ex.Message, "错误");
            }
        }
    }
}
