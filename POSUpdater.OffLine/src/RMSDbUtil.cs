/*
 * Reads the store center's database version with a MySQL query for the db_use_version key in
 * system_config. The connection string for that query comes from the Data\Settings.config file
 * under the center's service path. It is cached in a static field once a non-blank value has been
 * loaded.
 */
using System.Linq;
using System.IO;
using MySql.Data.MySqlClient;
using DALLALIN.RMS.Infrastructure;
using Garlavex.Framework.Common;

namespace POSUpdater.OffLine
{
    /// <summary>
    /// 门店中心数据库工具类
    /// </summary>
    public static class RMSDbUtil
    {
        private static string _connectionString=string.Empty;
        
        /// <summary>
        /// 获取门店中心当前版本
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentVersion()
        {
            string sql = @"select `value` from system_config where `key` = 'db_use_version'";
            return ConvertUtil.ToString(MySqlHelper.ExecuteScalar(GetLocalHostConnectionString(), sql), string.Empty);
        }

        /// <summary>
        /// 获取门店中心本地数据库连接地址
        /// </summary>
        /// <returns></returns>
        public static string GetLocalHostConnectionString()
        {
            if (string.IsNullOrWhiteSpace(_connectionString))
            {
                string basePath = UpdateUtil.GetServicePath();
                if (string.IsNullOrWhiteSpace(basePath))
                {
                    // A blank service path returns that same blank value, and nothing is cached.
                    return basePath;
                }
                string configPath = Path.Combine(basePath, "Data", "Settings.config");
                try
                {
                    _connectionString = Settings.LoadSetting(configPath).DBConnectionString;
                }
                catch
                {
                    // Any load failure leaves the cache empty, so the next call reads the settings
                    // file again.
                    _connectionString = string.Empty;
                }
            }

            return _connectionString;
        }

    }
}
