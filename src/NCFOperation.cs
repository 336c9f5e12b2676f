/*
 * Packages receiver-card cabinet configurations for export. For each cabinet it builds a zipped
 * .cfg bundle holding config.json, the current mode's bin, the serialized cabinet file, an
 * optional Mode.zip of per-mode bins and any calibration attachments. The package also holds the
 * shared program bin and ini files, manifest.json and manufacturer.json. The three public exports
 * differ only in output shape: ExportCabinetList compresses everything into one file,
 * ExportCabinetFolders returns the name-to-bytes map, and ExportNCPFileData returns a typed list.
 * BinOperate takes no card, so the code sets card.SelectChipModelIndex and
 * ConstValue.NowSelectChipCommon before each bin, and MutiModeFile leaves the card on its last
 * mode. The description passed to each export is stored in _nCFExtend and read later for cfg files
 * and the manifest, while a card with no program stops the build and reports through _code and
 * _errorStr.
 */
using ChipCommon;
using ChipCommon.Enums;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Commom.Helper;
using Common.ConfigAPPSet;
using Common.ImageQuality.CommonData;
using Common.Log;
using Common.Public.Enums;
using Nova.DMLayer.Common;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.Helper;
using Nova.DMLayer.Object.ScanBoard;
using Nova.DMLayer.Object.ScanBoard.Mode;
using Nova.SampleFrameWork.Common;
using Nova.SampleFrameWork.Utilities;
using PDLayer.LibManage;
using PDLayer.LibManage.Models;
using PDLayer.LibManage.ScanProvider;
using ScanBoardAccessor.Opration;
using SI.ControllerMode;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FrameWork.GlobalCommon.CommonClass.Authorize;

namespace PDlayer.NCF
{
    /// <summary>
    /// Export service that turns a map of cabinet name to ReceiverCard into package entries; the
    /// instance fields below carry state between the public entry points and the private builders,
    /// so overlapping exports on one instance would share them.
    /// </summary>
    public class NCFOperation : AbstractService<NCFOperation>
    {
        /// <summary>
        /// 保存回来后的文件ncp信息
        /// </summary>
        public NcfPackageUtils.Description _nCFExtend = new NcfPackageUtils.Description();
        /// <summary>
        /// Failure code and message set by GetNcfDataDict or GetNcfDataDic when a card has no bound
        /// program; the public exports copy them out only when the builder returns null or empty.
        /// </summary>
        private ExportErrorCode _code = ExportErrorCode.NoFile;
        private string _errorStr = string.Empty;
        /// <summary>
        /// File-name suffixes: .bin marks MX binaries, .tlvBin CX TLV binaries, .rcfgx2 the
        /// serialized cabinet file and .cfg the per-cabinet zip inside the package.
        /// </summary>
        private string _binExtension = ".bin";
        private string _tlvBinExtension = ".tlvBin";
        /// <summary>
        /// Source labels and the version written into each files entry of config.json: cabinet and
        /// bin entries use the cabinet-tools label, the Mode.zip entry uses the mode label, and all
        /// carry the same version string.
        /// </summary>
        private string _cfgSource = "Cabinet tools";
        private string _modeSource = "Mode";
        private string _version = "1.0.0";
        private string _rcfgxExtension = ".rcfgx2";
        private string _cfg = ".cfg";

        /// <summary>
        /// 导出NCP文件(isNcp:false，导出为ncf压缩文件)
        /// </summary>
        public bool ExportCabinetList(Dictionary<string, ReceiverCard> dicRec, bool isNcp, string outFileName, NcfPackageUtils.Description nCFExtend, out ExportErrorCode code, out string errorStr, List<CabinetFile> cabinetFiles)
        {
            // Outputs default to NoFile and empty and change only on the missing-program path
            // below, so an exception leaves code as NoFile.
            code = ExportErrorCode.NoFile;
            errorStr = string.Empty;
            // Stored before building because GetCfgConfingData passes it to SetNCPsoft and
            // GetNcfPackageRoot copies it into the manifest description.
            _nCFExtend = nCFExtend;
            try
            {
                // GetNcfData builds the entry map with GetNcfDataDict and hands it to
                // NcfPackageUtils.CompressionData together with isNcp, which picks the NCP form or
                // the compressed ncf form.
                byte[] pBData = GetNcfData(dicRec, isNcp, cabinetFiles);
                // A null result is reported with the code and message the builder left in the
                // fields, such as NoProgarm with the cabinet key and a note that no program file
                // is bound.
                if (pBData == null)
                {
                    code = _code;
                    errorStr = _errorStr;
                    return false;
                }

                // WriteAllBytes creates or overwrites outFileName; an IO failure lands in the
                // catch and returns false with code still NoFile.
                System.IO.File.WriteAllBytes(outFileName, pBData);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ExportCabinetList", ex);
                return false;
            }
        }

