/*
 * Recursively copies a folder tree into a target folder, creating any missing target folders and
 * overwriting files already there. When overwriting a file throws an I/O error, the existing
 * target file is renamed aside in the same folder and the copy is retried.
 */
using System;
using System.IO;
using System.Linq;

namespace POSUpdater.OffLine
{
    static class DirectoryHelper
    {
        public static void CopyFolder(DirectoryInfo from, DirectoryInfo to)
        {
            if (!from.Exists)
            {
                return;
            }

            // Taken once per call, so every file set aside in this folder shares one suffix, while
            // each nested call takes its own value.
            string tickCount = Environment.TickCount.ToString();
            // 目标文件夹不存在的时候,进行创建
            if (!to.Exists)
            {
                to.Create();
            }

            var directories = from.GetDirectories();
            foreach (var item in directories)
            {
                CopyFolder(item, new DirectoryInfo(Path.Combine(to.FullName, item.Name)));
            }

            foreach (var file in from.GetFiles())
            {
                try
                {
                    DALLALIN.RMS.Infrastructure.LogUtil.Info("复制文件：" + file.FullName + "到" + Path.Combine(to.FullName, file.Name));
                    File.Copy(file.FullName, Path.Combine(to.FullName, file.Name), true);
                }
                catch (IOException)
                {
                    DALLALIN.RMS.Infrastructure.LogUtil.Warn("目标文件" + file.Name + "正在被使用，使用更名替换");
                    // The held file is renamed in place, e.g. a.dll with tick 12345 becomes
                    // ___bak12345a.dllupdate, which frees the name for the retried copy.
                    File.Move(Path.Combine(to.FullName, file.Name), Path.Combine(to.FullName, "___bak" + tickCount + file.Name + "update"));
                    File.Copy(file.FullName, Path.Combine(to.FullName, file.Name), true);
                }
            }
        }
    }
}
