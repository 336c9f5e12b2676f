/*
 * Holds the classes written as the JSON of a package: manifest.json (NcfPackageRoot down through
 * CabinetPackage to its description, cabinets and files), each cabinet cfg's config.json (CfgRoot
 * with BaseInfo and FilesItemInCfg) and Mode.zip's config.json (MutiModeFileInfo, ModeFile,
 * FrameRate). It also packs a map of entry names to bytes into package zip bytes. The classes
 * carry no serializer attributes, so with default settings each property name, casing and spelling
 * included, is its JSON key, and renaming a property changes the key that is written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nova.DMLayer.Common;

namespace PDlayer.NCF
{
    /// <summary>
    /// The package model written as JSON into .ncf/.ncp packages, and the packing of their entries.
    /// </summary>
    public static class NcfPackageUtils
    {
        /// <summary>
        /// 包的描述：组织名称和ID
        /// </summary>
        public class Description
        {
            public string organization { get; set; }
            public string organizationID { get; set; }

            /// <summary>
            /// Copies both fields into target.
            /// </summary>
            public void CopyTo(Description target)
            {
                // target must not be null, or this throws NullReferenceException; a field that is
                // null here overwrites the target's value with null.
                target.organization = organization;
                target.organizationID = organizationID;
            }
        }

        /// <summary>
        /// 箱体cfg中config.json的基本信息
        /// </summary>
        public class BaseInfo
        {
            public string name { get; set; }
            public string cardModel { get; set; }
            public string icType { get; set; }
            public string decodeType { get; set; }
            public string Status { get; set; }
            public int NewStatus { get; set; }
            public string manufacture { get; set; }
            public string AmendmentNum { get; set; }
            public string moduleID { get; set; }
            public string firmwareVersion { get; set; }
            public string firmwareNote { get; set; }
            public int frameDelay { get; set; }
            public string type { get; set; }
            public string curModeName { get; set; }
            public string curFrameName { get; set; }
            public int refreshRate { get; set; }
            public int grayDepth { get; set; }
            public int scanType { get; set; }
        }

        /// <summary>
        /// 箱体cfg中的config.json
        /// </summary>
        public class CfgRoot
        {
            public BaseInfo baseInfo { get; set; }
            public List<FilesItemInCfg> files { get; set; }
        }

        /// <summary>
        /// 箱体cfg中的文件记录
        /// </summary>
        public class FilesItemInCfg
        {
            public string fileName { get; set; }
            public string cabinetRcfgxName { get; set; }
            public string type { get; set; }
            public string source { get; set; }
            public string version { get; set; }
        }

        /// <summary>
        /// Mode.zip中的config.json
        /// </summary>
        public class MutiModeFileInfo
        {
            public string version { get; set; }
            public List<ModeFile> modeFiles { get; set; }
        }

        /// <summary>
        /// 一个模式的记录
        /// </summary>
        public class ModeFile
        {
            public string modeName { get; set; }
            /// <summary>
            /// modeID is a byte, so mode IDs can only run from 0 to 255.
            /// </summary>
            public byte modeID { get; set; }
            public bool isSelect { get; set; }
            public bool isBrightnessOverDive { get; set; }
            public int brightnessCorrPre { get; set; }
            public int brightnessCorrAfter { get; set; }
            public int brightnessCur { get; set; }
            public int refreshRate { get; set; }
            public int grayDepth { get; set; }
            public int scanType { get; set; }
            public List<FrameRate> frameRates { get; set; }
        }

        /// <summary>
        /// 一个模式下的帧频
        /// </summary>
        public class FrameRate
        {
            public string frameRateName { get; set; }
            public bool isSelect { get; set; }
        }

        /// <summary>
        /// 包中的manifest.json
        /// </summary>
        public class NcfPackageRoot
        {
            public string CabineToolVersion { get; set; }
            public string ImportAuthor { get; set; }
            public string PhoneNumber { get; set; }
            public string FactoryName { get; set; }
            public CabinetPackage cabinetPackage { get; set; }
        }

        public class CabinetPackage
        {
            public Description description { get; set; }
            public List<CabinetsItem> cabinets { get; set; }
            public List<FilesItem> files { get; set; }
        }

        public class FilesItem
        {
            public string type { get; set; }
            public string file { get; set; }
        }

        public class CabinetsItem
        {
            public string manufacturername { get; set; }
            public string manufacturerId { get; set; }
            /// <summary>
            /// class is a C# keyword, so the @ lets the property be named class; its name, and with
            /// default settings its JSON key, is class without the @.
            /// </summary>
            public string @class { get; set; }
            public string name { get; set; }
            public string cfgName { get; set; }
            public string firmwareFile { get; set; }
            public string revision { get; set; }
            public string author { get; set; }
            public string note { get; set; }
            public string reviseContent { get; set; }
            public string envirInfo { get; set; }
            public string pulishType { get; set; }
            /// <summary>
            /// pulishTime is a non-nullable DateTime, so when it is never set it holds
            /// DateTime.MinValue and that value is what gets written.
            /// </summary>
            public DateTime pulishTime { get; set; }
            public string lastUpdateBy { get; set; }
        }

        /// <summary>
        /// 将包中的文件打包：isNcp为true时不压缩(.ncp)，否则压缩(.ncf)。dict为null时返回null
        /// </summary>
        public static byte[] CompressionData(Dictionary<string, byte[]> dict, bool isNcp)
        {
            // A null map yields null rather than an empty zip, so the result needs a null check
            // before use.
            if (dict == null)
            {
                return null;
            }
            // Level 0 stores entries uncompressed for .ncp and level 9 deflates hardest for .ncf;
            // the null password leaves entries unencrypted, and names are encoded as UTF-8. Each
            // key becomes one entry name with any '\' turned into '/', so a key of "Cfg\a.cfg"
            // lands as a.cfg inside the folder Cfg.
            return ZipUtils.CompressionData(dict, null, isNcp ? 0 : 9, Encoding.UTF8);
        }
    }
}
