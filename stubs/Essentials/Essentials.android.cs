// Stand-in for the Android side of MAUI Essentials, which the net10.0 package does not carry
// (its members throw there). Compiled as source into Flex.Apps, where these internal classes of
// the same full names win over the package's (CS0436). Their state lives in the Android stand-in.
using Android;
using Android.App;
using Android.Content;
using Application = Android.App.Application;

namespace Microsoft.Maui.ApplicationModel
{
	internal static class Platform
	{
		public static Activity? CurrentActivity => AndroidDevice.CurrentActivity;
	}

	internal static class MainThread
	{
		public static bool IsMainThread => AndroidDevice.Main.IsCurrent;

		public static void BeginInvokeOnMainThread(Action action)
		{
			if (IsMainThread)
			{
				action();
				return;
			}
			AndroidDevice.Main.Post(action);
		}

		public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return Task.FromResult(true); });

		public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync(async () => { await funcTask(); return true; });

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
		{
			if (IsMainThread)
			{
				return funcTask();
			}
			var result = new TaskCompletionSource<T>();
			AndroidDevice.Main.Post(async () =>
			{
				try { result.SetResult(await funcTask()); }
				catch (Exception ex) { result.SetException(ex); }
			});
			return result.Task;
		}
	}

	internal static class Permissions
	{
		internal abstract class BasePermission { }

		internal class BasePlatformPermission : BasePermission
		{
			public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => [];
		}

		internal sealed class Camera : BasePlatformPermission
		{
			public override (string androidPermission, bool isRuntime)[] RequiredPermissions => [(Manifest.Permission.Camera, true)];
		}

		internal sealed class LocationWhenInUse : BasePlatformPermission
		{
			public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
				[(Manifest.Permission.AccessCoarseLocation, true), (Manifest.Permission.AccessFineLocation, true)];
		}

		static string[] Runtime<T>() where T : BasePlatformPermission, new() =>
			new T().RequiredPermissions.Where(p => p.isRuntime).Select(p => p.androidPermission).ToArray();

		public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePlatformPermission, new() =>
			Task.FromResult(Runtime<T>().All(AndroidDevice.Granted.Contains) ? PermissionStatus.Granted : PermissionStatus.Denied);

		/// <summary>Shows the system's permission dialog for what is not granted yet; the device's user answers it.</summary>
		public static async Task<PermissionStatus> RequestAsync<T>() where T : BasePlatformPermission, new()
		{
			if (!MainThread.IsMainThread)
			{
				throw new PermissionException("Permission request must be invoked on main thread.");
			}
			foreach (var permission in Runtime<T>().Where(p => !AndroidDevice.Granted.Contains(p)))
			{
				AndroidDevice.AskPermission(permission);
			}
			return await CheckStatusAsync<T>();
		}

		// After the user has refused a permission, Android says a rationale should be shown.
		public static bool ShouldShowRationale<T>() where T : BasePlatformPermission, new() => Runtime<T>().Any(AndroidDevice.Refused.Contains);
	}

	internal static class Browser
	{
		public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
		{
			// The launch mode is ignored, and every link opens as a plain view intent in a new
			// task, whereas MAUI's SystemPreferred mode opens a custom tab inside the app.
			Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri)).AddFlags(ActivityFlags.NewTask));
			return Task.FromResult(true);
		}
	}

	internal static class AppInfo
	{
		public static void ShowSettingsUI() =>
			Application.Context.StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Application.Context.PackageName)).AddFlags(ActivityFlags.NewTask));
	}
}

namespace Microsoft.Maui.Storage
{
	internal static class Preferences
	{
		static ISharedPreferences Store => Application.Context.GetSharedPreferences(Application.Context.PackageName + ".microsoft.maui.essentials.preferences", FileCreationMode.Private);

		public static string Get(string key, string defaultValue) => Store.GetString(key, defaultValue) ?? defaultValue;

		public static bool Get(string key, bool defaultValue) => Store.GetBoolean(key, defaultValue);

		public static DateTime Get(string key, DateTime defaultValue) => DateTime.FromBinary(Store.GetLong(key, defaultValue.ToBinary()));

		public static void Set(string key, string value) => Store.Edit().PutString(key, value).Apply();

		public static void Set(string key, bool value) => Store.Edit().PutBoolean(key, value).Apply();

		public static void Set(string key, DateTime value) => Store.Edit().PutLong(key, value.ToBinary()).Apply();
	}
}

namespace Microsoft.Maui.Networking
{
	internal static class Connectivity
	{
		static Connectivity() => AndroidDevice.NetworkChanged += () =>
			ApplicationModel.MainThread.BeginInvokeOnMainThread(() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles)));

		public static NetworkAccess NetworkAccess => AndroidDevice.Internet ? NetworkAccess.Internet : AndroidDevice.WiFi ? NetworkAccess.Local : NetworkAccess.None;

		public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
			AndroidDevice.WiFi ? [ConnectionProfile.WiFi] : AndroidDevice.Internet ? [ConnectionProfile.Cellular] : [];

		public static event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
	}
}

namespace Microsoft.Maui.Devices
{
	internal static class DeviceInfo
	{
		public static DevicePlatform Platform => DevicePlatform.Android;
		public static string VersionString => Android.OS.Build.VERSION.Release;
		public static Version Version => Version.Parse(VersionString.Contains('.') ? VersionString : VersionString + ".0");
		public static string Model => Android.OS.Build.Model;
		public static string Manufacturer => Android.OS.Build.Manufacturer;
		/// <summary>
		/// This stub gives the model as the device name, whereas MAUI on Android reads the user-set
		/// device name first and falls back to the model only when that name is empty.
		/// </summary>
		public static string Name => Android.OS.Build.Model;
	}
}

namespace Microsoft.Maui.Devices.Sensors
{
	internal sealed class Geolocation
	{
		public static Geolocation Default { get; } = new();

		/// <summary>The device's fix, waiting for one up to the request's timeout; null when none comes or it is cancelled.</summary>
		public async Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
		{
			var fix = new TaskCompletionSource();
			Action changed = () => fix.TrySetResult();
			AndroidDevice.LocationChanged += changed;
			try
			{
				if (AndroidDevice.Location == null)
				{
					await Task.WhenAny(fix.Task, Task.Delay(request.Timeout, cancelToken));
				}
			}
			catch (TaskCanceledException) { }
			finally
			{
				AndroidDevice.LocationChanged -= changed;
			}
			return AndroidDevice.Location is { } l && !cancelToken.IsCancellationRequested ? new Location(l.Latitude, l.Longitude) : null;
		}
	}
}

namespace System
{
	/// <summary>The device's Android version is its API level, as Build.VERSION.SdkInt.</summary>
	internal static class OperatingSystem
	{
		public static bool IsAndroidVersionAtLeast(int major, int minor = 0, int build = 0, int revision = 0) => (int)Android.OS.Build.VERSION.SdkInt >= major;

		public static bool IsIOSVersionAtLeast(int major, int minor = 0, int build = 0) => false;
	}
}
