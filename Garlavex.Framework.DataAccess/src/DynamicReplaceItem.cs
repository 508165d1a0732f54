using System;
using System.Collections.Generic;

namespace Garlavex.Framework.DataAccess
{
    /// <summary>
    /// 动态SQL替换实体
    /// </summary>
    public class DynamicReplaceItem
    {
        /// <summary>
        /// 替换动态SQL参数源
        /// </summary>
        public Dictionary<String, String> Parameters { get; set; }
        /// <summary>
        /// 替换动态SQL参数维度
        /// </summary>
        public Dictionary<String, String> Dimensions { get; set; }
        /// <summary>
        /// 动态条件
        /// </summary>
        public List<DynamicCondition> DynamicCondition { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public string OrderBy { get; set; }
        /// <summary>
        /// 日期类型
        /// </summary>
        public string DateType { get; set; }
    }


    /// <summary>
    /// One extra filter condition for the dynamic query, kept as field name, operator and value.
    /// All three are plain strings, and this class neither checks nor converts them, so the code
    /// that builds the query text must handle any operator or value it is given.
    /// </summary>
    public class DynamicCondition
    {
        /// <summary>
        /// 动态条件字段名
        /// </summary>
        public string FieldName { get; set; }
        /// <summary>
        /// 动态条件操作符
        /// </summary>
        public string Symbol { get; set; }
        /// <summary>
        /// 动态条件值
        /// </summary>

        public string Value { get; set; }
    }
}
