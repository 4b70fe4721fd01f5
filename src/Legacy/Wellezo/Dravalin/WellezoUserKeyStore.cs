using System;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// Keeps the device's user key, made once and stored in the preferences.
	/// </summary>
	public class WellezoUserKeyStore
	{
		public static WellezoUserKeyStore Singleton { get; internal set; }

		public string Userkey
		{
			get
			{
				string key = Preferences.GetString(WellezoConstants.UserkeyLabel, string.Empty);
				if (string.IsNullOrEmpty(key))
				{
					key = Guid.NewGuid().ToString("N");
					Preferences.SetString(WellezoConstants.UserkeyLabel, key);
					Preferences.Save();
				}
				return key;
			}
		}
	}
}
