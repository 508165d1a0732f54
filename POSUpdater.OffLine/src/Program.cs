/*
 * Starts the offline updater as a Windows Forms app with logging set to the POS system type, then
 * opens frmMain or UpdateClientForm depending on whether a service path can be found.
 */
using System;
using System.Windows.Forms;

namespace POSUpdater.OffLine
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            DALLALIN.RMS.Infrastructure.LogUtil.SystemType = DALLALIN.RMS.Infrastructure.LogUtil.LogSystemType.Pos;
            // A null, empty or whitespace-only service path sends the user to UpdateClientForm
            // instead.
            if (!String.IsNullOrWhiteSpace(UpdateUtil.GetServicePath()))
            {
                //可升级的POS机，只存在于安装了门级中心的服务器
                Application.Run(new frmMain());
            }
            else
            {
                Application.Run(new UpdateClientForm());
            }
        }
    }
}
