/*
 * Reads a whole file into a byte array and writes a byte array to a file, creating it or
 * truncating an existing one. Both methods close their reader or writer and the stream in finally,
 * even when the read or write throws.
 */
using System.IO;

namespace Garlavex.Framework.Common
{
    /// <summary>
    /// 文件操作类
    /// </summary>
    public class FileUtil
    {
        /// <summary>
        /// 获取文件数据
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>文件里的数据</returns>
        public static byte[] GetFile(string fileName)
        {
            FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(stream);
            try
            {
                // The array is sized from the stream's length when the file was opened.
                return br.ReadBytes((int)stream.Length);
            }
            finally
            {
                br.Close();
                stream.Close();
                br = null;
                stream = null;
            }
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="fileContent">文件数据</param>
        /// <param name="fileName">文件存放名</param>
        public static void SeveFile(byte[] fileContent, string fileName)
        {
            FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(stream);
            try
            {
                bw.Write(fileContent);
            }
            finally
            {
                // Flushed before closing so that buffered bytes reach the file.
                bw.Flush();
                bw.Close();
                stream.Close();
                bw = null;
                stream = null;
            }
        }
    }
}
