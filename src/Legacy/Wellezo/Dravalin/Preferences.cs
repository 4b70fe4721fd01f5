/*
 * A thin layer over Unity's PlayerPrefs: each method forwards its arguments unchanged.
 */
using UnityEngine;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// The SDK's stored preferences, kept in the player prefs.
	/// </summary>
	public static class Preferences
	{
		public static int GetInt(string key, int defaultValue)
		{
			return PlayerPrefs.GetInt(key, defaultValue);
		}

		public static void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
		}

		public static string GetString(string key, string defaultValue)
		{
			return PlayerPrefs.GetString(key, defaultValue);
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
		}

		public static void DeleteKey(string key)
		{
			PlayerPrefs.DeleteKey(key);
		}

		public static void Save()
		{
			// Writes the set values to storage now; otherwise PlayerPrefs writes them when the
			// application quits.
			PlayerPrefs.Save();
		}
	}
}
