namespace PDlayer.NCF
{
    /// <summary>
    /// 导出的NCP包中的一个文件：类型、文件名和数据
    /// </summary>
    public class NCPFileInfo
    {
        public NCPFileType FileType { get; set; }
        public string FileName { get; set; }
        public byte[] FileData { get; set; }
    }

    /// <summary>
    /// NCP包中文件的类型
    /// </summary>
    public enum NCPFileType
    {
        /// <summary>
        /// 箱体cfg文件
        /// </summary>
        Cfg,
        /// <summary>
        /// 程序文件
        /// </summary>
        ProgramBin,
        /// <summary>
        /// 程序ini文件
        /// </summary>
        ProgramIni,
        /// <summary>
        /// manifest.json
        /// </summary>
        Manifest,
        /// <summary>
        /// manufacturer.json
        /// </summary>
        Manufacturer
    }
}
