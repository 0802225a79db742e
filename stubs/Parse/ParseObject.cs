// Stand-in for the Parse SDK's ParseObject: a named bag of key/value fields kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Parse
{
    public class ParseObject
    {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public ParseObject(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }

        public string ObjectId { get; set; }

        /// <summary>Throws KeyNotFoundException for a key that is not set.</summary>
        public object this[string key] {
            get {
                object value;
                if (!fields.TryGetValue(key, out value)) {
                    throw new KeyNotFoundException("ParseObject " + ClassName + " has no key \"" + key + "\"");
                }
                return value;
            }
            set { fields[key] = value; }
        }

        public bool ContainsKey(string key)
        {
            return fields.ContainsKey(key);
        }

        public ICollection<string> Keys {
            get { return fields.Keys; }
        }

        /// <summary>
        /// The value converted to T (numbers convert between widths, e.g. a long to an int).
        /// Throws KeyNotFoundException for a missing key and InvalidCastException when the value
        /// cannot be T.
        /// </summary>
        public T Get<T>(string key)
        {
            object value = this[key];
            if (value is T) {
                return (T)value;
            }
            if (value == null) {
                if (default(T) == null) {
                    return default(T);
                }
                throw new InvalidCastException("ParseObject key \"" + key + "\" is null, not " + typeof(T).Name);
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target)) {
                try {
                    return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                } catch (Exception e) when (e is FormatException || e is OverflowException) {
                    throw new InvalidCastException("ParseObject key \"" + key + "\" cannot be read as " + typeof(T).Name, e);
                }
            }
            throw new InvalidCastException("ParseObject key \"" + key + "\" holds " + value.GetType().Name + ", not " + typeof(T).Name);
        }

        public bool TryGetValue<T>(string key, out T result)
        {
            try {
                result = Get<T>(key);
                return true;
            } catch (Exception e) when (e is KeyNotFoundException || e is InvalidCastException) {
                result = default(T);
                return false;
            }
        }

        public override string ToString()
        {
            string body;
            try {
                body = JsonConvert.SerializeObject(fields, Formatting.None);
            } catch (JsonException) {
                body = "{" + string.Join(",", fields.Keys) + "}";
            }
            return "ParseObject(" + ClassName + (ObjectId != null ? " " + ObjectId : "") + ") " + body;
        }
    }
}
