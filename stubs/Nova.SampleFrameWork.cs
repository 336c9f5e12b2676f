// Stand-in for the Nova.SampleFrameWork library (not available here): the service singleton base
// and the JSON helpers that this library calls, the JSON work done by Newtonsoft.Json.
using Newtonsoft.Json;

namespace Nova.SampleFrameWork.Common
{
    /// <summary>
    /// Base of a service class: one shared instance per service type.
    /// </summary>
    public abstract class AbstractService<T> where T : new()
    {
        /// <summary>
        /// The shared instance of T.
        /// </summary>
        public static T Instance { get; } = new T();
    }
}

namespace Nova.SampleFrameWork.Utilities
{
    public static class JsonUtils
    {
        /// <summary>
        /// The object as compact JSON.
        /// </summary>
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// The object as indented JSON.
        /// </summary>
        public static string ToJsonAndFormat(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }
    }
}
