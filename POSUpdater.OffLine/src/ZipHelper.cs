/*
 * Packs a directory tree into a zip archive and extracts zip archives back to disk through
 * SharpZipLib streams. ZipFileDirectory opens the output stream and hands it to ZipStep. ZipStep
 * walks the tree recursively and carries a relative prefix, so entry names mirror the folder
 * layout. It also skips the two named subfolders of the except path and the running application's
 * own folder. UnZip reads entries in archive order and recreates folders and files under a target
 * directory. It uses IsInsideDirectory to drop any entry whose resolved path falls outside that
 * directory.
 */
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;

namespace POSUpdater.OffLine
{
    public class ZipHelper
    {
        /// <summary>
        /// 压缩多层目录
        /// </summary>
        /// <param name="strDirectory">目录</param>
        /// <param name="zipedFile">压缩后的文件名</param>
        /// <param name="except">其下的 MySql 和 ServiceUpgrate 目录不压缩</param>
        public static void ZipFileDirectory(string strDirectory, string zipedFile, string except = "")
        {
            // File.Create replaces any existing archive, and disposing the zip stream first
            // finishes the archive before the file is closed.
            using (FileStream fileStream = File.Create(zipedFile))
            {
                using (ZipOutputStream s = new ZipOutputStream(fileStream))
                {
                    DALLALIN.RMS.Infrastructure.LogUtil.Info("压缩多层目录");
                    // The root starts with an empty prefix, so top-level items get bare names.
                    // except is trimmed so that Path.Combine yields the exact full paths that
                    // ZipStep compares against.
                    ZipStep(strDirectory, s, "", except.TrimEnd(Path.DirectorySeparatorChar));
                }
            }
        }

