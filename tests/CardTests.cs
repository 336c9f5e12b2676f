/*
 * Tests for choosing a card's chip mode, building its bin JSON, filling its NCP space from a
 * description and base info, and the ASCII, JSON and MD5 helpers. The cards come from the
 * TestCards builders. Tests that read state set by ChangeCardMode call it first, because the
 * selected chip is read from shared static state.
 */
using System;
using System.IO;
using System.Text;
using ChipCommon;
using ChipCommon.Enums;
using ChipCommon.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nova.DMLayer.Object.ScanBoard;
using SI.ControllerMode;
using Xunit;

namespace PDlayer.NCF.Tests
{
    public class CardTests : TestCards
    {
        /// <summary>
        /// Builds a BaseInfo whose names and frameDelay 3 reappear in the SetNCPsoft assertions.
        /// Only the status test varies newStatus and status.
        /// </summary>
        private static NcfPackageUtils.BaseInfo Info(int newStatus = 0, string status = null)
        {
            return new NcfPackageUtils.BaseInfo { name = "Cab", cardModel = "A8s", icType = "IC1", decodeType = "DC1", frameDelay = 3, NewStatus = newStatus, Status = status };
        }

        [Fact]
        public void ChangeCardMode_SelectsAndInitialisesTheChip()
        {
            ChipModel m2 = Chip("M2");
            // The Range maximum of 144 replaces the refreshRate of 60 that Chip set, as the
            // assertion after ChangeCardMode shows.
            m2.FrequencyDefaults.Add(new FrequencyDefault { FrequencyType = FrequencyTypeEnum.Range, RangeValueMax = 144 });
            ReceiverCard card = Card("MX", Chip("M1"), m2);
            NCFOperation.Instance.ChangeCardMode(card, 1);
            Assert.Equal(1, card.SelectChipModelIndex);
            Assert.Same(m2, ConstValue.NowSelectChipCommon);
            Assert.Equal(144f, m2.NcpParam["refreshRate"]);
        }

        [Fact]
        public void Bins_AreOfTheSelectedChipInTheModesFormat()
        {
            ReceiverCard card = Card("MX", Chip("M1"), Chip("M2"));
            Nova.DMLayer.Object.CommonConstValue.Instance.ReceiverCardInstance = card;
            NCFOperation.Instance.ChangeCardMode(card, 1);
            // Parses each bin as UTF-8 JSON and joins five fields, so one assertion checks the
            // format, the mode flag, the send flag, the program and the mode name.
            Func<byte[], string> describe = bin =>
            {
                JObject json = JObject.Parse(Encoding.UTF8.GetString(bin));
                return $"{json["format"]} {json["isMode"]} {json["isSend"]} {json["ProgramName"]} {json["ModeName"]}";
            };
            // MX gives V3 and sends, the two true arguments give V3Smart without sending, and CX
            // gives V4Tlv. The mode variant differs only in isMode. ModeName M2 confirms that the
            // chip at index 1 is used.
            Assert.Equal("V3 False True prog M2", describe(NCFOperation.Instance.GetBinByReceiverCard(card, EquipmentConnectionMode.MX)));
            Assert.Equal("V3Smart False False prog M2", describe(NCFOperation.Instance.GetBinByReceiverCard(card, EquipmentConnectionMode.MX, true, true)));
            Assert.Equal("V4Tlv False False prog M2", describe(NCFOperation.Instance.GetBinByReceiverCard(card, EquipmentConnectionMode.CX)));
            Assert.Equal("V3 True True prog M2", describe(NCFOperation.Instance.GetBinModeByReceiverCard(card, EquipmentConnectionMode.MX)));
            Assert.Equal("V4Tlv True False prog M2", describe(NCFOperation.Instance.GetBinModeByReceiverCard(card, EquipmentConnectionMode.CX)));
        }

