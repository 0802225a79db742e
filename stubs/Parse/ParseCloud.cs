// Stand-in for the Parse SDK's ParseCloud: runs the game's cloud function "fetchAppState" against per-user state kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseCloud
    {
        class AppState
        {
            public readonly Dictionary<string, object> Statistics = new Dictionary<string, object>();
            public readonly Dictionary<string, object> Sessions = new Dictionary<string, object>();
        }

        static readonly object gate = new object();
        static readonly Dictionary<string, AppState> statesByUserId = new Dictionary<string, AppState>();

        /// <summary>
        /// A finished task. "fetchAppState" folds parameters["events"] (GameEvents
        /// {"type": "GameEvent", "key": "&lt;GameMode&gt;.&lt;Difficulty&gt;.&lt;StatisticType&gt;", "value": n})
        /// into the current user's statistics and answers a ParseObject with copies of
        /// "statistics" and "sessions". Faulted with a ParseException when no user is logged in,
        /// the function is unknown or an event is malformed (then nothing is folded).
        /// </summary>
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            try {
                ParseUser user = ParseUser.CurrentUser;
                if (user == null) {
                    throw new ParseException(ParseException.ErrorCode.SessionMissing, "Cloud function " + name + " needs a logged-in user");
                }
                if (name != "fetchAppState") {
                    throw new ParseException(ParseException.ErrorCode.UnknownFunction, "Unknown cloud function: " + name);
                }
                object result = FetchAppState(user, parameters);
                if (!(result is T)) {
                    throw new ParseException(ParseException.ErrorCode.OtherCause, "Cloud function " + name + " answers a ParseObject, not " + typeof(T).Name);
                }
                return Task.FromResult((T)result);
            } catch (ParseException e) {
                Console.Error.WriteLine("[Parse stand-in] " + name + " failed: " + e.Message);
                return Task.FromException<T>(e);
            }
        }

        static ParseObject FetchAppState(ParseUser user, IDictionary<string, object> parameters)
        {
            var updates = ReadEvents(parameters);

            lock (gate) {
                AppState state;
                if (!statesByUserId.TryGetValue(user.ObjectId, out state)) {
                    state = new AppState();
                    statesByUserId[user.ObjectId] = state;
                }

                foreach (var update in updates) {
                    object current;
                    if (!state.Statistics.TryGetValue(update.Key, out current)) {
                        state.Statistics[update.Key] = update.Value;
                    } else if (update.KeepLargest) {
                        if (Compare(update.Value, current) > 0) {
                            state.Statistics[update.Key] = update.Value;
                        }
                    } else {
                        state.Statistics[update.Key] = Add(current, update.Value);
                    }
                }

                var answer = new ParseObject("AppState");
                answer.ObjectId = user.ObjectId;
                answer["statistics"] = new Dictionary<string, object>(state.Statistics);
                answer["sessions"] = new Dictionary<string, object>(state.Sessions);
                Console.Error.WriteLine("[Parse stand-in] fetchAppState for " + user.ObjectId + ": " + updates.Count + " event(s) folded");
                return answer;
            }
        }

        struct StatisticUpdate
        {
            public string Key;
            public object Value;      // long, or double for a non-integral number
            public bool KeepLargest;
        }

        /// <summary>All GameEvents of the call, checked before any is applied.</summary>
        static List<StatisticUpdate> ReadEvents(IDictionary<string, object> parameters)
        {
            var updates = new List<StatisticUpdate>();
            object eventsObject;
            if (parameters == null || !parameters.TryGetValue("events", out eventsObject) || eventsObject == null) {
                return updates;
            }
            var events = eventsObject as IEnumerable;
            if (events == null || eventsObject is string) {
                throw Invalid("\"events\" must be a list of event dictionaries");
            }

            int index = 0;
            foreach (object item in events) {
                var appEvent = item as IDictionary<string, object>;
                if (appEvent == null) {
                    throw Invalid("event " + index + " is not a dictionary");
                }
                object type;
                appEvent.TryGetValue("type", out type);
                if (!"GameEvent".Equals(type)) {
                    Console.Error.WriteLine("[Parse stand-in] skipping event " + index + " of type " + (type ?? "(none)"));
                    index++;
                    continue;
                }

                object keyObject, valueObject;
                appEvent.TryGetValue("key", out keyObject);
                appEvent.TryGetValue("value", out valueObject);
                string key = keyObject as string;
                string[] parts = key == null ? null : key.Split('.');
                if (parts == null || parts.Length != 3 || Array.Exists(parts, p => p.Length == 0)) {
                    throw Invalid("event " + index + " has key " + (keyObject ?? "(none)") + ", not <GameMode>.<Difficulty>.<StatisticType>");
                }
                object value = ToNumber(valueObject);
                if (value == null) {
                    throw Invalid("event " + index + " (" + key + ") has value " + (valueObject ?? "(none)") + ", not a number");
                }
                updates.Add(new StatisticUpdate {
                    Key = key,
                    Value = value,
                    KeepLargest = parts[2] == "BestHand" || parts[2] == "HighScore"
                });
                index++;
            }
            return updates;
        }

        static ParseException Invalid(string message)
        {
            return new ParseException(ParseException.ErrorCode.ScriptFailed, "fetchAppState: " + message);
        }

        /// <summary>A long for integral values, a double otherwise, null for anything not a number.</summary>
        static object ToNumber(object value)
        {
            switch (value) {
            case null:
            case bool _:
                return null;
            case long l:
                return l;
            case int _:
            case short _:
            case sbyte _:
            case byte _:
            case ushort _:
            case uint _:
            case Enum _:
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            case ulong u:
                return u <= long.MaxValue ? (object)(long)u : (double)u;
            case float _:
            case double _:
            case decimal _:
                double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d)) {
                    return null;
                }
                if (Math.Floor(d) == d && d >= long.MinValue && d <= long.MaxValue) {
                    return (long)d;
                }
                return d;
            case string s:
                long parsedLong;
                if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedLong)) {
                    return parsedLong;
                }
                double parsedDouble;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedDouble)) {
                    return ToNumber(parsedDouble);
                }
                return null;
            default:
                return null;
            }
        }

        static object Add(object a, object b)
        {
            if (a is long && b is long) {
                return (long)a + (long)b;
            }
            return ToNumber(Convert.ToDouble(a, CultureInfo.InvariantCulture) + Convert.ToDouble(b, CultureInfo.InvariantCulture));
        }

        static int Compare(object a, object b)
        {
            if (a is long && b is long) {
                return ((long)a).CompareTo((long)b);
            }
            return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
        }
    }
}
