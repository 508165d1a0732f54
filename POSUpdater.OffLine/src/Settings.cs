/*
 * Reads the store centre's configuration from an XML file by deserializing it into this class. The
 * DBConnectionString property maps to the child element of the same name.
 */
using System.IO;
using System.Xml.Serialization;

namespace DALLALIN.RMS.Infrastructure
{
    /// <summary>
    /// 门店中心配置（Data\Settings.config），形如
    /// &lt;Settings&gt;&lt;DBConnectionString&gt;...&lt;/DBConnectionString&gt;&lt;/Settings&gt;
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// 门店中心数据库连接字符串
        /// </summary>
        public string DBConnectionString { get; set; }

        /// <summary>
        /// 读取配置文件；文件不存在或格式错误时抛出异常
        /// </summary>
        public static Settings LoadSetting(string path)
        {
            // using closes the file stream even when Deserialize throws on malformed XML.
            using (FileStream stream = File.OpenRead(path))
            {
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
            }
        }
    }
}
