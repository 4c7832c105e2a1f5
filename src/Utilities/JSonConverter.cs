/*
 * Converts objects to JSON and back with Newtonsoft defaults, so BaseConfig.ToString gives compact
 * one-line JSON.
 */
using Newtonsoft.Json;

namespace Utilities
{
    public static class JSonConverter
    {
        public static string ConvertObjectToJSon(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T ConvertJSonToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
