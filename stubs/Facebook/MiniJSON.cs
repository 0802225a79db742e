// Stand-in for the Facebook SDK's MiniJSON: JSON text to and from dictionaries, lists, strings, long, double and bool, by Newtonsoft.Json.
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return Plain(JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None }));
		}

		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		static object Plain(JToken token)
		{
			if (token is JObject) {
				return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
			}
			if (token is JArray) {
				return token.Select(Plain).ToList();
			}
			return ((JValue)token).Value;
		}
	}
}
