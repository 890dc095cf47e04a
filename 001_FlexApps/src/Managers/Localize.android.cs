using System.Globalization;
using Flex.Apps.Localization;
using Java.Util;

namespace Flex.Apps.Managers
{
    public class Localize
	{
		public static void SetLocale(CultureInfo ci)
		{
			CultureInfo.CurrentCulture = ci;
			CultureInfo.CurrentUICulture = ci;
		}

		/// <summary>
		/// Turns the Android locale into a CultureInfo. If that fails it tries the language part
		/// alone, and then "en".
		/// </summary>
		public static CultureInfo GetCurrentCultureInfo()
		{
            const string dash = "-";
            var androidLocale = Java.Util.Locale.Default;
            var netLanguage = androidLocale?.ToString()?.Replace("_", dash) ?? "en-us"; // turns "es_ES" into "es-ES"
            var tmp = netLanguage.Split(dash, StringSplitOptions.None); // turns "hant-tw-u-nu-hanidec" into "hant-tw"
            // Keeps only language and region. For example, "zh-TW-#Hant" becomes "zh-TW".
            if (tmp != null && tmp.Length > 2)
            {
                netLanguage = tmp[0] + dash + tmp[1];
            }


            netLanguage = ToDotnetLanguage(netLanguage);

			try
			{
				return new CultureInfo(netLanguage);
			}
			catch (CultureNotFoundException exception)
			{
				try
				{
					// Fallback to first characters ( fx "en"), in case it is "en-US"
					var fallback = ToDotnetFallbackLanguage(new PlatformCulture(netLanguage));
					Logging.Log.Write(Logging.Log.Level.Warning, exception, netLanguage + " failed, trying " + fallback + " (" + exception.Message + ")");
					return new CultureInfo(fallback);
				}
				catch (CultureNotFoundException notFoundException)
				{
					Logging.Log.Write(Logging.Log.Level.Warning, notFoundException, netLanguage + " couldn't be set, using 'en' (" + notFoundException.Message + ")");
					return new CultureInfo("en");
				}
			}
		}

		public static string ToDotnetLanguage(string language)
		{
			// Malay has three different codes and no universal one,
			// so we just default to ms ignoring the region
			switch (language)
			{
				// Each of these Malay region codes maps to plain "ms".
				case "ms-BN":
				case "ms-MY":
				case "ms-SG":
					return "ms";
				// Android reports Indonesian with the old code "in".
				case "in-ID": // Fix for Indonesian
					return "id-ID";
				case "gsw-CH":
					return "de-CH"; //GSW is the ISO language code for Swiss German but .NET Framework does not support it. Fall back to German in Switzerland
			}
			return language;
		}

		private static string ToDotnetFallbackLanguage(PlatformCulture platCulture)
		{
			var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);

			switch (platCulture.LanguageCode)
			{
				// Plain "pt" is mapped to Portugal Portuguese.
				case "pt":
					netLanguage = "pt-PT"; // fallback to Portuguese (Portugal)
					break;
				case "gsw":
					netLanguage = "de-CH"; // GSW is the ISO language code for Swiss German but .NET Framework does not support it. Fall back to German in Switzerland
					break;
			}

			return netLanguage;
		}
	}
}
