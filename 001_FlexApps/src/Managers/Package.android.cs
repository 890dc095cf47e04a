/*
 * Reads this app's own package info from the Android PackageManager to report its name, version
 * name and build code, returning empty strings when the info is unavailable. It opens the Play
 * Store page for the app, optionally after a review prompt gated by
 * AppSettings.RequestStoreReview. It also builds the version strings used for Configuration's v=
 * parameter and version comparisons.
 */
using Android.Content;
using Android.Net;
using static Flex.AppBridge.Contract.App;

namespace Flex.Apps.Managers
{
	public sealed class Package
	{
		public static string GetPackageName()
		{
			return GetPackageInfo()?.PackageName ?? String.Empty;
		}

		public static string GetVersion()
		{
            return GetPackageInfo()?.VersionName ?? String.Empty;
		}

		public static string GetBuild()
		{
			var packageInfo = GetPackageInfo();

			if (packageInfo == null)
			{
				return string.Empty;
			}

			// Android P and later expose the 64-bit LongVersionCode; older releases use the int
			// VersionCode.
			if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.P)
			{
				return packageInfo.LongVersionCode.ToString();
			}

			return packageInfo.VersionCode.ToString();
		}

		public static void RequestStoreReview()
		{
			var context = global::Android.App.Application.Context;
            var packageName = GetPackageInfo()?.PackageName ?? String.Empty;

			try
			{
				// Tries the Play Store app through a market: link. If no activity can handle it,
				// the web store page opens instead. NewTask is set because the activity is started
				// from the application context, not from an activity.
				var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + packageName));
				intent.SetFlags(ActivityFlags.NewTask);
				intent.SetPackage("com.android.vending");
				context.StartActivity(intent);
			}
			catch (ActivityNotFoundException)
			{
				var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + packageName));
				intent.SetFlags(ActivityFlags.NewTask);
				context.StartActivity(intent);
			}
		}

		public static async Task RequestStoreReviewWithPrompt()
		{
			if (!AppSettings.RequestStoreReview)
			{
				return;
			}

			// On Android this platform check is false, so the dialog path below runs.
			if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS && OperatingSystem.IsIOSVersionAtLeast(14, 0))
			{
				RequestStoreReview();
			}
			else
			{
				await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
				{
					var application = Microsoft.Maui.Controls.Application.Current;
					if (application == null)
					{
						return;
					}

					var page = application.MainPage;
					if (page == null)
					{
						return;
					}

					var response = await page.DisplayAlert(Localization.Resources.AppResources.ReviewHeader, Localization.Resources.AppResources.ReviewText, Localization.Resources.AppResources.ReviewOK, Localization.Resources.AppResources.ReviewLater);
					// Only accepting clears the flag. Choosing "later" leaves it true, so a later
					// call prompts again.
					if (response)
					{
						AppSettings.RequestStoreReview = false;
						RequestStoreReview();
					}
				});
			}
		}

		public static AppIdentifier GetAppIdentifier()
		{
			return AppIdentifier.Android;
		}

		public static string GetVersionAndBuild()
		{
			var version = GetVersion();
			// Only the build has its dots removed. Version "1.2.3" with build "45" gives
			// "1.2.345".
			var build = GetBuild().Replace(".", string.Empty);
			return version + build;
		}

		public static int GetVersionAsInt()
		{
			// Dots are stripped before parsing, so "1.2.3" gives 123 and "1.10" gives 110.
			// Non-numeric text or a value beyond Int32 logs a warning and returns 0.
			if (Int32.TryParse(GetVersion().Replace(".", string.Empty), out var parsedValue))
			{
				return parsedValue;
			}

			Logging.Log.Write(Logging.Log.Level.Warning, "Failed to parse version as an integer.");

			return 0;
		}

		private static Android.Content.PM.PackageInfo GetPackageInfo()
		{
			var packageManager = global::Android.App.Application.Context.PackageManager;
			if (packageManager == null)
			{
				return null;
			}
			try
			{
				// Flags 0 requests the basic package info with no extra sections.
				return packageManager.GetPackageInfo(global::Android.App.Application.Context.PackageName ?? string.Empty, 0);
			}
			catch
			{
				Logging.Log.Write(Logging.Log.Level.Error, "Could not retrieve package info.");
			}

			return null;
		}
	}
}
