/*
 * Generic helpers that turn an enum member name into a value of enum type T.
 */
using System;

namespace Rummy500
{
    public static class Enums
    {
		public static T Parse<T>(string value) {
			return (T)Enum.Parse(typeof(T), value);
		}

		/// <summary>
		/// Any exception from Parse, such as an unknown name or null input, leaves defaultValue in
		/// parsedValue and returns false.
		/// </summary>
		public static bool TryParse<T>(string value, T defaultValue, out T parsedValue) {
			try {
				parsedValue = Parse<T>(value);
				return true;
			}
			catch {
				parsedValue = defaultValue;
			}

			return false;
		}
	}
}
