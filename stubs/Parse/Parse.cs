// Stand-in for the Parse SDK (the game's server): Facebook login and the cloud function fetchAppState, answered at once from memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Parse
{
	public class ParseObject
	{
		readonly Dictionary<string, object> fields = new Dictionary<string, object>();

		public object this[string key] {
			get { return fields[key]; }
			set { fields[key] = value; }
		}

		public bool ContainsKey(string key)
		{
			return fields.ContainsKey(key);
		}

		public T Get<T>(string key)
		{
			return (T)fields[key];
		}

		public ICollection<string> Keys { get { return fields.Keys; } }

		public override string ToString()
		{
			return JsonConvert.SerializeObject(fields);
		}
	}

	public class ParseUser : ParseObject { }

	public class ParseException : Exception
	{
		public enum ErrorCode { OtherCause = -1 }

		public ParseException(string message) : base(message) { }

		/// <summary>
		/// Always OtherCause here, where the SDK gives the code of each failure.
		/// </summary>
		public ErrorCode Code { get { return ErrorCode.OtherCause; } }
	}

	public static class ParseFacebookUtils
	{
		internal static string userId;

		public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration)
		{
			// Checks only that the id and token are non-empty and ignores expiration; the SDK has
			// the server verify the login.
			if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(accessToken)) {
				return Task.FromException<ParseUser>(new ParseException("Facebook login needs a user id and a token"));
			}
			ParseFacebookUtils.userId = userId;
			return Task.FromResult(new ParseUser());
		}
	}

	public static class ParseCloud
	{
		static readonly Dictionary<string, Dictionary<string, object>> statistics = new Dictionary<string, Dictionary<string, object>>();

		/// <summary>
		/// fetchAppState: the uploaded parameters["events"] are added to the logged-in user's
		/// statistics (BestHand and HighScore keep the largest); the answer holds statistics and sessions.
		/// </summary>
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			// The name is never checked: every name runs the fetchAppState logic here, where the
			// SDK calls the named cloud function.
			if (ParseFacebookUtils.userId == null) {
				return Task.FromException<T>(new ParseException(name + " needs a logged-in user"));
			}
			if (!statistics.ContainsKey(ParseFacebookUtils.userId)) {
				statistics[ParseFacebookUtils.userId] = new Dictionary<string, object>();
			}
			var stats = statistics[ParseFacebookUtils.userId];
			object events = null;
			if (parameters != null && parameters.TryGetValue("events", out events)) {
				foreach (IDictionary<string, object> e in (IEnumerable)events) {
					string key = (string)e["key"];
					long value = Convert.ToInt64(e["value"]);
					if (stats.ContainsKey(key)) {
						value = key.EndsWith(".BestHand") || key.EndsWith(".HighScore") ? Math.Max(value, (long)stats[key]) : value + (long)stats[key];
					}
					stats[key] = value;
				}
			}
			var state = new ParseObject();
			state["statistics"] = new Dictionary<string, object>(stats);
			state["sessions"] = new Dictionary<string, object>();
			return Task.FromResult((T)(object)state);
		}
	}
}