        /// <summary>
        /// 导出NCP文件(isNcp:false，导出为ncf压缩文件),文件夹格式
        /// </summary>
        public Dictionary<string, byte[]> ExportCabinetFolders(Dictionary<string, ReceiverCard> dicRec, NcfPackageUtils.Description nCFExtend, out ExportErrorCode code, out string errorStr, List<CabinetFile> cabinetFiles)
        {
            // Starts as an empty map, so an exception thrown inside GetNcfDataDict returns an
            // empty map, whereas the missing-program path assigns and returns null.
            Dictionary<string, byte[]> dic = new Dictionary<string, byte[]>();
            code = ExportErrorCode.NoFile;
            errorStr = string.Empty;
            _nCFExtend = nCFExtend;
            try
            {
                dic = GetNcfDataDict(dicRec,cabinetFiles);
                // Null and empty are treated alike: both copy the builder's code and message out.
                // A successful GetNcfDataDict always adds manifest.json and manufacturer.json, so
                // a successful map is never empty.
                if ((dic?.Count ?? 0) == 0)
                {
                    code = _code;
                    errorStr = _errorStr;
                    return dic;
                }
            }
            catch (Exception ex)
            {
                // The log caption is shared with ExportCabinetList; code stays NoFile and the map
                // returned is still the empty one.
                LogHelper.WriteLog("ExportCabinetList", ex);
            }
            return dic;
        }

        /// <summary>
        /// 导出NCP文件(isNcp:false，导出为ncf压缩文件),文件夹格式
        /// </summary>
        public List<NCPFileInfo> ExportNCPFileData(Dictionary<string, ReceiverCard> dicRec, NcfPackageUtils.Description nCFExtend, out ExportErrorCode code, out string errorStr, List<CabinetFile> cabinetFiles)
        {
            code = ExportErrorCode.NoFile;
            errorStr = string.Empty;
            _nCFExtend = nCFExtend;
            try
            {
                // Same per-cabinet content as GetNcfDataDict, returned uncompressed as a list
                // whose items are tagged with NCPFileType.
                List<NCPFileInfo> list = GetNcfDataDic(dicRec, cabinetFiles);
                if (list == null)
                {
                    code = _code;
                    errorStr = _errorStr;
                    return null;
                }
                return list;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the caller sees null with code still
                // NoFile.
                LogHelper.WriteLog(new MsgInfo() { Caption = "ExportNCPFileData", Content = "生成NCP文件数据异常，Exception=" + ex.Message,ErrLevel = ErrLevel.Error });
                return null;
            }
        }

        /// <summary>
        /// 各个箱体生成cfg文件数据
        /// </summary>
        private byte[] GetCfgConfingData(ReceiverCard card, string cabName, EquipmentConnectionMode mode, ScanCardIni cardIni, List<CabinetFile> cabinetFiles)
        {
            string referenceFile = null;
            string pcbCabinetPath = null;
            // First candidate is the id-keyed cabinet library file named by the hex form of
            // CabinetConfigGuid; a file named after the cabinet in the same folder also counts as
            // a match.
            string CabinetPath = Path.Combine(LibCommon.CabinetLibByIdPath, FileIdHelper.ToHexStrFromByte(card.CabinetConfigGuid)+_rcfgxExtension);
            // Either match selects the id-based file folders; otherwise the default cabinet
            // library is used. In both branches pcbCabinetPath ends in cabName plus .rcfgx2, and
            // only its file name is used below, as the entry name of the serialized card.
            if (File.Exists(CabinetPath)|| File.Exists(Path.Combine(LibCommon.CabinetLibByIdPath, cabName + _rcfgxExtension)))
            {
                pcbCabinetPath = Path.Combine(LibFileConfig.GetInstance().GetFileConfig().CabinetFileByIdPath, cabName + _rcfgxExtension);
                if (!string.IsNullOrEmpty(card.ConstData.CabinetConstructionInfo.FilePropertySet.CabinetReportName))
                {
                    referenceFile = Path.Combine(LibFileConfig.GetInstance().GetFileConfig().CabinetReportPath, card.ConstData.CabinetConstructionInfo.FilePropertySet.CabinetReportName);
                }
            }
            else
            {
                CabinetPath = Path.Combine(LibCommon.DefaultCabinetLibpath, cabName + _rcfgxExtension);
                pcbCabinetPath = CabinetPath;
                if (!string.IsNullOrEmpty(card.ConstData.CabinetConstructionInfo.FilePropertySet.CabinetReportName))
                {
                    referenceFile = Path.Combine(LibCommon.DefaultCabinetLibpath, card.ConstData.CabinetConstructionInfo.FilePropertySet.CabinetReportName);
                }
            }

            string filebin = string.Empty;
            // MX projects carry the current mode as .bin; every other connection mode, CX
            // included, as .tlvBin. Example: cabinet "A1" in CX gives the entry "A1.tlvBin".
            if (mode == EquipmentConnectionMode.MX)
            {
                filebin = cabName + _binExtension;
            }
            else
            {
                filebin = cabName + _tlvBinExtension;
            }

            Dictionary<string, byte[]> dic = new Dictionary<string, byte[]>();
            // config.json is built before the mode switch below, so its curModeName reflects the
            // mode selected on entry, while refreshRate, grayDepth and scanType come from the
            // first chip.
            NcfPackageUtils.CfgRoot cfg = GetCfgRootInfo(card, cabName, mode, cardIni, cabinetFiles);
            dic.Add("config.json", Encoding.UTF8.GetBytes(JsonUtils.ToJsonAndFormat(cfg)));
            // SetNCPsoft receives the freshly built baseInfo and the stored description before the
            // card is serialized into the .rcfgx2 entry.
            CnovertNCPsoft.Instance.SetNCPsoft(card, _nCFExtend, cfg.baseInfo);
            // Switches to mode 0 before the bin is produced. BinOperate takes no card argument and
            // works from the globally selected chip, which ChangeCardMode sets. A card with no
            // chips keeps the current selection.
            if (card.ChipList != null && card.ChipList.Count > 0)
            {
                ChangeCardMode(card, 0);
            }
            // The top-level bin therefore holds mode 0; GetBinByReceiverCard runs with its
            // defaults, isSend true and smartSet false.
            dic.Add(filebin, GetBinByReceiverCard(card, mode));
            // The card is serialized here, before the calibration arrays below are cleared, so
            // ConvertCardToByte still sees them.
            dic.Add(Path.GetFileName(pcbCabinetPath), CnovertNCPsoft.Instance.ConvertCardToByte(card));

            if (card.ChipList != null && card.ChipList.Count > 0)
            {
                // Mode.zip is built after the top-level bin because MutiModeFile reselects every
                // mode in turn and leaves the card on its last mode.
                dic.Add("Mode.zip", MutiModeFile(card, mode));
            }

            // Each attachment is copied under a CabinetAdjustData subfolder with its stored file
            // name, then set to null on the card itself, so a second export of the same card
            // object no longer includes it. A null or empty array is skipped.
            byte[] basicTestData = card.DisplayMarkInfo.BasicTestData;//基础测试数据
            if (basicTestData != null && basicTestData.Any())
            {
                dic.Add($"CabinetAdjustData/DisplayMarkInfo/BasicTest/" + card.DisplayMarkInfo.BasicTestFileName, basicTestData);
                card.DisplayMarkInfo.BasicTestData = null;
            }

            byte[] linearData = card.CalibrationReportInfo.LinearData;//线性校正
            if (linearData != null && linearData.Any())
            {
                dic.Add($"CabinetAdjustData/CorrectionInfo/LinearCorrectionInfo/" + card.CalibrationReportInfo.LinearFileName, linearData);
                card.CalibrationReportInfo.LinearData = null;
            }

            byte[] colorCouplingData = card.CalibrationReportInfo.ColorCouplingData;//色彩耦合数据
            if (colorCouplingData != null && colorCouplingData.Any())
            {
                dic.Add($"CabinetAdjustData/CorrectionInfo/ColorCouplingCorrectionInfo/" + card.CalibrationReportInfo.ColorCouplingFileName, colorCouplingData);
                card.CalibrationReportInfo.ColorCouplingData = null;
            }

            // The finished per-cabinet map is zipped with UTF-8 passed as the encoding; the bytes
            // become the cabinet's .cfg entry in the package.
            return ZipUtils.CompressionData(dic, null, 0, Encoding.UTF8);
        }

