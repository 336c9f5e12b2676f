// Stand-in for the ScanBoardAccessor library, the builder of the receiving card's parameter bin,
// whose binary layout is the card's own. Each bin here is the UTF-8 JSON of what the real one is
// built from: the format, the arguments, the global card's program and the selected chip's mode,
// frequency and parameters.
using System.Text;
using ChipCommon;
using Nova.SampleFrameWork.Utilities;

namespace ScanBoardAccessor.Opration
{
    public class BinOperate
    {
        public byte[] GetV4TlvBinData(bool isMode = false)
        {
            return Build("V4Tlv", isMode, false);
        }

        public byte[] GetV3BinData(bool isMode, bool isSend)
        {
            return Build("V3", isMode, isSend);
        }

        public byte[] GetV3SmartBinData()
        {
            return Build("V3Smart", false, false);
        }

        private static byte[] Build(string format, bool isMode, bool isSend)
        {
            var chip = ConstValue.NowSelectChipCommon;
            return Encoding.UTF8.GetBytes(JsonUtils.ToJson(new
            {
                format,
                isMode,
                isSend,
                Nova.DMLayer.Object.CommonConstValue.Instance.ReceiverCardInstance?.Program?.ProgramName,
                chip?.ModeName,
                chip?.SelectIndex,
                NcpParam = chip?.GetCurrentModelNCPParam()
            }));
        }
    }
}
