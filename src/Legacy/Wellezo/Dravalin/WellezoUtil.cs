using System;
using System.Collections.Generic;
using System.Linq;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// Typed reads from the dictionaries that JSON parses into.
	/// </summary>
	public static class WellezoUtil
	{
		/// <summary>
		/// The value under the key when it is a T, else the default.
		/// </summary>
		public static T GetOrDefault<T>(this Dictionary<string, object> dict, string key, T defaultValue)
		{
			T value;
			return TryGetValueOfType(dict, key, out value) ? value : defaultValue;
		}

		/// <summary>
		/// The value under the key; throws when it is missing or not a T.
		/// </summary>
		public static T GetOrThrow<T>(this Dictionary<string, object> dict, string key)
		{
			return (T)dict[key];
		}

		/// <summary>
		/// The list under the key with each item as a T, or null.
		/// </summary>
		public static List<T> GetList<T>(this Dictionary<string, object> dict, string key)
		{
			List<object> list = GetOrDefault(dict, key, (List<object>)null);
			return list == null ? null : list.Cast<T>().ToList();
		}

		/// <summary>
		/// The objects of the list under the key, or null.
		/// </summary>
		public static List<Dictionary<string, object>> GetList(this Dictionary<string, object> dict, string key)
		{
			List<object> list = GetOrDefault(dict, key, (List<object>)null);
			return list == null ? null : list.OfType<Dictionary<string, object>>().ToList();
		}

		public static Dictionary<string, object> GetDictionary(this Dictionary<string, object> dict, string key)
		{
			return GetOrDefault(dict, key, (Dictionary<string, object>)null);
		}

		public static bool TryGetValueOfType<T>(this Dictionary<string, object> dict, string key, out T value)
		{
			object found;
			if (dict != null && dict.TryGetValue(key, out found) && found is T)
			{
				value = (T)found;
				return true;
			}
			value = default(T);
			return false;
		}
	}
}