        /// <summary>
        /// 获取箱体的bin文件
        /// </summary>
        public byte[] GetBinByReceiverCard(ReceiverCard card, EquipmentConnectionMode mode, bool isSend = true, bool smartSet = false)
        {
            // The card is not passed on: BinOperate builds from the global selection, so the
            // caller must select the mode first, as ChangeCardMode does.
            byte[] buf = null;
            BinOperate bOp = new BinOperate();
            // Any mode other than MX, CX included, yields V4 TLV data; MX yields V3 smart-set data
            // when smartSet is true, otherwise V3 data with isSend passed through.
            switch (mode)
            {
                default:
                    buf = bOp.GetV4TlvBinData();
                    break;
                case EquipmentConnectionMode.MX:
                    if (smartSet)
                    {
                        buf = bOp.GetV3SmartBinData();
                    }
                    else
                    {
                        buf = bOp.GetV3BinData(false, isSend);
                    }
                    break;
            }
            return buf;
        }

        /// <summary>
        /// 获取config.json信息
        /// </summary>
        /// <param name="card"></param>
        /// <param name="cabName"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        private NcfPackageUtils.CfgRoot GetCfgRootInfo(ReceiverCard card, string cabName, EquipmentConnectionMode mode, ScanCardIni cardIni, List<CabinetFile> cabinetFiles)
        {
            NcfPackageUtils.CfgRoot root = new NcfPackageUtils.CfgRoot();
            // baseInfo starts from the dimensions FileConvert derives from the card and cabinet
            // file list; manufacturer and amendment number are then overwritten from the card's
            // file properties.
            root.baseInfo = FileConvert.CabFileToDimensions(card, cabinetFiles);
            root.baseInfo.manufacture = card.ConstData.CabinetConstructionInfo.FilePropertySet.Manufacturer;
            root.baseInfo.AmendmentNum = card.ConstData.CabinetConstructionInfo.FilePropertySet.AmendmentNum;
            if (card.ChipList != null && card.ChipList.Count > 0)
            {
                IChipCommon iChip = card.ChipList[0] as IChipCommon;
                Dictionary<string, object> ModeData = iChip.GetCurrentModelNCPParam();
                int refreshRate;
                // Each value is converted with ToString and parsed as int: "60" sets 60, while a
                // missing key or text such as "59.94" leaves the value FileConvert produced.
                if (ModeData.ContainsKey("refreshRate") && int.TryParse(ModeData["refreshRate"].ToString(), out refreshRate))
                {
                    root.baseInfo.refreshRate = refreshRate;
                }
                int grayDepth;
                if (ModeData.ContainsKey("grayDepth") && int.TryParse(ModeData["grayDepth"].ToString(), out grayDepth))
                {
                    root.baseInfo.grayDepth = grayDepth;
                }
                int scanType;
                if (ModeData.ContainsKey("scanType") && int.TryParse(ModeData["scanType"].ToString(), out scanType))
                {
                    root.baseInfo.scanType = scanType;
                }
            }
            // The ini fields are copied only when the card has an ini path. The catch swallows any
            // exception, so a failure part way, such as SelectChipModelIndex outside Modes, keeps
            // the fields already assigned and leaves the rest unchanged.
            if (card.Program.ProgramIniFilePath != null)
            {
                try
                {
                    root.baseInfo.cardModel = cardIni?.basicInfo?.type;
                    root.baseInfo.moduleID = cardIni?.basicInfo?.moduleID;
                    // Leading V or v characters are stripped, so "V2.1" becomes "2.1".
                    root.baseInfo.firmwareVersion = cardIni?.data?.dataVersion?.TrimStart('V', 'v');
                    root.baseInfo.firmwareNote = cardIni?.data?.dataNote;
                    // frameDelay falls back to 1 when the ini has no data section.
                    root.baseInfo.frameDelay = cardIni?.data == null ? 1 : cardIni.data.frameDelay;
                    root.baseInfo.type = cardIni?.type;
                    root.baseInfo.curModeName = card.Modes[card.SelectChipModelIndex];
                    root.baseInfo.curFrameName = null;
                }
                catch
                {

                }
            }
            root.files = new List<NcfPackageUtils.FilesItemInCfg>();

            // The type label is "MX" for MX and "CX" for every other mode.
            string type = "CX";
            if (mode == EquipmentConnectionMode.MX)
                type = "MX";
            else if (mode == EquipmentConnectionMode.CX)
                type = "CX";
            // First files entry is the .rcfgx2 cabinet file; its cabinetRcfgxName is the bare
            // cabinet name, whereas the bin entry below repeats the full file name.
            root.files.Add(new NcfPackageUtils.FilesItemInCfg
            {
                fileName = cabName + _rcfgxExtension,
                cabinetRcfgxName = cabName,
                type = type,
                source = _cfgSource,
                version = _version
            });
            // Here only CX gets .tlvBin; MX and any other mode get .bin.
            string defaultExtension = _binExtension;
            if (mode == EquipmentConnectionMode.MX)
                defaultExtension = _binExtension;
            else if (mode == EquipmentConnectionMode.CX)
                defaultExtension = _tlvBinExtension;
            root.files.Add(new NcfPackageUtils.FilesItemInCfg
            {
                fileName = cabName + defaultExtension,
                cabinetRcfgxName = cabName + defaultExtension,
                type = type,
                source = _cfgSource,
                version = _version
            });
            // Mode.zip is listed only when the card has chips, the same condition under which
            // GetCfgConfingData adds the file.
            if (card.ChipList != null && card.ChipList.Count > 0)
            {
                root.files.Add(new NcfPackageUtils.FilesItemInCfg
                {
                    fileName = "Mode.zip",
                    type = type,
                    source = _modeSource,
                    version = _version
                });
            }
            return root;
        }

