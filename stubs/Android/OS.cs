// Stand-in for Mono.Android's Android.OS, Android.Runtime, Android.Util, Android.Provider,
// Android.Net and Android.Media types that the app uses.
using Android.Content;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object?> Values = new();

		public ICollection<string>? KeySet() => Values.Keys;

		public string? GetString(string? key) => key != null && Values.TryGetValue(key, out var value) ? value as string : null;
	}

	public enum BuildVersionCodes
	{
		P = 28
	}

	public class Build
	{
		public static string Model => AndroidDevice.Model;
		public static string Manufacturer => AndroidDevice.Manufacturer;

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidDevice.SdkInt;
			public static string Release => AndroidDevice.Release;
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	public class XAPeerMembers : Java.Interop.JniPeerMembers
	{
		public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
	}

	public static class JNIEnv
	{
		/// <summary>
		/// This stub always returns null, whereas Mono.Android's JNIEnv.GetString turns the Java
		/// string behind the handle into a managed string.
		/// </summary>
		public static string? GetString(IntPtr handle, JniHandleOwnership transfer) => null;
	}
}

namespace Android.Util
{
	public static class Log
	{
		// Logcat is not shown by the device.
		public static int Debug(string tag, string message) => 0;
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; } = 2.75f;
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
		public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";

		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>
			/// This stub ignores the resolver and answers only for android_id, giving null for any
			/// other setting name; Android's Settings.Secure.GetString reads whichever setting is
			/// named.
			/// </summary>
			public static string? GetString(ContentResolver? resolver, string? name) => name == AndroidId ? AndroidDevice.AndroidId : null;
		}

		public static class System
		{
			public static Android.Net.Uri DefaultNotificationUri => Android.Net.Uri.Parse("content://settings/system/notification_sound");
		}
	}
}

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string _text;

		Uri(string text) => _text = text;

		public static Uri Parse(string? text) => new(text ?? "");

		public override string ToString() => _text;
	}
}

namespace Android.Media
{
	public enum RingtoneType { Notification = 2 }
	public enum AudioContentType { Sonification = 4 }
	public enum AudioUsageKind { Notification = 5 }

	public static class RingtoneManager
	{
		/// <summary>
		/// The ringtone type is ignored, so every type gives the notification sound URI; Android's
		/// RingtoneManager returns the default for the type asked, such as a ringtone or alarm.
		/// </summary>
		public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Provider.Settings.System.DefaultNotificationUri;
	}

	public sealed class AudioAttributes : Java.Lang.Object
	{
		public AudioContentType ContentType { get; private set; }
		public AudioUsageKind Usage { get; private set; }

		public sealed class Builder
		{
			readonly AudioAttributes _attributes = new();

			public Builder? SetContentType(AudioContentType type) { _attributes.ContentType = type; return this; }

			public Builder? SetUsage(AudioUsageKind usage) { _attributes.Usage = usage; return this; }

			public AudioAttributes? Build() => _attributes;
		}
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string Camera = "android.permission.CAMERA";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
		}
	}
}
