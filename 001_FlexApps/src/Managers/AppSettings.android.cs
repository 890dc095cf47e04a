/*
 * Stores the app's persistent state as key/value pairs in MAUI Preferences. This covers the app
 * version, the push registration flags, token and tag, the webview session and URL, generated
 * identifiers, the QR code text and its on-screen position, and the store-review flag. Each
 * property reads with a default when its key is absent and writes straight through. The session
 * id, URL, unique id and device id are read via GetPreferenceValue, which carries values over from
 * the legacy Xamarin.Forms application properties. UniqueId and DeviceId are created on first read
 * and saved, so later reads return the same value.
 */
using Microsoft.Maui.Graphics;

namespace Flex.Apps.Managers
{
    public static class AppSettings
    {
        /// <summary>
        /// These strings are the stored keys. Renaming one leaves any value already saved under the
        /// old key unreachable.
        /// </summary>
        const string _zenviria_CurrentVersion = "Zenviria_CurrentVersion";
        const string _zenviria_PushIsRegisteredForDeviceAtBackend = "Zenviria_PushIsRegisteredForDeviceAtBackend";
        const string _zenviria_PushToken = "Zenviria_PushToken";
        const string _zenviria_PushTag = "Zenviria_PushTag";
        const string _zenviria_PushIsRegisteredForUserAtBackend = "Zenviria_PushIsRegisteredForUserAtBackend";
        const string _zenviria_CurrentSessionId = "Zenviria_CurrentSessionId";
        const string _zenviria_CurrentUrl = "Zenviria_CurrentUrl";
        const string _zenviria_UniqueId = "Zenviria_UniqueId";
        const string _zenviria_DeviceId = "Zenviria_DeviceId";
        const string _zenviria_QRCode = "Zenviria_QRCode";
        const string _zenviria_QRCodeLocation = "Zenviria_QRCodeLocation";
        const string _zenviria_RequestStoreReview = "Zenviria_RequestStoreReview";

        public static string CurrentVersion
        {
            get => Microsoft.Maui.Storage.Preferences.Get(_zenviria_CurrentVersion, string.Empty);
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_CurrentVersion, value);
        }