        /// <summary>
        /// Builds Mode.zip: one bin per mode, or one per frame rate for supported chips, plus a
        /// config.json describing modes, selection, frame rates and brightness. Each mode is
        /// selected on the card and globally in turn, so both end on the last mode.
        /// </summary>
        private byte[] MutiModeFile(ReceiverCard card, EquipmentConnectionMode mode)
        {
            Dictionary<string, byte[]> dic = new Dictionary<string, byte[]>();
            NcfPackageUtils.MutiModeFileInfo mutiModeFile = new NcfPackageUtils.MutiModeFileInfo();
            mutiModeFile.modeFiles = new List<NcfPackageUtils.ModeFile>();
            //生成切菜模式文件的version
            mutiModeFile.version = "1.0";
            //根据当前工程的显示模式（CX或MX）确定二进制文件的后缀名,两个扩展名为官方既定扩展名，不再转换为应用设置
            string binExtension = "";
            // CX gets .tlvBin; MX and every other mode get .bin.
            if (mode == EquipmentConnectionMode.CX)
            {
                binExtension = _tlvBinExtension;
            }
            else
            {
                binExtension = _binExtension;
            }

            var dicCollection = new Dictionary<CollectModelParent, ImageEngineCollectInfo>();
            // Keys and values may already be typed objects or JSON strings; both forms are turned
            // into a lookup from collection key to image-engine info used for brightness below.
            foreach (KeyValuePair<object, object> c in card.ChipListImageQuality)
            {
                CollectModelParent modeKey = null;
                ImageEngineCollectInfo ImageEngineCollectInfo = null;
                if (c.Key is CollectModelParent)
                {
                    modeKey = (CollectModelParent)c.Key;
                }
                else
                {
                    try
                    {
                        // A key that fails to parse skips the pair; a value that fails to parse is
                        // not caught here and ends the build with an exception.
                        modeKey = JsonHelper.FromJson<CollectModelParent>(c.Key.ToString());
                    }
                    catch
                    {
                        continue;
                    }
                }

                if (c.Value is ImageEngineCollectInfo)
                {
                    ImageEngineCollectInfo = (ImageEngineCollectInfo)c.Value;
                }
                else
                {
                    ImageEngineCollectInfo = JsonHelper.FromJson<ImageEngineCollectInfo>(c.Value.ToString());
                }

                // Indexer assignment, so an equal key later in the collection replaces the earlier
                // value instead of throwing.
                dicCollection[modeKey] = ImageEngineCollectInfo;
            }

            // Modes is indexed in step with ChipList, so it needs at least as many names as there
            // are chips.
            for (int i = 0; i < card.ChipList.Count; i++)
            {
                NcfPackageUtils.ModeFile m = new NcfPackageUtils.ModeFile();
                m.modeName = card.Modes[i];
                //不能从0开始，会导致后续模式保存顺序出错
                m.modeID = (byte)(i + 1);
                // Only the first mode is marked selected, the same mode GetCfgConfingData uses for
                // the cabinet's top-level bin.
                if (i == 0)
                    m.isSelect = true;
                mutiModeFile.modeFiles.Add(m);

                IChipCommon iChip = card.ChipList[i] as IChipCommon;
                // Selects this mode on the card and the global chip pointer and reinitializes its
                // parameters; every bin built in this iteration comes from this selection.
                card.SelectChipModelIndex = i;
                ConstValue.NowSelectChipCommon = iChip;
                iChip.InitParam(ChipCommon.Enums.TransferState.UserSave);
                // Brightness defaults: not over-driven and all zero, kept when no matching
                // collection record exists or the lookup throws.
                m.isBrightnessOverDive = false;
                m.brightnessCorrPre = 0;
                m.brightnessCorrAfter = 0;
                m.brightnessCur = 0;
                Dictionary<string, object> ModeData = iChip.GetCurrentModelNCPParam();
                int refreshRate;
                if (ModeData.ContainsKey("refreshRate"))
                {
                    if (int.TryParse(ModeData["refreshRate"].ToString(), out refreshRate))
                    {
                        m.refreshRate = refreshRate;
                    }
                }
                int grayDepth;
                if (ModeData.ContainsKey("grayDepth"))
                {
                    if (int.TryParse(ModeData["grayDepth"].ToString(), out grayDepth))
                    {
                        m.grayDepth = grayDepth;
                    }
                }
                int scanType;
                if (ModeData.ContainsKey("scanType"))
                {
                    if (int.TryParse(ModeData["scanType"].ToString(), out scanType))
                    {
                        m.scanType = scanType;
                    }
                }

                if (card.ChipListImageQuality?.Count > 0)
                {
                    try
                    {
                        float maxHz;
                        // The frequency to match is the first default's fixed value, or its range
                        // maximum when not fixed; a range of 50 to 120 matches a record collected
                        // at 120. The record must also carry the chip's mode name, and the float
                        // comparison is exact.
                        if (iChip.FrequencyDefaults.First().FrequencyType == FrequencyTypeEnum.Fixed)
                        {
                            maxHz = iChip.FrequencyDefaults.First().FixedValue;
                        }
                        else
                        {
                            maxHz = iChip.FrequencyDefaults.First().RangeValueMax;
                        }
                        var brightnessInfo = dicCollection.FirstOrDefault(x => x.Key.ModeName == iChip.ModeName && maxHz == x.Key.CollectHz).Value;
                        if (brightnessInfo != null)
                        {
                            if (brightnessInfo.LEDBrightInfo != null)
                            {
                                LogHelper.WriteLogProgramActionLight($"brightnessInfo：texin {brightnessInfo.LEDBrightInfo.BeforeCorrectBrightness}， unit{brightnessInfo.LEDBrightInfo.AfterCorrectBrightness}", "ImportExportUtils生成切菜模式数据");
                                m.isBrightnessOverDive = true;
                                // Pre- and post-correction brightness are truncated by the int
                                // cast, while the current brightness is rounded: 799.7 gives 799
                                // when cast and 800 when rounded.
                                m.brightnessCorrPre = (int)brightnessInfo.LEDBrightInfo.BeforeCorrectBrightness;
                                m.brightnessCorrAfter = (int)brightnessInfo.LEDBrightInfo.AfterCorrectBrightness;
                                m.brightnessCur = (int)Math.Round(brightnessInfo.LEDBrightInfo.MaxBrightness);
                            }
                        }
                        else
                        {
                            LogHelper.WriteLogProgramActionLight($"brightnessInfo：null", "ImportExportUtils生成切菜模式数据");
                        }
                    }
                    catch
                    {
                        // An empty FrequencyDefaults, where First throws, or any other failure in
                        // the lookup lands here and keeps the defaults.
                        LogHelper.WriteLogProgramActionLight($"brightnessInfo：brightnessInfo未空", "ImportExportUtils生成切菜模式数据");
                    }
                }

                // The chip's selected frame-rate index is saved before the loop below rewrites
                // SelectIndex, so isSelect goes to the entry that was selected on entry.
                int curIndex = iChip.SelectIndex;
                // VS200, VS300 and VS200SE chips with frequency defaults get one bin per frame
                // rate in a folder per mode; every other chip gets a single bin per mode.
                if (iChip.ChipPlugin != null && (iChip.ChipPlugin.VsFreqVersion == FreVerionEnum.VS200 || iChip.ChipPlugin.VsFreqVersion == FreVerionEnum.VS300 || iChip.ChipPlugin.VsFreqVersion == FreVerionEnum.VS200SE) && (iChip.FrequencyDefaults?.Count > 0))
                {
                    m.frameRates = new List<NcfPackageUtils.FrameRate>();
                    for (int j = 0; j < iChip.FrequencyDefaults.Count; j++)
                    {
                        NcfPackageUtils.FrameRate fr = new NcfPackageUtils.FrameRate();
                        fr.frameRateName = iChip.FrequencyDefaults[j].FixedValue.ToString();
                        if (j == curIndex)
                            fr.isSelect = true;
                        else
                            fr.isSelect = false;
                        // Each frame rate is selected and reinitialized before its bin is built;
                        // mode "M1" with fixed value 60 in CX gives "M1\60.tlvBin". Add throws on
                        // a repeated name, such as two modes with the same name.
                        iChip.SelectIndex = j;
                        iChip.InitParam(ChipCommon.Enums.TransferState.UserSave);
                        m.frameRates.Add(fr);
                        dic.Add(m.modeName + @"\" + iChip.FrequencyDefaults[j].FixedValue.ToString() + binExtension, GetBinModeByReceiverCard(card, mode));
                    }
                }
                else
                {
                    // Single bin named after the mode, e.g. "M1.bin" in MX.
                    dic.Add(m.modeName + binExtension, GetBinModeByReceiverCard(card, mode));
                }
            }
            // The mode list is written last, once modeFiles holds every mode and its frame rates.
            dic.Add("config.json", Encoding.UTF8.GetBytes(JsonUtils.ToJsonAndFormat(mutiModeFile)));

            return ZipUtils.CompressionData(dic, null, 0, Encoding.UTF8);
        }

        /// <summary>
        /// 获取箱体的模式数据
        /// </summary>
        public byte[] GetBinModeByReceiverCard(ReceiverCard card, EquipmentConnectionMode mode)
        {
            byte[] buf = null;
            BinOperate bOp = new BinOperate();
            // Same split as GetBinByReceiverCard with the first flag set: V4 TLV for every mode
            // except MX, V3 with both flags true for MX. The card is not used, so the caller
            // selects the mode beforehand.
            switch (mode)
            {
                default:
                    buf = bOp.GetV4TlvBinData(true);
                    break;
                case EquipmentConnectionMode.MX:
                    buf = bOp.GetV3BinData(true, true);
                    break;
            }
            return buf;
        }

        /// <summary>
        /// Builds the package's entry map: a .cfg per cabinet, each distinct program's bin and ini,
        /// then manifest.json and manufacturer.json. Returns null at the first card without a
        /// program name, dropping entries already built.
        /// </summary>
        private Dictionary<string, byte[]> GetNcfDataDict(Dictionary<string, ReceiverCard> dic, List<CabinetFile> cabinetFiles)
        {
            Dictionary<string, byte[]> dict = new Dictionary<string, byte[]>();
            foreach (var item in dic)
            {
                /////////////////// config.stg   /////////////////////////
                if (item.Value?.Program?.ProgramName == null)
                {
                    // The cabinet key is put in the message so the caller can show which cabinet
                    // lacks a program.
                    _code = ExportErrorCode.NoProgarm;
                    _errorStr = item.Key + "没有绑定程序库文件";
                    return null;
                }
                else
                {
                    // A missing ini file is replaced by ProgramName.ini under ScanFilePath and
                    // written back onto the card, so every later read of ProgramIniFilePath,
                    // including the ini copy below, uses the fallback.
                    if (!File.Exists(item.Value.Program.ProgramIniFilePath))
                    {
                        item.Value.Program.ProgramIniFilePath = Path.Combine(LibCommon.ScanFilePath, item.Value.Program.ProgramName + ".ini");
                    }
                }

                // The card is published as the shared current card before any of its data is
                // built.
                Nova.DMLayer.Object.CommonConstValue.Instance.ReceiverCardInstance = item.Value;
                ScanCardIni inicardInfo = IniOperation.GetIniInfo(item.Value.Program.ProgramIniFilePath);
                // MX is the default: a missing ini or an unrecognized type keeps MX, and only a
                // type equal to the CX name switches to CX.
                EquipmentConnectionMode mode = EquipmentConnectionMode.MX;

                if (inicardInfo?.type == CXMXSUType.MX.ToString())
                {
                    mode = EquipmentConnectionMode.MX;
                }
                else if (inicardInfo?.type == CXMXSUType.CX.ToString())
                {
                    mode = EquipmentConnectionMode.CX;
                }

                LogHelper.WriteLog(new MsgInfo() { Content = "导出箱体文件" + JsonUtils.ToJson(item.Value) });
                // Entry named after the cabinet key, e.g. "A1" gives "A1.cfg".
                dict.Add(item.Key + _cfg, GetCfgConfingData(item.Value, item.Key, mode, inicardInfo, cabinetFiles));

                ///////////////// progarmName.bin ////////////////
                if (!string.IsNullOrEmpty(item.Value.Program.ProgramName))
                {
                    // Checked by bin file name, so cabinets that share a program contribute its
                    // bin and ini once; the ini is read from the path resolved above, which may be
                    // the fallback.
                    if (!dict.Keys.Contains(item.Value.Program.ProgramNameWithExtension))
                    {
                        dict.Add(item.Value.Program.ProgramNameWithExtension, File.ReadAllBytes(item.Value.Program.ProgramFilePath));
                        dict.Add(item.Value.Program.ProgramName + ".ini", File.ReadAllBytes(item.Value.Program.ProgramIniFilePath));
                    }
                }
            }

            // Both trailing entries are added after all cabinets; reading ManufacturerPath throws
            // if that file is absent, and the caller's catch handles it.
            dict.Add("manifest.json", Encoding.UTF8.GetBytes(JsonUtils.ToJsonAndFormat(GetNcfPackageRoot(dic))));
            dict.Add("manufacturer.json", System.IO.File.ReadAllBytes(LibCommon.ManufacturerPath));
          
            return dict;
        }

        /// <summary>
        /// 返回各文件数据
        /// </summary>
        private List<NCPFileInfo> GetNcfDataDic(Dictionary<string, ReceiverCard> dic, List<CabinetFile> cabinetFiles)
        {
            List<NCPFileInfo> list_result = new List<NCPFileInfo>();
            foreach (var item in dic)
            {
                // Same checks and mode choice as GetNcfDataDict, without logging the card.
                if (item.Value?.Program?.ProgramName == null)
                {
                    _code = ExportErrorCode.NoProgarm;
                    _errorStr = item.Key + "没有绑定程序库文件";
                    return null;
                }
                else
                {
                    if (!File.Exists(item.Value.Program.ProgramIniFilePath))
                    {
                        item.Value.Program.ProgramIniFilePath = Path.Combine(LibCommon.ScanFilePath, item.Value.Program.ProgramName + ".ini");
                    }
                }

                Nova.DMLayer.Object.CommonConstValue.Instance.ReceiverCardInstance = item.Value;
                ScanCardIni inicardInfo = IniOperation.GetIniInfo(item.Value.Program.ProgramIniFilePath);
                EquipmentConnectionMode mode = EquipmentConnectionMode.MX;

                if (inicardInfo?.type == CXMXSUType.MX.ToString())
                {
                    mode = EquipmentConnectionMode.MX;
                }
                else if (inicardInfo?.type == CXMXSUType.CX.ToString())
                {
                    mode = EquipmentConnectionMode.CX;
                }
                list_result.Add(new NCPFileInfo() { FileType = NCPFileType.Cfg, FileName = item.Key + _cfg, FileData = GetCfgConfingData(item.Value, item.Key, mode, inicardInfo, cabinetFiles) });

                ///////////////// progarmName.bin ////////////////
                if (!string.IsNullOrEmpty(item.Value.Program.ProgramName))
                {
                    // Unlike the map version there is no de-duplication: a program shared by three
                    // cabinets appears three times as bin and ini items.
                    list_result.Add(new NCPFileInfo() { FileType = NCPFileType.ProgramBin, FileName = item.Value.Program.ProgramNameWithExtension, FileData = File.ReadAllBytes(item.Value.Program.ProgramFilePath) });
                    list_result.Add(new NCPFileInfo() { FileType = NCPFileType.ProgramIni, FileName = item.Value.Program.ProgramName + ".ini", FileData = File.ReadAllBytes(item.Value.Program.ProgramIniFilePath) });
                }
            }
            // Manifest and manufacturer items close the list, as in the map version.
            list_result.Add(new NCPFileInfo() { FileType = NCPFileType.Manifest, FileName = "manifest.json", FileData = Encoding.UTF8.GetBytes(JsonUtils.ToJsonAndFormat(GetNcfPackageRoot(dic))) });
            list_result.Add(new NCPFileInfo() { FileType = NCPFileType.Manufacturer, FileName = "manufacturer.json", FileData = System.IO.File.ReadAllBytes(LibCommon.ManufacturerPath) });
            return list_result;
        }

        private byte[] GetNcfData(Dictionary<string, ReceiverCard> dic, bool isNcp, List<CabinetFile> cabinetFiles)
        {

            Dictionary<string, byte[]> dict = GetNcfDataDict(dic, cabinetFiles);
            // A null map from the missing-program path is handed on unchanged together with isNcp.
            return NcfPackageUtils.CompressionData(dict, isNcp);
        }

        /// <summary>
        /// Builds manifest.json: tool version, the logged-in user's name, phone and factory, a copy
        /// of the stored description, a cabinet record per card and a typed file list.
        /// </summary>
        private NcfPackageUtils.NcfPackageRoot GetNcfPackageRoot(Dictionary<string, ReceiverCard> dic)
        {
            NcfPackageUtils.NcfPackageRoot root = new NcfPackageUtils.NcfPackageRoot();
            root.CabineToolVersion = AppConfigHelp.GetVersion();

            //历史导入导出工具数据
            root.cabinetPackage = new NcfPackageUtils.CabinetPackage();
            Authorizing authorizing = FrameWork.GlobalCommon.CommonConst.CommonConstValue.Instance.Authorizing;
            root.ImportAuthor = authorizing.UserName;
            root.PhoneNumber = authorizing.UserPhoneNumber;
            root.FactoryName = authorizing.FactoryName;
            root.cabinetPackage.description = new NcfPackageUtils.Description();
            // With no stored description the manifest keeps a fresh empty one.
            _nCFExtend?.CopyTo(root.cabinetPackage.description);

            #region 历史工程导出导出数据

            root.cabinetPackage.cabinets = new List<NcfPackageUtils.CabinetsItem>();
            root.cabinetPackage.files = new List<NcfPackageUtils.FilesItem>();
            NcfPackageUtils.FilesItem itemMIni = new NcfPackageUtils.FilesItem
            {
                type = "manifest",
                file = "manifest.json"
            };
            // File list order: manifest, manufacturer, one cabinetConfig per cabinet, then each
            // distinct firmware bin and each distinct ini.
            root.cabinetPackage.files.Add(itemMIni);

            NcfPackageUtils.FilesItem itemMFacturers = new NcfPackageUtils.FilesItem
            {
                type = "manufacturer",
                file = "manufacturer.json"
            };
            root.cabinetPackage.files.Add(itemMFacturers);

            HashSet<string> firmwareSet = new HashSet<string>();
            HashSet<string> iniSet = new HashSet<string>();
            // One timestamp taken before the loop, so every cabinet gets the same pulishTime.
            DateTime lastUpdateTime = DateTime.Now;
            foreach (var item in dic)
            {
                if (!string.IsNullOrEmpty(item.Value.Program.ProgramName))
                {
                    firmwareSet.Add(item.Value.Program.ProgramNameWithExtension);
                    iniSet.Add(item.Value.Program.ProgramName + ".ini");
                }
                NcfPackageUtils.FilesItem itemFile = new NcfPackageUtils.FilesItem
                {
                    type = "cabinetConfig",
                    file = item.Key + _cfg
                };
                NcfPackageUtils.CabinetsItem cabItem = new NcfPackageUtils.CabinetsItem();
                // Manufacturer comes from the card's factory info when present, otherwise from the
                // stored description's organization fields, which are null when no description was
                // stored.
                if (item.Value.ConstData != null && item.Value.ConstData.FactoryInfo != null)
                {
                    cabItem.manufacturername = item.Value.ConstData.FactoryInfo.Manufacture;
                    cabItem.manufacturerId = item.Value.ConstData.FactoryInfo.ManufactureID;
                }
                else
                {
                    cabItem.manufacturername = _nCFExtend?.organization;
                    cabItem.manufacturerId = _nCFExtend?.organizationID;
                }


                cabItem.@class = "cabinet";
                cabItem.name = item.Key;
                cabItem.cfgName = item.Key + _cfg;
                cabItem.firmwareFile = item.Value.Program.ProgramNameWithExtension;
                cabItem.revision = item.Value.ConstData.CabinetConstructionInfo.FilePropertySet.AmendmentNum;
                cabItem.author = item.Value.ConstData.CabinetConstructionInfo.FilePropertySet.Author;
                cabItem.note = item.Value.ConstData.CabinetConstructionInfo.FilePropertySet.Description;
                cabItem.reviseContent = item.Value.ConstData.CabinetConstructionInfo.FilePropertySet.ReviseContent;
                cabItem.envirInfo = item.Value.ConstData.CabinetConstructionInfo.FilePropertySet.EnvirInfo;
                cabItem.pulishType = item.Value.ConstData.CabinetConstructionInfo.FilePropertySet.PulishType;
                cabItem.pulishTime = lastUpdateTime;
                // lastUpdateBy falls back to "---" when any link of the chain or the value itself
                // is null.
                cabItem.lastUpdateBy = item.Value.ConstData?.CabinetConstructionInfo?.FilePropertySet?.LastUpdateBy ?? "---";
                root.cabinetPackage.cabinets.Add(cabItem);
                root.cabinetPackage.files.Add(itemFile);
            }
            foreach (string item in firmwareSet)
            {
                NcfPackageUtils.FilesItem itemFile = new NcfPackageUtils.FilesItem
                {
                    type = "firmware",
                    file = item
                };
                root.cabinetPackage.files.Add(itemFile);
            }
            foreach (string item in iniSet)
            {
                NcfPackageUtils.FilesItem itemFile = new NcfPackageUtils.FilesItem
                {
                    type = "ini",
                    file = item
                };
                root.cabinetPackage.files.Add(itemFile);
            }

            #endregion

            return root;
        }

        /// <summary>
        /// Collects the program file paths of cabinets with a non-empty program name; the set keeps
        /// a shared program once.
        /// </summary>
        private HashSet<string> GetProgramFilePath(Dictionary<string, ReceiverCard> dic)
        {
            HashSet<string> firmwareSet = new HashSet<string>();
            foreach (var item in dic)
            {
                if (!string.IsNullOrEmpty(item.Value.Program.ProgramName))
                {
                    firmwareSet.Add(item.Value.Program.ProgramFilePath);
                }
            }
            return firmwareSet;
        }

        /// <summary>
        /// Selects mode index on the card and globally and reinitializes that chip with UserSave. A
        /// chip that is not IChipCommon leaves everything unchanged, and an index outside ChipList
        /// throws.
        /// </summary>
        public void ChangeCardMode(ReceiverCard card, int index)
        {
            IChipCommon iChip = card.ChipList[index] as IChipCommon;
            if (iChip != null)
            {
                card.SelectChipModelIndex = index;
                ConstValue.NowSelectChipCommon = iChip;
                iChip.InitParam(TransferState.UserSave);
            }
        }
    }
}
