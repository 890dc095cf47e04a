/*
 * Builds the URL the webview loads. For a specific tab it uses the configured base plus a tab
 * path; otherwise it reopens the last stored URL when that lies under the base. It then appends
 * the app version and build as v= and, when a session id is stored, the session id base64-encoded
 * then hex-encoded.
 */
using Flex.AppBridge.Extensions;
using Flex.Apps.Shared.Extensions;

namespace Flex.Apps.Managers
{
	class Configuration
	{
		public const string DefaultTabId = "-1";
		public static bool IsProduction()
		{
			return true;
		}

		public static string GetWebUrl(string tabId)
		{
			var baseUrl = Flex.Apps.AppSettings.Get().WebBaseUrl;
			// The stored URL is reused only when it starts with the base but is not exactly the
			// base. Both checks ignore case under the current culture.
			var isDefaultUrl = AppSettings.WebViewCurrentUrl.Equals(baseUrl, StringComparison.CurrentCultureIgnoreCase);
			var startsWithWebUrl = AppSettings.WebViewCurrentUrl.StartsWith(baseUrl, StringComparison.CurrentCultureIgnoreCase);

			if (tabId != DefaultTabId)
			{
				baseUrl += "/user/authenticated/app/tab/" + tabId;
			}
			else if(startsWithWebUrl && !isDefaultUrl)
			{
				var url = AppSettings.WebViewCurrentUrl;
					
				// Dropping the earlier version part stops "v=" from repeating when the version is
				// appended again below.
				if(url.Contains("?v="))
				{
					baseUrl = url.Split("?v=")[0];
				}
				else if(url.Contains("&v="))
				{
					baseUrl = url.Split("&v=")[0];
				}
				else
				{
					baseUrl = url;
				}
			}

			var urlToLoad = baseUrl + (baseUrl.Contains('?') ? "&v=" : "?v=") + Package.GetVersionAndBuild();

			var sessionId = AppSettings.WebViewCurrentSessionId;
			if (!string.IsNullOrEmpty(sessionId))
			{
				var sessionIdToHex = sessionId.ToBase64().FromStringToHex();
				urlToLoad += "&session=" + sessionIdToHex;
			}

			return urlToLoad;
		}
	}
}
