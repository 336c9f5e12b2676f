/*
 * Fills a receiver card's NcpSpace block from values taken out of an NCF package, and offers
 * helpers that turn strings and cards into bytes. SetNCPsoft replaces the card's NcpSpace with a
 * fresh object, keeping only the cabinet solution type id. It then fills in the version, status
 * and name fields, calling ConvertMode.UpdateCardSoft partway through. The other methods are
 * standalone conversions: ASCII with truncation, ASCII decoding, saving a card and returning its
 * UTF-8 JSON, and the MD5 of a string.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Nova.SampleFrameWork.Common;
using Nova.DMLayer.Object.ScanBoard;
using Nova.DMLayer.Object.ScanBoard.Mode;
using Nova.SampleFrameWork.Utilities;
using FrameWork.GlobalCommon;
using System.Xml.Serialization;
using PDLayer.LibManage;
using PDlayer.Send;

namespace PDlayer.NCF
{
    public class CnovertNCPsoft : AbstractService<CnovertNCPsoft>
    {
        #region 导入NCF文件提取出来的数据转化为NCPsoft的数据
        /// <summary>
        /// 导入NCF文件提取出来的数据转化为NCPsoft的数据
        /// </summary>
        /// <param name="card"></param>
        /// <param name="nCFExtend"></param>
        /// <param name="baseInfo"></param>
        public void SetNCPsoft(ReceiverCard card, NcfPackageUtils.Description nCFExtend, NcfPackageUtils.BaseInfo baseInfo)
        {
            if (card != null)
            {
                // The id is read before NcpSpace is replaced, because the new object would not
                // carry it; it is written back once the valid tag and space version are set.
                ushort cabinetSolutionTypeId = card.NcpSpace.CabinetSolutionTypeId;
                card.NcpSpace = new NcPSoftSpaceMode();
                card.NcpSpace.NcpValid = true;
                card.NcpSpace.NCPValidTag = 0x5A;
                card.NcpSpace.NCPSoftSpaceVerision = 0x10;//版本号保留(固定为0x10
                card.NcpSpace.CabinetSolutionTypeId = cabinetSolutionTypeId;
                try
                {
                    string[] Version = card.Program.Version.TrimStart(new char[] { 'V', 'v' }).Split('.');
                    card.NcpSpace.NcpMajorVerSion = (byte)Convert.ToInt32(Version[0]);
                    card.NcpSpace.NcpMinorVerSion = (byte)Convert.ToInt32(Version[1]);
                    card.NcpSpace.NcpReviseVerSion = (byte)Convert.ToInt32(Version[2]);
                    card.NcpSpace.NcpLastVersion = (byte)Convert.ToInt32(Version[3]);
                    card.NcpSpace.NcpModifiedVerSion = (byte)Convert.ToInt32(card.ConstData.CabinetConstructionInfo.FilePropertySet.AmendmentNum);
                    card.NcpSpace.CabinetGUID = card.CabinetConfigGuid;
                }
                catch
                {
                    card.NcpSpace.NcpMajorVerSion = 0x01;
                    card.NcpSpace.NcpMinorVerSion = 0x00;
                    card.NcpSpace.NcpReviseVerSion = 0x00;
                    card.NcpSpace.NcpLastVersion = 0x00;
                }

                // A nonzero NewStatus wins. Otherwise the status text picks 0x07, 0x05 or 0x06,
                // and any other text leaves NCPStatus at the fresh object's default.
                if (baseInfo.NewStatus != 0)
                {
                    card.NcpSpace.NCPStatus = (byte)baseInfo.NewStatus;//NCPStatus保存软件状态
                }
                else
                {
                    if (baseInfo.Status == "NovaRelease")
                    {
                        card.NcpSpace.NCPStatus = 0x07;
                    }
                    if (baseInfo.Status == "Testing")
                    {
                        card.NcpSpace.NCPStatus = 0x05;
                    }
                    if (baseInfo.Status == "Release")
                    {
                        card.NcpSpace.NCPStatus = 0x06;
                    }

                }

                if (nCFExtend != null)
                {
                    card.NcpSpace.ManufactureName = nCFExtend.organization;
                }
                // The name and latency fields below are assigned after this call, so they end up
                // holding the baseInfo values whatever the call does to them.
                ConvertMode.UpdateCardSoft(card);
                card.NcpSpace.CabinetName = baseInfo.name;
                card.NcpSpace.ReceiveCardName = baseInfo.cardModel;
                card.NcpSpace.DriverICName = baseInfo.icType;
                card.NcpSpace.DecodeICName = baseInfo.decodeType;
                card.NcpSpace.DisplayLatency = (byte)baseInfo.frameDelay;

            }
        }
        #endregion

        #region  NCPsoft区域数据格式化及其他相关方法
        public NcPSoftSpaceMode ConvertDatatoSpace(byte[] data)
        {
            NcPSoftSpaceMode Space = new NcPSoftSpaceMode();
            return Space;
        }


        /// <summary>
        /// 将string按ASCII转化为byte[]
        /// </summary>
        /// <param name="xmlStr"></param>
        /// <param name="maxLenth"></param>
        /// <returns></returns>
        public byte[] StrtoASCII(string xmlStr, int maxLenth)
        {

            // Encoding.ASCII turns each non-ASCII character into '?'. Output longer than maxLenth
            // is cut, so "ABCDE" with 3 gives "ABC". Shorter output is returned as is, without
            // padding.
            byte[] r = Encoding.ASCII.GetBytes(xmlStr);
            if (r.Length > maxLenth)
            {
                byte[] ret = new byte[maxLenth];
                Array.Copy(r, 0, ret, 0, maxLenth);
                return ret;
            }
            else
                return r;
        }

        /// <summary>
        /// 对Byte[]进行ASCII转化为字符串
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static string AsciiToStr(byte[] buf)
        {
            // Bytes above 0x7F decode as '?', and zero bytes stay in the string as '\0'
            // characters.
            return Encoding.ASCII.GetString(buf);
        }

        /// <summary>
        /// 保存接收卡并将其JSON转化为UTF8字节
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        public byte[] ConvertCardToByte(ReceiverCard card)
        {
            // The card is saved through JsonFileOperation before its JSON bytes are built, so
            // every call also performs a save.
            JsonFileOperation.SaveReceiverCard<ReceiverCard>(card);
            string json = FileConvert.ToJson(card);
            return Encoding.UTF8.GetBytes(json);
        }

        /// <summary>
        /// 计算一个字符串的md5的值
        /// </summary>
        /// <param name="encypStr"></param>
        /// <returns></returns>
        public byte[] GetMD5ToByteArray(string encypStr)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] encypData, hashData;
            try
            {
                // Normally the UTF-8 bytes are hashed, so "中" contributes three bytes. A null
                // string throws here, is caught, and throws again in the GBK path.
                encypData = Encoding.GetEncoding("utf-8").GetBytes(encypStr);
            }
            catch (Exception)
            {
                encypData = Encoding.GetEncoding("gbk").GetBytes(encypStr);
            }

            // MD5 always yields a 16-byte array.
            hashData = md5.ComputeHash(encypData);
            md5.Clear();
            return hashData;
        }
        #endregion
    }
}