        /// <summary>
        /// 递归压缩
        /// </summary>
        /// <param name="strDirectory">The STR directory.</param>
        /// <param name="s">The ZipOutputStream Object.</param>
        /// <param name="parentPath">该目录的父级目录.</param>
        private static void ZipStep(string strDirectory, ZipOutputStream s, string parentPath, string except)
        {
            DALLALIN.RMS.Infrastructure.LogUtil.Info("递归遍历目录" + strDirectory);
            // An empty strDirectory would fail on this index, so callers must pass a non-empty
            // path.
            if (strDirectory[strDirectory.Length - 1] != Path.DirectorySeparatorChar)
            {
                strDirectory += Path.DirectorySeparatorChar;
            }
            // One checksum object serves every file in this folder and is reset before each file.
            Crc32 crc32 = new Crc32();

            // Entries come back as full paths under strDirectory, so they are compared whole
            // against the excluded paths below and cut at the last separator to build entry names.
            string[] filenames = Directory.GetFileSystemEntries(strDirectory);
            foreach (string file in filenames)// 遍历所有的文件和目录
            {
                // Only an exact full-path match is skipped: except must be given without a
                // trailing separator (the caller trims it) and the updater folder must match
                // BaseDirectory with its trailing separator removed.
                if (file.Equals(Path.Combine(except, "MySql"))
                    || file.Equals(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))
                    || file.Equals(Path.Combine(except, "ServiceUpgrate")))
                {
                    continue;
                }
                if (Directory.Exists(file)) // 先当作目录处理如果存在
                {
                    // 空目录  
                    if (Directory.GetFileSystemEntries(file).Length == 0)
                    {
                        // An empty folder gets its own entry ending in a separator, since a folder
                        // with no files would otherwise leave nothing in the archive.
                        ZipEntry entry = new ZipEntry(parentPath + file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1) + Path.DirectorySeparatorChar);
                        s.PutNextEntry(entry);
                    }
                    else
                    {
                        string pPath = parentPath;
                        pPath += file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                        pPath += Path.DirectorySeparatorChar;
                        // pPath carries the relative prefix, e.g. "Bin/Plugins/", so nested files
                        // keep their folder in the entry name.
                        ZipStep(file, s, pPath, except);
                    }
                }
                else // 否则直接压缩文件
                {
                    // 打开要压缩的文件
                    using (FileStream fs = File.OpenRead(file))
                    {
                        // The whole file is read into memory so that its size and CRC can be set
                        // on the entry before PutNextEntry writes the entry header.
                        byte[] buffer = new byte[fs.Length];
                        fs.Read(buffer, 0, buffer.Length);
                        ZipEntry entry = new ZipEntry(parentPath + file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1));

                        // Entries are stamped with the time of zipping, not the file's own
                        // modification time.
                        entry.DateTime = DateTime.Now;
                        entry.Size = fs.Length;

                        fs.Close();
                        // Reset clears the previous file's checksum carried in the shared
                        // instance.
                        crc32.Reset();
                        crc32.Update(buffer);
                        entry.Crc = crc32.Value;
                        s.PutNextEntry(entry);
                        s.Write(buffer, 0, buffer.Length);
                    }
                }
            }
        }

        /// <summary>
        /// 解压缩一个 zip 文件。
        /// </summary>
        /// <param name="zipedFile">The ziped file.</param>
        /// <param name="directory">解压到的目录.</param>
        /// <param name="overWrite">是否覆盖已存在的文件.</param>
        public static void UnZip(string zipedFile, string directory, bool overWrite)
        {
            DALLALIN.RMS.Infrastructure.LogUtil.Info("解压缩一个 zip 文件" + zipedFile);
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipedFile)))
            {
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // An entry name ending in a separator has an empty file name, e.g.
                    // "Bin/Plugins/" gives "" while "Bin/a.dll" gives "a.dll". This empty name
                    // selects the folder branch below.
                    string directoryName = "";
                    string pathToZip = theEntry.Name;
                    string fileName = Path.GetFileName(pathToZip);
                    // 如果解压到的目录不存在，则创建完整目录
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    if (fileName != "")
                    {
                        directoryName = Path.GetDirectoryName(pathToZip);
                        fileName = Path.Combine(directory, directoryName, fileName);

                        // A name such as "../x.dll" resolves above the target directory and is
                        // skipped with a warning instead of being written.
                        if (!IsInsideDirectory(directory, fileName))
                        {
                            DALLALIN.RMS.Infrastructure.LogUtil.Warn("跳过解压目录之外的条目：" + pathToZip);
                            continue;
                        }

                        if (!Directory.Exists(Path.Combine(directory, directoryName)))
                        {
                            Directory.CreateDirectory(Path.Combine(directory, directoryName));
                        }

                        // An existing file is written only when overWrite is set. Otherwise its
                        // data is left unread and is passed over by the next GetNextEntry.
                        if ((File.Exists(fileName) && overWrite) || (!File.Exists(fileName)))
                        {
                            using (FileStream streamWriter = File.Create(fileName))
                            {
                                int size = 2048;
                                byte[] data = new byte[size];
                                while (true)
                                {
                                    // Read returns 0 at the end of the current entry, not of the
                                    // whole archive, which ends this loop per file.
                                    size = s.Read(data, 0, data.Length);

                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                streamWriter.Close();
                            }
                        }
                    }
                    else if (!IsInsideDirectory(directory, Path.Combine(directory, pathToZip)))
                    {
                        DALLALIN.RMS.Infrastructure.LogUtil.Warn("跳过解压目录之外的条目：" + pathToZip);
                    }
                    else if (!Directory.Exists(Path.Combine(directory, pathToZip)))
                    {
                        Directory.CreateDirectory(Path.Combine(directory, pathToZip));
                    }
                }
                s.Close();
            }
        }

        /// <summary>
        /// Both paths are made absolute, stripped of trailing separators, then given exactly one. A
        /// base of C:\out becomes "C:\out\", so C:\outer\f becomes "C:\outer\f\" and is rejected,
        /// while the base folder itself counts as inside. The comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
