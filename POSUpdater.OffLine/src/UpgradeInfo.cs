namespace POSUpdater.OffLine
{
    /// <summary>
    /// 更新升级包的文件过程控制
    /// </summary>
    public class UpgradeInfo
    {
        /// <summary>
        /// 更新包所在目录
        /// </summary>
        public string UpdateFileDir { get; set; }

        /// <summary>
        /// 源文件路径
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 目标文件路径
        /// </summary>
        public string Destination { get; set; }

        /// <summary>
        /// 当前更新包的位置
        /// </summary>
        public int UpdateIndex { get; set; }
    }
}
