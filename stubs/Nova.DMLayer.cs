// Stand-in for the Nova.DMLayer library (not available here): the zip helper (SharpZipLib does
// the zipping), the global card, the hex helper, and the receiver-card model with its NCP soft
// space, holding only the members this library uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Nova.DMLayer.Object.ScanBoard;
using Nova.DMLayer.Object.ScanBoard.Mode;
using Nova.SampleFrameWork.Common;

namespace Nova.DMLayer.Common
{
    public static class ZipUtils
    {
        /// <summary>
        /// A zip in memory with one entry per key of files, deflated at level (0: no compression),
        /// encrypted with password unless it is null, entry names written in entryNameEncoding.
        /// </summary>
        public static byte[] CompressionData(Dictionary<string, byte[]> files, string password, int level, Encoding entryNameEncoding)
        {
            MemoryStream stream = new MemoryStream();
            using (ZipOutputStream zip = new ZipOutputStream(stream, StringCodec.FromEncoding(entryNameEncoding)))
            {
                zip.SetLevel(level);
                zip.Password = password;
                foreach (KeyValuePair<string, byte[]> file in files)
                {
                    // Zip entry names separate folders with '/', so a '\' in a key is turned into one.
                    zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(file.Key)));
                    zip.Write(file.Value, 0, file.Value.Length);
                    zip.CloseEntry();
                }
            }
            return stream.ToArray();
        }
    }
}

namespace Nova.DMLayer.Object
{
    public class CommonConstValue : AbstractService<CommonConstValue>
    {
        /// <summary>
        /// The card whose parameter bin is being built.
        /// </summary>
        public ReceiverCard ReceiverCardInstance { get; set; }
    }
}

namespace Nova.DMLayer.Object.Helper
{
    public static class FileIdHelper
    {
        /// <summary>
        /// The bytes as upper-case hex with no separators; "" for null.
        /// </summary>
        public static string ToHexStrFromByte(byte[] data)
        {
            return data == null ? string.Empty : Convert.ToHexString(data);
        }
    }
}

namespace Nova.DMLayer.Object.ScanBoard
{
    /// <summary>
    /// A receiving card as the cabinet tools hold it.
    /// </summary>
    public class ReceiverCard
    {
        public NcPSoftSpaceMode NcpSpace { get; set; } = new NcPSoftSpaceMode();
        public ProgramInfo Program { get; set; }
        public ConstData ConstData { get; set; } = new ConstData();
        public byte[] CabinetConfigGuid { get; set; }
        /// <summary>
        /// The chip plug-ins, one per mode.
        /// </summary>
        public List<object> ChipList { get; set; }
        /// <summary>
        /// The mode names, in the order of ChipList.
        /// </summary>
        public List<string> Modes { get; set; }
        public int SelectChipModelIndex { get; set; }
        public DisplayMarkInfo DisplayMarkInfo { get; set; } = new DisplayMarkInfo();
        public CalibrationReportInfo CalibrationReportInfo { get; set; } = new CalibrationReportInfo();
        /// <summary>
        /// Brightness records keyed by the mode and frequency they were collected at.
        /// </summary>
        public Dictionary<object, object> ChipListImageQuality { get; set; } = new Dictionary<object, object>();
    }

    /// <summary>
    /// The program (firmware) bound to a card.
    /// </summary>
    public class ProgramInfo
    {
        public string Version { get; set; }
        public string ProgramName { get; set; }
        public string ProgramFilePath { get; set; }
        public string ProgramIniFilePath { get; set; }

        /// <summary>
        /// ProgramName with the extension of ProgramFilePath.
        /// </summary>
        public string ProgramNameWithExtension
        {
            get { return ProgramName + Path.GetExtension(ProgramFilePath); }
        }
    }

    public class ConstData
    {
        public CabinetConstructionInfo CabinetConstructionInfo { get; set; } = new CabinetConstructionInfo();
        public FactoryInfo FactoryInfo { get; set; }
    }

    public class CabinetConstructionInfo
    {
        public FilePropertySet FilePropertySet { get; set; } = new FilePropertySet();
    }

    public class FilePropertySet
    {
        public string AmendmentNum { get; set; }
        public string CabinetReportName { get; set; }
        public string Manufacturer { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public string ReviseContent { get; set; }
        public string EnvirInfo { get; set; }
        public string PulishType { get; set; }
        public string LastUpdateBy { get; set; }
    }

    public class FactoryInfo
    {
        public string Manufacture { get; set; }
        public string ManufactureID { get; set; }
    }

    public class DisplayMarkInfo
    {
        public byte[] BasicTestData { get; set; }
        public string BasicTestFileName { get; set; }
    }

    public class CalibrationReportInfo
    {
        public byte[] LinearData { get; set; }
        public byte[] ColorCouplingData { get; set; }
        public string LinearFileName { get; set; }
        public string ColorCouplingFileName { get; set; }
    }
}

namespace Nova.DMLayer.Object.ScanBoard.Mode
{
    /// <summary>
    /// The NCP soft space of a receiving card.
    /// </summary>
    public class NcPSoftSpaceMode
    {
        public ushort CabinetSolutionTypeId { get; set; }
        public bool NcpValid { get; set; }
        public byte NCPValidTag { get; set; }
        public byte NCPSoftSpaceVerision { get; set; }
        public byte NcpMajorVerSion { get; set; }
        public byte NcpMinorVerSion { get; set; }
        public byte NcpReviseVerSion { get; set; }
        public byte NcpLastVersion { get; set; }
        public byte NcpModifiedVerSion { get; set; }
        public byte NCPStatus { get; set; }
        public byte DisplayLatency { get; set; }
        public byte[] CabinetGUID { get; set; }
        public string ManufactureName { get; set; }
        public string CabinetName { get; set; }
        public string ReceiveCardName { get; set; }
        public string DriverICName { get; set; }
        public string DecodeICName { get; set; }
    }
}
