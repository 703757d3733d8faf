/*
 * Static JSON helpers that use Newtonsoft.Json default settings; DeserializeJsonTo is an extension
 * method, callable on any string.
 */
using Newtonsoft.Json;

namespace Meltalix
{
    /// <summary>
    /// JSON in and out through Newtonsoft.Json.
    /// </summary>
    public static class SerializationService
    {
        public static string SerializationToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T DeserializeJsonTo<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
