/*
 * Tests for the export paths: NCF and NCP zip files, in-memory cabinet folders and NCP file lists.
 * They check what each .cfg contains, what the manifest holds and the nested Mode.zip per chip
 * mode and frame rate. The tests build cards with TestCards, call NCFOperation, then unzip and
 * parse the results. Tests that redirect the static LibCommon paths restore them in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Common.ImageQuality.CommonData;
using ChipCommon.Enums;
using ChipCommon.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nova.DMLayer.Object.ScanBoard;
using PDLayer.LibManage;
using PDLayer.LibManage.Models;
using Xunit;

namespace PDlayer.NCF.Tests
{
    public class ExportTests : TestCards
    {
        /// <summary>
        /// Supplies the manufacturer name and ID to cabinets whose card has no factory info.
        /// </summary>
        private static readonly NcfPackageUtils.Description Org = new NcfPackageUtils.Description { organization = "Org", organizationID = "42" };

        /// <summary>
        /// Exports the given cards to a dictionary that maps entry names to bytes, discarding the
        /// error code and text.
        /// </summary>
        private Dictionary<string, byte[]> Export(Dictionary<string, ReceiverCard> cards, List<CabinetFile> files = null)
        {
            return NCFOperation.Instance.ExportCabinetFolders(cards, Org, out ExportErrorCode code, out string errorStr, files);
        }

        /// <summary>
        /// Exports a single card and unzips its "&lt;cabinet&gt;.cfg" entry, because a .cfg is
        /// itself a zip archive.
        /// </summary>
        private Dictionary<string, byte[]> Cfg(ReceiverCard card, string cabinet = "A")
        {
            return Unzip(Export(new Dictionary<string, ReceiverCard> { [cabinet] = card })[cabinet + ".cfg"]);
        }

        private static T Json<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
        }

        [Fact]
        public void ExportCabinetList_WritesNcfAndNcpWithEveryEntry()
        {
            foreach (bool isNcp in new[] { false, true })
            {
                string outFile = Path.Combine(Dir, isNcp ? "out.ncp" : "out.ncf");
                Assert.True(NCFOperation.Instance.ExportCabinetList(new Dictionary<string, ReceiverCard> { ["A"] = Card() }, isNcp, outFile, Org, out ExportErrorCode code, out string errorStr, null));
                using (ZipArchive zip = ZipFile.OpenRead(outFile))
                {
                    // The order is: the cabinet's cfg, then the program binary and its INI, then
                    // the manifest and the manufacturer file.
                    Assert.Equal(new[] { "A.cfg", "prog.rbf", "prog.ini", "manifest.json", "manufacturer.json" }, zip.Entries.Select(e => e.FullName));
                    // The program is 4000 identical characters and compresses well, so a
                    // compressed length at least as large as the raw length shows the entry was
                    // stored.
                    ZipArchiveEntry program = zip.GetEntry("prog.rbf");
                    // The .ncp stores its entries; the .ncf compresses them.
                    Assert.Equal(isNcp, program.CompressedLength >= program.Length);
                }
            }
            // A card with an empty or no chip list still exports.
            foreach (List<object> chips in new[] { new List<object>(), null })
            {
                ReceiverCard card = Card();
                card.ChipList = chips;
                Assert.True(NCFOperation.Instance.ExportCabinetList(new Dictionary<string, ReceiverCard> { ["A"] = card }, false, Path.Combine(Dir, "chipless.ncf"), Org, out ExportErrorCode code, out string errorStr, null));
            }
        }

        [Fact]
        public void CardWithoutProgram_StopsEveryExportWithNoProgarm()
        {
            ReceiverCard noName = Card();
            noName.Program.ProgramName = null;
            // Both a blank card, which has no Program, and a card with a null ProgramName fail the
            // same check.
            foreach (ReceiverCard card in new[] { new ReceiverCard(), noName })
            {
                Dictionary<string, ReceiverCard> cards = new Dictionary<string, ReceiverCard> { ["B"] = card };
                Assert.False(NCFOperation.Instance.ExportCabinetList(cards, false, Path.Combine(Dir, "out.ncf"), Org, out ExportErrorCode code, out string errorStr, null));
                Assert.Equal(ExportErrorCode.NoProgarm, code);
                // The message starts with the cabinet key "B". No output file is left behind.
                Assert.Equal("B没有绑定程序库文件", errorStr);
                Assert.False(File.Exists(Path.Combine(Dir, "out.ncf")));

                // The folder and NCP-list exports return null and set the same code.
                Assert.Null(NCFOperation.Instance.ExportCabinetFolders(cards, Org, out code, out errorStr, null));
                Assert.Equal(ExportErrorCode.NoProgarm, code);
                Assert.Null(NCFOperation.Instance.ExportNCPFileData(cards, Org, out code, out errorStr, null));
                Assert.Equal(ExportErrorCode.NoProgarm, code);
            }
        }

        [Fact]
        public void MissingManufacturerFile_GivesNoFile()
        {
            // ManufacturerPath is static, so it is saved and then restored in finally for the
            // tests that follow.
            string manufacturerPath = LibCommon.ManufacturerPath;
            LibCommon.ManufacturerPath = Path.Combine(Dir, "none.json");
            try
            {
                Assert.False(NCFOperation.Instance.ExportCabinetList(new Dictionary<string, ReceiverCard> { ["A"] = Card() }, false, Path.Combine(Dir, "out.ncf"), Org, out ExportErrorCode code, out string errorStr, null));
                Assert.Equal(ExportErrorCode.NoFile, code);
            }
            finally
            {
                LibCommon.ManufacturerPath = manufacturerPath;
            }
        }

        [Fact]
        public void ExportCabinetFolders_HoldsASharedProgramOnce()
        {
            Dictionary<string, byte[]> dict = Export(new Dictionary<string, ReceiverCard> { ["A"] = Card(), ["B"] = Card() });
            // Both cards point at the same prog.rbf and prog.ini, so the program entries appear
            // once, after the first cabinet.
            Assert.Equal(new[] { "A.cfg", "prog.rbf", "prog.ini", "B.cfg", "manifest.json", "manufacturer.json" }, dict.Keys);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Dir, "prog.rbf")), dict["prog.rbf"]);
            Assert.Equal(File.ReadAllBytes(LibCommon.ManufacturerPath), dict["manufacturer.json"]);
        }

        [Fact]
        public void ExportNCPFileData_ListsTheProgramForEachCabinet()
        {
            List<NCPFileInfo> list = NCFOperation.Instance.ExportNCPFileData(new Dictionary<string, ReceiverCard> { ["A"] = Card(), ["B"] = Card() }, Org, out ExportErrorCode code, out string errorStr, null);
            // Unlike the folder export, this list repeats the program binary and INI for every
            // cabinet, then ends with the manifest and the manufacturer file.
            Assert.Equal(new[] { NCPFileType.Cfg, NCPFileType.ProgramBin, NCPFileType.ProgramIni, NCPFileType.Cfg, NCPFileType.ProgramBin, NCPFileType.ProgramIni, NCPFileType.Manifest, NCPFileType.Manufacturer }, list.Select(f => f.FileType));
            Assert.Equal(new[] { "A.cfg", "prog.rbf", "prog.ini", "B.cfg", "prog.rbf", "prog.ini", "manifest.json", "manufacturer.json" }, list.Select(f => f.FileName));
        }

        [Fact]
        public void Cfg_NamesTheBinAndTypesByTheIni()
        {
            ReceiverCard mx = Card("MX");
            Dictionary<string, byte[]> cfg = Cfg(mx);
            // An MX INI gives a V3 "<cabinet>.bin" next to config.json, the card JSON in .rcfgx2
            // and Mode.zip.
            Assert.Equal(new[] { "config.json", "A.bin", "A.rcfgx2", "Mode.zip" }, cfg.Keys);
            Assert.Equal("V3", JObject.Parse(Encoding.UTF8.GetString(cfg["A.bin"]))["format"]);
            Assert.Equal(mx.Program.ProgramName, Json<ReceiverCard>(cfg["A.rcfgx2"]).Program.ProgramName);

            // This rewrites the shared INI with type CX. The CabinetFile that matches the GUID
            // supplies the name and IC type.
            ReceiverCard cx = Card("CX");
            List<CabinetFile> files = new List<CabinetFile> { new CabinetFile { CabinetConfigGuid = cx.CabinetConfigGuid, Name = "Cab", ICType = "IC1" } };
            cfg = Unzip(Export(new Dictionary<string, ReceiverCard> { ["A"] = cx }, files)["A.cfg"]);
            Assert.Equal(new[] { "config.json", "A.tlvBin", "A.rcfgx2", "Mode.zip" }, cfg.Keys);
            Assert.Equal("V4Tlv", JObject.Parse(Encoding.UTF8.GetString(cfg["A.tlvBin"]))["format"]);
            NcfPackageUtils.CfgRoot config = Json<NcfPackageUtils.CfgRoot>(cfg["config.json"]);
            // Each listed file takes its type from the INI's leading type line.
            Assert.Equal(new[] { "A.rcfgx2", "A.tlvBin", "Mode.zip" }, config.files.Select(f => f.fileName));
            Assert.All(config.files, f => Assert.Equal("CX", f.type));
            // cardModel and moduleID come from [basicInfo]. The firmware version is dataVersion
            // "V4.6.1" without the leading V, and curModeName is the selected chip.
            Assert.Equal(new[] { "Cab", "IC1", "A8s", "M-1", "4.6.1", "M1" }, new[] { config.baseInfo.name, config.baseInfo.icType, config.baseInfo.cardModel, config.baseInfo.moduleID, config.baseInfo.firmwareVersion, config.baseInfo.curModeName });
            // frameDelay 2 comes from the INI's [data] section. The refresh rate, gray depth and
            // scan type come from the chip's NcpParam.
            Assert.Equal(new[] { 2, 60, 14, 8 }, new[] { config.baseInfo.frameDelay, config.baseInfo.refreshRate, config.baseInfo.grayDepth, config.baseInfo.scanType });
        }

        [Fact]
        public void MissingIniPath_FallsBackToScanFilePath()
        {
            string scanFilePath = LibCommon.ScanFilePath;
            LibCommon.ScanFilePath = Directory.CreateDirectory(Path.Combine(Dir, "Scan")).FullName;
            try
            {
                ReceiverCard card = Card();
                // After the move, the card's INI path points nowhere. The export finds the same
                // file name under ScanFilePath and writes that path back to the card.
                File.Move(card.Program.ProgramIniFilePath, Path.Combine(LibCommon.ScanFilePath, "prog.ini"));
                Dictionary<string, byte[]> dict = Export(new Dictionary<string, ReceiverCard> { ["A"] = card });
                Assert.Equal(Path.Combine(LibCommon.ScanFilePath, "prog.ini"), card.Program.ProgramIniFilePath);
                Assert.Equal(File.ReadAllBytes(card.Program.ProgramIniFilePath), dict["prog.ini"]);
            }
            finally
            {
                LibCommon.ScanFilePath = scanFilePath;
            }
        }

        [Fact]
        public void Manifest_TakesTheManufacturerFromFactoryInfoElseTheDescription()
        {
            ReceiverCard withFactory = Card();
            withFactory.ConstData.FactoryInfo = new FactoryInfo { Manufacture = "Factory", ManufactureID = "7" };
            // Card A has factory info, while B falls back to Org, giving "Factory"/"7" and then
            // "Org"/"42".
            Dictionary<string, byte[]> dict = Export(new Dictionary<string, ReceiverCard> { ["A"] = withFactory, ["B"] = Card() });
            NcfPackageUtils.NcfPackageRoot manifest = Json<NcfPackageUtils.NcfPackageRoot>(dict["manifest.json"]);
            Assert.Equal(new[] { "Factory", "7", "Org", "42" }, manifest.cabinetPackage.cabinets.SelectMany(c => new[] { c.manufacturername, c.manufacturerId }));
            Assert.Equal("Org", manifest.cabinetPackage.description.organization);
            // The manifest's list order differs from the entry order: the manifest and
            // manufacturer come first, then the cfgs, then the shared program files.
            Assert.Equal(new[] { "manifest.json", "manufacturer.json", "A.cfg", "B.cfg", "prog.rbf", "prog.ini" }, manifest.cabinetPackage.files.Select(f => f.file));
        }

        [Fact]
        public void CalibrationFiles_AreExportedOnceThenCleared()
        {
            ReceiverCard card = Card();
            card.DisplayMarkInfo.BasicTestData = new byte[] { 1 };
            card.DisplayMarkInfo.BasicTestFileName = "basic.bin";
            card.CalibrationReportInfo.LinearData = new byte[] { 2 };
            card.CalibrationReportInfo.LinearFileName = "linear.bin";
            card.CalibrationReportInfo.ColorCouplingData = new byte[] { 3 };
            card.CalibrationReportInfo.ColorCouplingFileName = "color.bin";
            // These are the paths inside the cfg where each blob is written under its file name.
            string[] calibration = { "CabinetAdjustData/DisplayMarkInfo/BasicTest/basic.bin", "CabinetAdjustData/CorrectionInfo/LinearCorrectionInfo/linear.bin", "CabinetAdjustData/CorrectionInfo/ColorCouplingCorrectionInfo/color.bin" };
            Dictionary<string, byte[]> cfg = Cfg(card);
            Assert.Equal(new byte[] { 1, 2, 3 }, calibration.Select(name => cfg[name].Single()));
            // The card's data is cleared after writing, so a second export of the same card holds
            // no calibration entries.
            Assert.Null(card.CalibrationReportInfo.LinearData);
            Assert.DoesNotContain(Cfg(card).Keys, name => name.StartsWith("CabinetAdjustData/"));
        }

        [Fact]
        public void ModeZip_HoldsABinPerModeWithItsParameters()
        {
            // The second chip runs at 120 Hz. Mode.zip holds one "<mode>.bin" per chip plus
            // config.json.
            Dictionary<string, byte[]> modeZip = Unzip(Cfg(Card("MX", Chip("M1"), Chip("M2", 120)))["Mode.zip"]);
            Assert.Equal(new[] { "M1.bin", "M2.bin", "config.json" }, modeZip.Keys);
            Assert.Equal("M2", JObject.Parse(Encoding.UTF8.GetString(modeZip["M2.bin"]))["ModeName"]);
            NcfPackageUtils.MutiModeFileInfo config = Json<NcfPackageUtils.MutiModeFileInfo>(modeZip["config.json"]);
            Assert.Equal(new[] { "M1", "M2" }, config.modeFiles.Select(m => m.modeName));
            // Mode IDs count from 1 in chip order. Only the first chip is selected, and each mode
            // takes its refresh rate from its chip.
            Assert.Equal(new byte[] { 1, 2 }, config.modeFiles.Select(m => m.modeID));
            Assert.Equal(new[] { true, false }, config.modeFiles.Select(m => m.isSelect));
            Assert.Equal(new[] { 60, 120 }, config.modeFiles.Select(m => m.refreshRate));
            Assert.Equal(new[] { 14, 8 }, new[] { config.modeFiles[1].grayDepth, config.modeFiles[1].scanType });
        }

        [Fact]
        public void ModeZip_HoldsABinPerFrameRateOfAVs200Chip()
        {
            ChipModel chip = Chip("M1");
            // A VS200 chip with fixed rates 60 and 120, with index 1 selected.
            chip.ChipPlugin = new ChipPlugin { VsFreqVersion = FreVerionEnum.VS200 };
            chip.FrequencyDefaults.Add(new FrequencyDefault { FrequencyType = FrequencyTypeEnum.Fixed, FixedValue = 60 });
            chip.FrequencyDefaults.Add(new FrequencyDefault { FrequencyType = FrequencyTypeEnum.Fixed, FixedValue = 120 });
            chip.SelectIndex = 1;
            Dictionary<string, byte[]> modeZip = Unzip(Cfg(Card("MX", chip))["Mode.zip"]);
            // A VS200 chip gets a bin for each frame rate, in a folder named after the mode and
            // named by the fixed value.
            Assert.Equal(new[] { "M1/60.bin", "M1/120.bin", "config.json" }, modeZip.Keys);
            // Each per-rate bin is built with that rate as its refreshRate.
            Assert.Equal(120, (int)JObject.Parse(Encoding.UTF8.GetString(modeZip["M1/120.bin"]))["NcpParam"]["refreshRate"]);
            NcfPackageUtils.ModeFile mode = Json<NcfPackageUtils.MutiModeFileInfo>(modeZip["config.json"]).modeFiles.Single();
            Assert.Equal(new[] { "60", "120" }, mode.frameRates.Select(f => f.frameRateName));
            // isSelect follows SelectIndex 1, so 120 is the selected rate.
            Assert.Equal(new[] { false, true }, mode.frameRates.Select(f => f.isSelect));
        }

        [Fact]
        public void ModeZip_CarriesTheBrightnessRecordOfTheModeAndHz()
        {
            ChipModel m1 = Chip("M1"), m2 = Chip("M2"), m3 = Chip("M3");
            foreach (ChipModel chip in new[] { m1, m2, m3 })
            {
                // A Range maximum of 60 sets every mode to 60 Hz, so only records collected at 60
                // Hz match.
                chip.FrequencyDefaults.Add(new FrequencyDefault { FrequencyType = FrequencyTypeEnum.Range, RangeValueMax = 60 });
            }
            ReceiverCard card = Card("MX", m1, m2, m3);
            card.ChipListImageQuality[new CollectModelParent { ModeName = "M1", CollectHz = 60 }] = new ImageEngineCollectInfo { LEDBrightInfo = new LEDBrightInfo { BeforeCorrectBrightness = 812.7, AfterCorrectBrightness = 700.9, MaxBrightness = 812.7 } };
            // A record can also arrive as JSON text; one at another Hz matches nothing.
            card.ChipListImageQuality["{\"ModeName\":\"M2\",\"CollectHz\":60}"] = "{\"LEDBrightInfo\":{\"BeforeCorrectBrightness\":500,\"AfterCorrectBrightness\":400,\"MaxBrightness\":450.2}}";
            // Recorded at 50 Hz while M3 runs at 60 Hz, so it does not match.
            card.ChipListImageQuality[new CollectModelParent { ModeName = "M3", CollectHz = 50 }] = new ImageEngineCollectInfo { LEDBrightInfo = new LEDBrightInfo { MaxBrightness = 1 } };
            List<NcfPackageUtils.ModeFile> modes = Json<NcfPackageUtils.MutiModeFileInfo>(Unzip(Cfg(card)["Mode.zip"])["config.json"]).modeFiles;
            Assert.Equal(new[] { true, true, false }, modes.Select(m => m.isBrightnessOverDive));
            // The pre- and post-correction values are truncated, so 812.7 gives 812 and 700.9
            // gives 700. The current brightness comes from MaxBrightness, rounded, so 812.7 gives
            // 813 and 450.2 gives 450. An unmatched mode gives zeros.
            Assert.Equal(new[] { 812, 700, 813, 500, 400, 450, 0, 0, 0 }, modes.SelectMany(m => new[] { m.brightnessCorrPre, m.brightnessCorrAfter, m.brightnessCur }));
        }
    }
}
