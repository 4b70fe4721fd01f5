/*
 * Lazily makes one shared instance whose settable Locale starts as WellezoConstants.LocaleCode
 * with each '-' turned into '_', so "en-US" becomes "en_US".
 */
namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// The player's locale, as "ll_CC".
	/// </summary>
	public class ZLocManager
	{
		private static ZLocManager sInstance;

		public static ZLocManager Instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new ZLocManager();
				}
				return sInstance;
			}
		}

		private ZLocManager()
		{
			Locale = WellezoConstants.LocaleCode.Replace('-', '_');
		}

		public string Locale { get; set; }
	}
}
