/*
 * xUnit tests that run the updater's helpers against the real machine: the service's registry
 * entry under HKLM, a MySQL server, temporary folders and zip packages built on the fly. Each test
 * sets up its own folders with NewFolder and MakeZip, then removes them in a finally block, along
 * with any registry key or database it touched. The upgrade test runs Upgrade in a second
 * AppDomain. Its inputs and results pass between domains through named data slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using POSUpdater.OffLine;
using Xunit;

namespace Garlavex.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// The test deletes and recreates this service key, so its ImagePath is saved first and put
        /// back afterwards.
        /// </summary>
        static readonly string ServiceKey = @"SYSTEM\CurrentControlSet\Services\" + UpdateUtil.ServiceName;

        /// <summary>
        /// Each call makes a new folder under the temp path, named from a GUID in "N" form (32 hex
        /// digits, no hyphens). The caller must delete it.
        /// </summary>
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "garlavex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Arguments alternate between an entry name and its UTF-8 text, so their count must be
        /// even. Disposing the stream writes out the archive and closes the file.
        /// </summary>
        static void MakeZip(string path, params string[] namesAndTexts)
        {
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(namesAndTexts[i]));
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(namesAndTexts[i + 1]);
                    zip.Write(data, 0, data.Length);
                }
            }
        }

        static void Write(string path, string text)
        {
            // Creates the parent folders first, so nested paths such as upg_Bin/old.dll can be
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        // RMSDbUtil caches the connection string for the process, so the cases run in this order
        // in one test: nothing may be cached before the good Settings.config.
        [Fact]
        public void ServicePathAndVersionComeFromTheRegistration()
        {
            // This is null when the key or the value is absent, and then nothing is restored.
            string saved = Registry.LocalMachine.OpenSubKey(ServiceKey)?.GetValue("ImagePath") as string;
            string folder = NewFolder();
            // Uses the first 8 hex digits of a GUID, so repeated runs use different databases.
            string db = "rms_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                // Passing false means a missing key is not an error. With no registration, both
                // calls are expected to return an empty string.
                Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
                Assert.Equal("", UpdateUtil.GetServicePath());
                Assert.Equal("", RMSDbUtil.GetLocalHostConnectionString());

                // ImagePath holds the quoted exe path followed by an argument. GetServicePath must
                // return only the folder, without the quotes, the file name or the argument.
                Registry.LocalMachine.CreateSubKey(ServiceKey).SetValue("ImagePath", "\"" + Path.Combine(folder, "Service.exe") + "\" -service");
                Assert.Equal(folder, UpdateUtil.GetServicePath());

                // A registration with no Settings.config still gives an empty string.
                Assert.Equal("", RMSDbUtil.GetLocalHostConnectionString());
                string config = Path.Combine(folder, "Data", "Settings.config");
                // Truncated XML also gives an empty string, and nothing is cached yet.
                Write(config, "<Settings><DBConnectionString>");
                Assert.Equal("", RMSDbUtil.GetLocalHostConnectionString());

                // Builds a system_config table whose db_use_version row the version lookup is
                // expected to read.
                MySqlHelper.ExecuteNonQuery(TransactionManagerTests.Server, "create database " + db
                    + "; create table " + db + ".system_config (`key` varchar(64), `value` varchar(64))"
                    + "; insert into " + db + ".system_config values ('db_use_version', '2.3.4')");
                // The connection string is the server string plus ";database=" and the new name.
                // It is written only now, so this is the first successful lookup.
                Write(config, "<Settings><DBConnectionString>" + TransactionManagerTests.Server + ";database=" + db + "</DBConnectionString></Settings>");
                Assert.Equal("2.3.4", RMSDbUtil.GetCurrentVersion());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
                if (saved != null) Registry.LocalMachine.CreateSubKey(ServiceKey).SetValue("ImagePath", saved);
                MySqlHelper.ExecuteNonQuery(TransactionManagerTests.Server, "drop database if exists " + db);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Runs inside the "updater" domain through DoCallBack. The target is passed as both the
        /// second and third argument. Each callback is recorded as "UpdateIndex:zip name", and the
        /// list is stored as an array for the caller to read.
        /// </summary>
        static void UpgradeInUpdaterDomain()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            string target = (string)domain.GetData("target");
            var seen = new List<string>();
            domain.SetData("upgraded", UpdateUtil.Upgrade((string)domain.GetData("packages"), target, target,
                info => seen.Add(info.UpdateIndex + ":" + Path.GetFileName(info.Source))));
            domain.SetData("seen", seen.ToArray());
        }

        // The target holds the updater's own folder, as a client's folder does. The upgrade runs
        // in a domain whose base folder ends in a separator, as the program's own does.
        [Fact]
        public void UpgradeBacksUpThenCopiesEachPackageInNameOrder()
        {
            // own is the test's base folder without its trailing separator. target is its parent,
            // so target contains the updater's folder.
            string own = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string target = Path.GetDirectoryName(own);
            string packages = NewFolder();
            // These are the entries this test creates in the shared target; the finally block
            // removes them.
            string[] made = { "upg_a.txt", "upg_Bin", "MySql", "ServiceUpgrate" };
            AppDomain domain = AppDomain.CreateDomain("updater", null, new AppDomainSetup { ApplicationBase = own + Path.DirectorySeparatorChar });
            try
            {
                Write(Path.Combine(target, "upg_a.txt"), "a");
                Write(Path.Combine(target, "upg_Bin", "old.dll"), "old");
                Write(Path.Combine(target, "MySql", "ibdata1"), "db");
                Write(Path.Combine(target, "ServiceUpgrate", "s.exe"), "s");
                // 2.zip is written before 1.zip, so the order checked below follows the names, not
                // creation time. Both packages write a.dll, so 2.zip's "v2" must win, while p.dll
                // exists only in 1.zip.
                MakeZip(Path.Combine(packages, "2.zip"), "upg_Bin/a.dll", "v2");
                MakeZip(Path.Combine(packages, "1.zip"), "upg_Bin/a.dll", "v1", "upg_Bin/Plugins/p.dll", "p1");

                domain.SetData("target", target);
                domain.SetData("packages", packages);
                domain.DoCallBack(UpgradeInUpdaterDomain);

                Assert.True((bool)domain.GetData("upgraded"));
                Assert.Equal(new[] { "0:1.zip", "1:2.zip" }, (string[])domain.GetData("seen"));
                Assert.Equal("v2", File.ReadAllText(Path.Combine(target, "upg_Bin", "a.dll")));
                Assert.Equal("p1", File.ReadAllText(Path.Combine(target, "upg_Bin", "Plugins", "p.dll")));

                // The backup is looked for under the current base folder's Upgrade folder, and the
                // newest file by write time is taken.
                string backup = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upgrade"))
                    .GetFiles("Backup*.zip").OrderBy(f => f.LastWriteTimeUtc).Last().FullName;
                using (var zip = new ZipFile(backup))
                {
                    var names = zip.Cast<ZipEntry>().Select(e => e.Name).ToList();
                    Assert.Contains("upg_a.txt", names);
                    Assert.Contains("upg_Bin/old.dll", names);
                    // The backup must leave out MySql, ServiceUpgrate and the updater's own
                    // folder.
                    Assert.DoesNotContain(names, n => n.StartsWith("MySql") || n.StartsWith("ServiceUpgrate") || n.StartsWith(Path.GetFileName(own)));
                }
            }
            finally
            {
                // The domain is unloaded before its files are removed.
                AppDomain.Unload(domain);
                foreach (string name in made)
                {
                    string path = Path.Combine(target, name);
                    // File.Delete does not throw when the file is already gone.
                    if (Directory.Exists(path)) Directory.Delete(path, true);
                    else File.Delete(path);
                }
                Directory.Delete(packages, true);
            }
        }

        [Fact]
        public void UpgradeWithoutPackagesRunsNothing()
        {
            string target = NewFolder();
            string empty = NewFolder();
            try
            {
                // An empty path and an empty folder both return false. The callback fails the test
                // if it is ever called, and the target must stay empty, so no backup is made
                // either.
                Assert.False(UpdateUtil.Upgrade("", target, "", info => Assert.True(false)));
                Assert.False(UpdateUtil.Upgrade(empty, target, "", info => Assert.True(false)));
                Assert.Empty(Directory.GetFileSystemEntries(target));
            }
            finally
            {
                Directory.Delete(target, true);
                Directory.Delete(empty, true);
            }
        }

        [Fact]
        public void UnZipStaysInsideTargetAndKeepsExistingFilesWithoutOverwrite()
        {
            string root = NewFolder();
            try
            {
                string target = Path.Combine(root, "target");
                Write(Path.Combine(target, "keep.txt"), "old");
                string zip = Path.Combine(root, "p.zip");
                // "../x.dll" points outside the target, keep.txt already exists, and Bin/b.dll is
                // new.
                MakeZip(zip, "../x.dll", "bad", "keep.txt", "new", "Bin/b.dll", "b");

                ZipHelper.UnZip(zip, target, false);

                Assert.False(File.Exists(Path.Combine(root, "x.dll")));
                Assert.Equal("old", File.ReadAllText(Path.Combine(target, "keep.txt")));
                Assert.Equal("b", File.ReadAllText(Path.Combine(target, "Bin", "b.dll")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
