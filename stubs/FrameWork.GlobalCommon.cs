// Stand-in for the FrameWork.GlobalCommon library (not available here): saving the card as JSON,
// and the sign-in state. It is a sign-in stand-in: nobody is signed in, so the user's name, phone
// number and factory stay null until the caller's own sign-in sets them.
using System;
using System.IO;
using FrameWork.GlobalCommon.CommonClass.Authorize;
using Nova.SampleFrameWork.Common;
using Nova.SampleFrameWork.Utilities;

namespace FrameWork.GlobalCommon
{
    public static class JsonFileOperation
    {
        /// <summary>
        /// Writes the card as JSON to ReceiverCard.json in the app's base directory, replacing it.
        /// </summary>
        public static void SaveReceiverCard<T>(T card)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReceiverCard.json"), JsonUtils.ToJson(card));
        }
    }
}

namespace FrameWork.GlobalCommon.CommonClass.Authorize
{
    /// <summary>
    /// The signed-in user.
    /// </summary>
    public class Authorizing
    {
        public string UserName { get; set; }
        public string UserPhoneNumber { get; set; }
        public string FactoryName { get; set; }
    }
}

namespace FrameWork.GlobalCommon.CommonConst
{
    public class CommonConstValue : AbstractService<CommonConstValue>
    {
        public Authorizing Authorizing { get; set; } = new Authorizing();
    }
}
