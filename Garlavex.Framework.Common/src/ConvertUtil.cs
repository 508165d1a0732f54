/*
 * Turns loosely typed values, such as fields read from a database row, into a string or decimal,
 * and falls back to a default the caller gives instead of throwing when the value is missing or
 * can't be parsed.
 */
using System;

namespace Garlavex.Framework.Common
{
    /// <summary>
    /// 类型转换工具类
    /// </summary>
    public static class ConvertUtil
    {
        /// <summary>
        /// 转换为字符串，null 或 DBNull 时返回默认值
        /// </summary>
        public static string ToString(object value, string defaultValue)
        {
            if (value == null || value == DBNull.Value) return defaultValue;
            return value.ToString();
        }

        /// <summary>
        /// 转换为 decimal，无法转换时返回默认值
        /// </summary>
        public static decimal ToDecimal(object value, decimal defaultValue)
        {
            decimal result;
            // DBNull.Value turns into an empty string here, so it fails the parse and yields the
            // default too. Parsing uses the current culture, so "12.5" gives 12.5 where '.' is the
            // decimal separator.
            if (value == null || !decimal.TryParse(value.ToString(), out result)) return defaultValue;
            return result;
        }
    }
}
