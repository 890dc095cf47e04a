using Flex.Apps.Enums;
using Flex.Apps.Pages;

namespace Flex.Apps.Managers
{
	internal class QR
	{
		/// <summary>
		/// Returns silently when camera permission is not granted; DevicePermissions has already
		/// told the user why.
		/// </summary>
		public static async Task ShowBarcodeScanner(Page page, ScanMethod scanMethod)
		{
			var permissionStatus = await DevicePermissions.CheckAndRequestCameraPermission();
			if (permissionStatus != PermissionStatus.Granted)
			{
				return;
			}

			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				var barcodeScanner = new BarcodeScanner(scanMethod);
				await page.Navigation.PushModalAsync(barcodeScanner, false);
			});
		}

		internal static async Task<bool> OpenUrl(string urlToLoad)
		{
			// Only QR host links are handled; false lets the caller handle any other URL.
			if (!Uri.TryCreate(urlToLoad, UriKind.Absolute, out var uri) || !uri.Host.Equals("qr.zenviria.example", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			// The push tag is appended after a second "?" marker, so the query is not standard
			// key=value form.
			urlToLoad = urlToLoad + "?ZenviriaGo?" + AppSettings.PushTag;

			try
			{
				await Microsoft.Maui.ApplicationModel.Browser.OpenAsync(new Uri(urlToLoad), Microsoft.Maui.ApplicationModel.BrowserLaunchMode.SystemPreferred);
			}
			catch (Exception)
			{
				// Do NOT show a QR code alert here, cause it is just too hard to maintain, cause all the login scenarios must be adressed.
				return false;
			}

			return true;
		}
	}
}
