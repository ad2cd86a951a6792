using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonParcer
{
    public static class JsonParcer
    {
        public static string ToJson(this Dictionary<string, string> dict)
        {
            return JsonConvert.SerializeObject(dict);
        }

        /// <summary> Top-level fields of a JSON object; non-string values are kept as their JSON text </summary>
        public static Dictionary<string, string> FromJson(string json)
        {
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            return JsonConvert.DeserializeObject<Dictionary<string, JToken>>(json, settings)
                .ToDictionary(p => p.Key, p => p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None));
        }
    }
}
