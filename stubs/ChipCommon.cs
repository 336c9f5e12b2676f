// Stand-in for the ChipCommon driver-chip plug-in library (not available here): the globally
// selected chip, the chip interface, and ChipModel, a chip whose mode parameters the caller sets.
using System.Collections.Generic;
using ChipCommon.Enums;
using ChipCommon.Interfaces;
using ChipCommon.Model;

namespace ChipCommon
{
    public static class ConstValue
    {
        /// <summary>
        /// The chip whose parameters the parameter bin is built from.
        /// </summary>
        public static IChipCommon NowSelectChipCommon { get; set; }
    }
}

namespace ChipCommon.Enums
{
    public enum TransferState
    {
        UserSave
    }

    public enum FrequencyTypeEnum
    {
        Fixed,
        Range
    }

    public enum FreVerionEnum
    {
        VS200,
        VS300,
        VS200SE
    }
}

namespace ChipCommon.Interfaces
{
    /// <summary>
    /// A driver chip's plug-in for one mode.
    /// </summary>
    public interface IChipCommon
    {
        Dictionary<string, object> GetCurrentModelNCPParam();
        void InitParam(TransferState state);
        List<FrequencyDefault> FrequencyDefaults { get; set; }
        string ModeName { get; set; }
        /// <summary>
        /// The index of the selected frequency in FrequencyDefaults.
        /// </summary>
        int SelectIndex { get; set; }
        ChipPlugin ChipPlugin { get; set; }
    }
}

namespace ChipCommon.Model
{
    public class FrequencyDefault
    {
        public FrequencyTypeEnum FrequencyType { get; set; }
        public float FixedValue { get; set; }
        public float RangeValueMax { get; set; }
    }

    public class ChipPlugin
    {
        public FreVerionEnum VsFreqVersion { get; set; }
    }

    /// <summary>
    /// A chip of one mode, whose refreshRate, grayDepth and scanType the caller sets in NcpParam.
    /// </summary>
    public class ChipModel : IChipCommon
    {
        public Dictionary<string, object> NcpParam { get; set; } = new Dictionary<string, object>();
        public List<FrequencyDefault> FrequencyDefaults { get; set; } = new List<FrequencyDefault>();
        public string ModeName { get; set; }
        public int SelectIndex { get; set; }
        public ChipPlugin ChipPlugin { get; set; }

        public Dictionary<string, object> GetCurrentModelNCPParam()
        {
            return NcpParam;
        }

        /// <summary>
        /// Puts the selected frequency, when there is one, into the mode's refreshRate.
        /// </summary>
        public void InitParam(TransferState state)
        {
            if (FrequencyDefaults != null && SelectIndex >= 0 && SelectIndex < FrequencyDefaults.Count)
            {
                FrequencyDefault frequency = FrequencyDefaults[SelectIndex];
                NcpParam["refreshRate"] = frequency.FrequencyType == FrequencyTypeEnum.Fixed ? frequency.FixedValue : frequency.RangeValueMax;
            }
        }
    }
}