        public static bool PushIsRegisteredForDeviceAtBackend
        {
            get => Microsoft.Maui.Storage.Preferences.Get(_zenviria_PushIsRegisteredForDeviceAtBackend, false);
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_PushIsRegisteredForDeviceAtBackend, value);
        }

        public static string PushToken
        {
            get => Microsoft.Maui.Storage.Preferences.Get(_zenviria_PushToken, string.Empty);
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_PushToken, value);
        }

        public static string PushTag
        {
            get => Microsoft.Maui.Storage.Preferences.Get(_zenviria_PushTag, string.Empty);
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_PushTag, value);
        }

        public static bool LastKnownDeviceNotificationState
        {
            // This key and the two below are inline literals rather than constants, so the getter
            // and setter must keep the same spelling.
            get => Microsoft.Maui.Storage.Preferences.Get("LastKnownDeviceNotificationState", false);
            set => Microsoft.Maui.Storage.Preferences.Set("LastKnownDeviceNotificationState", value);
        }

        public static bool NotificationPlatformAndroidFCMV1
        {
            get => Microsoft.Maui.Storage.Preferences.Get("NotificationPlatformAndroidFCMV1", false);
            set => Microsoft.Maui.Storage.Preferences.Set("NotificationPlatformAndroidFCMV1", value);
        }

        public static DateTime NextForceRegisterUserForPush
        {
            // When nothing has been stored, the value reads as the present UTC moment.
            // User.RegisterNotificationLogic compares it against a later clock read, so a missing
            // value normally counts as already due.
            get => Microsoft.Maui.Storage.Preferences.Get("NextForceRegisterUserForPush", DateTime.UtcNow);
            set => Microsoft.Maui.Storage.Preferences.Set("NextForceRegisterUserForPush", value);
        }

        public static bool PushIsRegisteredForUserAtZenviriaBackend
        {
            get => Microsoft.Maui.Storage.Preferences.Get(_zenviria_PushIsRegisteredForUserAtBackend, false);
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_PushIsRegisteredForUserAtBackend, value);
        }

        public static string WebViewCurrentSessionId
        {
            get => GetPreferenceValue(_zenviria_CurrentSessionId);
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_CurrentSessionId, value);
        }

        public static string WebViewCurrentUrl
        {
            get => GetPreferenceValue(_zenviria_CurrentUrl);
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_CurrentUrl, value);
        }

        public static string UniqueId
        {
            get
            {
                // An empty value triggers storing a new GUID string and re-entering the getter.
                // The second read finds the saved GUID and returns it, so every caller sees the
                // persisted id.
                var uniqueId = GetPreferenceValue(_zenviria_UniqueId);
                if (string.IsNullOrEmpty(uniqueId))
                {
                    Microsoft.Maui.Storage.Preferences.Set(_zenviria_UniqueId, Guid.NewGuid().ToString());
                    return UniqueId;
                }
                return uniqueId;
            }
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_UniqueId, value);
        }

        public static string DeviceId
        {
            get
            {
                var id = GetPreferenceValue(_zenviria_DeviceId);
                if (string.IsNullOrEmpty(id))
                {
                    // Device.GetPlatformDeviceId falls back to a random value, so the recursion
                    // ends after one pass. Storing the result keeps that random fallback stable
                    // across later reads.
                    Microsoft.Maui.Storage.Preferences.Set(_zenviria_DeviceId, Device.GetPlatformDeviceId());
                    return DeviceId;
                }
                return id;
            }
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_DeviceId, value);
        }

        /// <summary>
        /// Returns the Preferences value for key. When that value is empty but the legacy
        /// properties contain the key, the legacy value's ToString is copied into Preferences. A
        /// non-empty copied value is then found directly on later reads. A null result becomes an
        /// empty string.
        /// </summary>
        static string GetPreferenceValue(string key)
        {
            var value = Microsoft.Maui.Storage.Preferences.Get(key, string.Empty);
            // Needed for migration from Xamarin.Forms:
            if (string.IsNullOrEmpty(value) && MigrationHelpers.LegacyApplication.Current.Properties.ContainsKey(key))
            {
                var legacyValue = MigrationHelpers.LegacyApplication.Current.Properties[key].ToString();
                Microsoft.Maui.Storage.Preferences.Set(key, legacyValue);
                value = legacyValue;
            }
            return value ?? string.Empty;
        }

        public static string QRCode
        {
            get => Microsoft.Maui.Storage.Preferences.Get(_zenviria_QRCode, string.Empty);
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_QRCode, value);
        }

        public static Point QRCodeLocation
        {
            get
            {
                // The default position is the control's horizontal offset at the top, used when
                // nothing is stored or the stored text is malformed.
                var defaultValue = new Point(Controls.DraggableBarcodeControl.QRCodeViewOffset, 0);
                var value = Microsoft.Maui.Storage.Preferences.Get(_zenviria_QRCodeLocation, string.Empty);
                if (string.IsNullOrEmpty(value))
                {
                    return defaultValue;
                }
                // The location is stored as "x#y", so "12#300" gives Point(12, 300). A missing
                // part, an extra '#' or an unparsable number returns the default. Writing and
                // parsing both use the current culture's number format.
                var points = value.Split('#');
                if (points.Length != 2 ||
                    !double.TryParse(points[0], out var x) ||
                    !double.TryParse(points[1], out var y))
                {
                    return defaultValue;
                }
                return new Point(x, y);
            }
            set
            {
                var location = $"{value.X}#{value.Y}";
                Microsoft.Maui.Storage.Preferences.Set(_zenviria_QRCodeLocation, location);
            }
        }

        public static bool RequestStoreReview
        {
            // The flag defaults to true. Only Package.RequestStoreReviewWithPrompt sets it to
            // false, when the user accepts the review prompt, so the prompt keeps being offered
            // until then.
            get => Microsoft.Maui.Storage.Preferences.Get(_zenviria_RequestStoreReview, true);
            set => Microsoft.Maui.Storage.Preferences.Set(_zenviria_RequestStoreReview, value);
        }
    }
}
