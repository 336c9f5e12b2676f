// Stand-in for the PDLayer.LibManage library (not available here): the cabinet library paths,
// the cabinet files, the conversion of a cabinet file to the config's base info, and the reader
// of a program's INI file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nova.DMLayer.Object.ScanBoard;
using Nova.SampleFrameWork.Utilities;
using PDLayer.LibManage.Models;
using PDlayer.NCF;

namespace PDLayer.LibManage
{
    /// <summary>
    /// The library paths, under Lib in the app's base directory unless set.
    /// </summary>
    public static class LibCommon
    {
        private static readonly string LibPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lib");

        public static string CabinetLibByIdPath { get; set; } = Path.Combine(LibPath, "CabinetById");
        public static string DefaultCabinetLibpath { get; set; } = Path.Combine(LibPath, "Cabinet");
        public static string ScanFilePath { get; set; } = Path.Combine(LibPath, "Scan");
        public static string ManufacturerPath { get; set; } = Path.Combine(LibPath, "manufacturer.json");
    }

    public class FileConfig
    {
        public string CabinetFileByIdPath { get; set; }
        public string CabinetReportPath { get; set; }
    }

    public class LibFileConfig
    {
        private static readonly LibFileConfig instance = new LibFileConfig();

        public static LibFileConfig GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The library folders as they are set now.
        /// </summary>
        public FileConfig GetFileConfig()
        {
            return new FileConfig
            {
                CabinetFileByIdPath = LibCommon.CabinetLibByIdPath,
                CabinetReportPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lib", "CabinetReport")
            };
        }
    }

    public static class FileConvert
    {
        public static string ToJson(object obj)
        {
            return JsonUtils.ToJson(obj);
        }

        /// <summary>
        /// A new base info filled from the cabinet file whose CabinetConfigGuid equals the card's;
        /// empty when none does.
        /// </summary>
        public static NcfPackageUtils.BaseInfo CabFileToDimensions(ReceiverCard card, List<CabinetFile> files)
        {
            NcfPackageUtils.BaseInfo baseInfo = new NcfPackageUtils.BaseInfo();
            CabinetFile file = files?.FirstOrDefault(f => f.CabinetConfigGuid != null && card.CabinetConfigGuid != null && f.CabinetConfigGuid.SequenceEqual(card.CabinetConfigGuid));
            if (file != null)
            {
                baseInfo.name = file.Name;
                baseInfo.icType = file.ICType;
                baseInfo.decodeType = file.DecodeType;
                baseInfo.Status = file.Status;
                baseInfo.NewStatus = file.NewStatus;
            }
            return baseInfo;
        }
    }
}

namespace PDLayer.LibManage.Models
{
    /// <summary>
    /// A cabinet file of the library.
    /// </summary>
    public class CabinetFile
    {
        public byte[] CabinetConfigGuid { get; set; }
        public string Name { get; set; }
        public string ICType { get; set; }
        public string DecodeType { get; set; }
        public string Status { get; set; }
        public int NewStatus { get; set; }
    }
}

namespace PDLayer.LibManage.ScanProvider
{
    /// <summary>
    /// A program's INI file: the keys before any section, [basicInfo] and [data].
    /// </summary>
    public class ScanCardIni
    {
        public string type { get; set; }
        public BasicInfo basicInfo { get; set; }
        public Data data { get; set; }
    }

    public class BasicInfo
    {
        public string type { get; set; }
        public string moduleID { get; set; }
    }

    public class Data
    {
        public string dataVersion { get; set; }
        public string dataNote { get; set; }
        public int frameDelay { get; set; }
    }

    public static class IniOperation
    {
        /// <summary>
        /// Reads the INI file at path; null when there is none. A section missing from the file
        /// leaves its object null.
        /// </summary>
        public static ScanCardIni GetIniInfo(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            sections[string.Empty] = current;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out current))
                    {
                        current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections[name] = current;
                    }
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    current[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }

            ScanCardIni ini = new ScanCardIni { type = Value(sections[string.Empty], "type") };
            if (sections.TryGetValue("basicInfo", out Dictionary<string, string> basicInfo))
            {
                ini.basicInfo = new BasicInfo { type = Value(basicInfo, "type"), moduleID = Value(basicInfo, "moduleID") };
            }
            if (sections.TryGetValue("data", out Dictionary<string, string> data))
            {
                int.TryParse(Value(data, "frameDelay"), out int frameDelay);
                ini.data = new Data { dataVersion = Value(data, "dataVersion"), dataNote = Value(data, "dataNote"), frameDelay = frameDelay };
            }
            return ini;
        }

        private static string Value(Dictionary<string, string> section, string key)
        {
            return section.TryGetValue(key, out string value) ? value : null;
        }
    }
}
