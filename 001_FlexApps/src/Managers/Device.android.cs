/*
 * Produces a device identifier. It first reads Build.SERIAL through JNI, then falls back to
 * Settings.Secure ANDROID_ID when the serial is blank, "unknown" or "0". As a last resort it uses
 * a base64-encoded random GUID. It also reports whether the backend's domain can be reached for
 * fetching data.
 */
using System.Runtime.InteropServices;
using System.Text;
using Android.Content;
using Android.Provider;
using Flex.Apps.Shared.Extensions;
using Application = Android.App.Application;

namespace Flex.Apps.Managers
{
	public sealed class Device
	{
		public static string GetPlatformDeviceId()
		{
			var deviceId = GetSerialField();

			if (string.IsNullOrWhiteSpace(deviceId) ||
				deviceId == "unknown" ||
				deviceId == "0")
			{
				try
				{
					deviceId = Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
				}
				catch (Exception exception)
				{
					Logging.Log.Write(Logging.Log.Level.Error, exception, "Error getting device id.");
				}
			}

			if (string.IsNullOrWhiteSpace(deviceId))
			{
				Logging.Log.Write(Logging.Log.Level.Warning, "Device ID not supported on this platform.");
				// This fallback yields a different id on every call. AppSettings.DeviceId saves
				// the first result, which keeps it stable.
				deviceId = Guid.NewGuid().ToString().ToBase64();
			}

			return deviceId;
		}

		public static async Task<bool> CanFetchDataFromBackend()
		{
			return await Flex.Apps.Shared.Managers.Network.CanFetchData(DAL.Base.Config.BaseDomainName()).ConfigureAwait(false);
		}

		/// <summary>
		/// Binds to the Java android.os.Build class so GetSerialField can read one of its static
		/// fields.
		/// </summary>
		private static readonly Java.Interop.JniPeerMembers _buildMembers = new Android.Runtime.XAPeerMembers("android/os/Build", typeof(Android.OS.Build));
		private static string GetSerialField()
		{
			try
			{
				// Reads the static SERIAL field as a Java String and converts it to a .NET string,
				// taking ownership of the local JNI reference.
				var jfield = _buildMembers.StaticFields.GetObjectValue("SERIAL.Ljava/lang/String;");
				return Android.Runtime.JNIEnv.GetString(jfield.Handle, Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
			catch
			{
				return string.Empty; // throws exception if access denied
			}
		}
	}
}