        [Fact]
        public void SetNCPsoft_FillsVersionGuidAndNames()
        {
            ReceiverCard card = Card();
            // The solution type id is kept, and the old cabinet name is replaced by Info's name
            // "Cab".
            card.NcpSpace.CabinetSolutionTypeId = 0x1234;
            card.NcpSpace.CabinetName = "old";
            card.ConstData.CabinetConstructionInfo.FilePropertySet.AmendmentNum = "9";
            CnovertNCPsoft.Instance.SetNCPsoft(card, new NcfPackageUtils.Description { organization = "Org" }, Info());
            var space = card.NcpSpace;
            Assert.Equal(new byte[] { 2, 3, 4, 5, 9, 0x5A, 0x10, 3 }, new[] { space.NcpMajorVerSion, space.NcpMinorVerSion, space.NcpReviseVerSion, space.NcpLastVersion, space.NcpModifiedVerSion, space.NCPValidTag, space.NCPSoftSpaceVerision, space.DisplayLatency });
            Assert.True(space.NcpValid);
            Assert.Equal(0x1234, space.CabinetSolutionTypeId);
            Assert.Equal(card.CabinetConfigGuid, space.CabinetGUID);
            Assert.Equal(new[] { "Org", "Cab", "A8s", "IC1", "DC1" }, new[] { space.ManufactureName, space.CabinetName, space.ReceiveCardName, space.DriverICName, space.DecodeICName });
        }

        /// <summary>
        /// A nonzero NewStatus is used as it is. With 0, the Status text decides, and the case
        /// matters: "release" gives 0, while "Release" gives 6.
        /// </summary>
        [Theory]
        [InlineData(9, "Testing", 9)]
        [InlineData(0, "NovaRelease", 7)]
        [InlineData(0, "Testing", 5)]
        [InlineData(0, "Release", 6)]
        [InlineData(0, "release", 0)]
        public void SetNCPsoft_TakesNewStatusBeforeTheStatusText(int newStatus, string status, byte expected)
        {
            ReceiverCard card = Card();
            CnovertNCPsoft.Instance.SetNCPsoft(card, null, Info(newStatus, status));
            Assert.Equal(expected, card.NcpSpace.NCPStatus);
        }

        [Fact]
        public void SetNCPsoft_FallsBackTo1000WithoutGuidOnABadVersion()
        {
            ReceiverCard card = Card();
            // A version that does not split into four numbers.
            card.Program.Version = "V2.x";
            CnovertNCPsoft.Instance.SetNCPsoft(card, null, Info());
            var space = card.NcpSpace;
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, new[] { space.NcpMajorVerSion, space.NcpMinorVerSion, space.NcpReviseVerSion, space.NcpLastVersion });
            // The GUID stays null here, unlike the full case, where it equals the card's GUID.
            Assert.Null(space.CabinetGUID);
            Assert.Null(space.ManufactureName);
        }

        [Fact]
        public void ConvertCardToByte_GivesAndSavesTheCardsJson()
        {
            ReceiverCard card = Card();
            byte[] data = CnovertNCPsoft.Instance.ConvertCardToByte(card);
            Assert.Equal(card.CabinetConfigGuid, JsonConvert.DeserializeObject<ReceiverCard>(Encoding.UTF8.GetString(data)).CabinetConfigGuid);
            // The same bytes are also written to ReceiverCard.json in the application base
            // directory.
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "ReceiverCard.json")));
        }

        [Fact]
        public void StrtoASCII_CutsToMaxWithoutPadding()
        {
            // The output is cut to 4 bytes and is not padded. The non-ASCII character comes back
            // as '?'.
            Assert.Equal("ABCD", CnovertNCPsoft.AsciiToStr(CnovertNCPsoft.Instance.StrtoASCII("ABCDEF", 4)));
            Assert.Equal("A?", CnovertNCPsoft.AsciiToStr(CnovertNCPsoft.Instance.StrtoASCII("A箱", 4)));
        }

        [Fact]
        public void GetMD5ToByteArray_HashesTheUtf8Text()
        {
            // The digest is taken over the UTF-8 bytes of the text and rendered in lowercase hex.
            Assert.Equal("a3be66e11beefde426975eb7d94520be", Convert.ToHexStringLower(CnovertNCPsoft.Instance.GetMD5ToByteArray("箱体配置")));
        }
    }
}
