// Stand-in for the Facebook SDK's MiniJSON: JSON text to and from plain dictionaries and lists, done by Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    /// <summary>
    /// Deserialize gives Dictionary&lt;string, object&gt; for objects, List&lt;object&gt; for arrays,
    /// string, long (integers), double (other numbers), bool and null; text that is not JSON gives null.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) {
                return null;
            }

            try {
                using (var reader = new JsonTextReader(new StringReader(json))) {
                    // Strings stay strings (no date guessing) and non-integers become doubles.
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    JToken token = JToken.ReadFrom(reader);
                    // Anything after the first value makes the text invalid.
                    while (reader.Read()) {
                        if (reader.TokenType != JsonToken.Comment) {
                            return null;
                        }
                    }
                    return ToPlain(token);
                }
            } catch (JsonException) {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.None);
        }

        static object ToPlain(JToken token)
        {
            switch (token.Type) {
            case JTokenType.Object:
                var dict = new Dictionary<string, object>();
                foreach (JProperty property in ((JObject)token).Properties()) {
                    dict[property.Name] = ToPlain(property.Value);
                }
                return dict;
            case JTokenType.Array:
                var list = new List<object>();
                foreach (JToken item in (JArray)token) {
                    list.Add(ToPlain(item));
                }
                return list;
            case JTokenType.Integer:
                object value = ((JValue)token).Value;
                // Integers beyond the range of long are read as BigInteger; they become doubles.
                if (value is BigInteger big) {
                    return (double)big;
                }
                return System.Convert.ToInt64(value);
            case JTokenType.Float:
                return System.Convert.ToDouble(((JValue)token).Value);
            case JTokenType.Boolean:
                return (bool)((JValue)token).Value;
            case JTokenType.Null:
            case JTokenType.Undefined:
                return null;
            default:
                // Strings, and anything else a reader can hand back, as text.
                return ((JValue)token).Value == null ? null : System.Convert.ToString(((JValue)token).Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
