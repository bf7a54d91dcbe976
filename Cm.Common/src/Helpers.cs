using System.IO;
using Newtonsoft.Json;

namespace Cm.Common
{
    /// <summary>
    /// JSON helpers (Newtonsoft). Blank text or no bytes give default(T).
    /// </summary>
    public static class Helpers
    {
        public static string SerializeToJson(object obj, bool indented = false)
        {
            return JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None);
        }

        public static T DeserializeToObject<T>(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// The bytes are JSON text; a UTF-8 or UTF-16 byte order mark is honoured.
        /// </summary>
        public static T Deserialize<T>(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return default;
            using (var reader = new StreamReader(new MemoryStream(bytes), true))
                return DeserializeToObject<T>(reader.ReadToEnd());
        }
    }
}
