// Stand-in for the application's Common library (not available here): JSON reading, the app
// version, the image-quality collection records, logging to a daily file, and the CX/MX enum.
using System;
using System.IO;
using Newtonsoft.Json;

namespace Commom.Helper
{
    public static class JsonHelper
    {
        /// <summary>
        /// Reads a T from JSON text.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

namespace Common.ConfigAPPSet
{
    public static class AppConfigHelp
    {
        /// <summary>
        /// The version of this library's assembly.
        /// </summary>
        public static string GetVersion()
        {
            return typeof(AppConfigHelp).Assembly.GetName().Version.ToString();
        }
    }
}

namespace Common.ImageQuality.CommonData
{
    /// <summary>
    /// The mode and frequency a brightness record was collected at.
    /// </summary>
    public class CollectModelParent
    {
        public string ModeName { get; set; }
        public float CollectHz { get; set; }
    }

    public class ImageEngineCollectInfo
    {
        public LEDBrightInfo LEDBrightInfo { get; set; }
    }

    public class LEDBrightInfo
    {
        public double BeforeCorrectBrightness { get; set; }
        public double AfterCorrectBrightness { get; set; }
        public double MaxBrightness { get; set; }
    }
}

namespace Common.Log
{
    public enum ErrLevel
    {
        Info,
        Error
    }

    public class MsgInfo
    {
        public string Caption { get; set; }
        public string Content { get; set; }
        public ErrLevel ErrLevel { get; set; }
    }

    /// <summary>
    /// Appends one timestamped line per call to Log/yyyyMMdd.log under the app's base directory.
    /// </summary>
    public static class LogHelper
    {
        public static void WriteLog(string caption, Exception ex)
        {
            Append(ErrLevel.Error, caption, ex?.ToString());
        }

        public static void WriteLog(MsgInfo msg)
        {
            Append(msg.ErrLevel, msg.Caption, msg.Content);
        }

        public static void WriteLogProgramActionLight(string content, string caption)
        {
            Append(ErrLevel.Info, caption, content);
        }

        private static void Append(ErrLevel level, string caption, string content)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            Directory.CreateDirectory(dir);
            DateTime now = DateTime.Now;
            File.AppendAllText(Path.Combine(dir, now.ToString("yyyyMMdd") + ".log"),
                $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {caption}: {content}{Environment.NewLine}");
        }
    }
}

namespace Common.Public.Enums
{
    public enum CXMXSUType
    {
        MX,
        CX
    }
}
