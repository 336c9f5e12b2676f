namespace PDlayer.NCF
{
    /// <summary>
    /// Result of exporting a configuration package; only Normal (0) means success, every other
    /// value names the single condition that stopped the export.
    /// </summary>
    public enum ExportErrorCode
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Bin文件不存在
        /// </summary>
        BinError = 1,
        /// <summary>
        /// TLVBin文件不存在
        /// </summary>
        TLVBinError = 2,
        /// <summary>
        /// NoFile文件不存在
        /// </summary>
        NoFile = 3,
        /// <summary>
        /// NoProgarm文件不存在
        /// </summary>
        NoProgarm = 4,
        /// <summary>
        /// NoImagequality文件不存在
        /// </summary>
        NoImagequality   = 5,
        /// <summary>
        /// 亮度设置超上限
        /// </summary>
        LuminanceIllegal = 6
    }
}
