using Firebase.Messaging;
using Flex.Apps.Managers;
using Flex.Apps.Platforms.android.Firebase;
using Microsoft.Azure.NotificationHubs;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Flex.Apps.Push
{
    public sealed class Register
    {
        #region Public Methods

        /// <summary>
        /// This method will be called before contacting the backend-api, to make sure the dev-device is registered for notifications.<br/>
        /// This method will also request noitification-permissions on systems where this is required
        /// </summary>
        public static Task<bool> EnsurePushTokenIsRegisteredForDeviceAtBackend()
        {
#if ANDROID
            return MyFirebaseMessagingService.EnsurePushTokenIsRegisteredForDeviceAtBackend();
#elif WINDOWS
            return Task.FromResult(Managers.AppSettings.PushIsRegisteredForDeviceAtBackend);
#endif
        }

        /// <summary>
        /// This method will be called before contacting the backend-api, to make sure the dev-device is registered for notifications.<br/>
        /// This method will also request noitification-permissions on systems where this is required
        /// </summary>
        public static async Task<bool> IsRegisteredForNotificationsAsync()
        {
#if ANDROID
            return await MyFirebaseMessagingService.IsRegisteredForNotificationsAsync();
#elif WINDOWS
            return await Task.FromResult(true);
#endif
        }

        /// <summary>
        /// Opens the native notification settings page for this app.
        /// </summary>
        public static Task<bool> OpenNativePushSettings()
        {
#if ANDROID
            return MyFirebaseMessagingService.OpenNativePushSettings();
#else
            return Task.FromResult(false);
#endif
        }

        public static void Initialize()
        {
            Task.Run(async () =>
            {
                try
                {
                    //Wait for websession window to be available
                    await Flex.Apps.DAL.System.WaitForWebSessionIsAvailable();
                    await Flex.Apps.Managers.User.RegisterNotificationLogic();
                }
                catch
                {
                    //ignore - its possible that the saved login was not successful, e.g. if the credentials have changed server side
                }
            });
        }

        public static async Task<bool> RegisterDeviceWithNotificationHub(string pushToken)
        {
            try
            {
                string platform = string.Empty;
                string installationId = Managers.AppSettings.UniqueId;

                NotificationPlatform notificationPlatform;

                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    notificationPlatform = NotificationPlatform.Apns;
                    platform = "Zenviria-iOS-" + Managers.Package.GetPackageName();
                }
                else if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    notificationPlatform = NotificationPlatform.FcmV1;
                    platform = "Zenviria-Droid-" + Managers.Package.GetPackageName();
                }
                else if (DeviceInfo.Platform == DevicePlatform.WinUI)
                {
                    notificationPlatform = NotificationPlatform.Wns;
                    platform = "Zenviria-UWP-" + Managers.Package.GetPackageName();
                }
                else
                {
                    throw new Exception("Error of unknown platform calling NotificationHub.");
                }

                string deviceTag = platform + "-" + installationId;

                //The tags that the device wishes to register for. The backend should validate and then accept/reject these.
                var tagsToRegister = new List<string>() { platform, deviceTag };

                string installationIdToRegister = AppBridge.Extensions.Helpers.FromStringToHex(installationId);

                if (string.IsNullOrEmpty(pushToken) || string.IsNullOrEmpty(deviceTag))
                {
                    throw new Exception("Error of empty pushToken or deviceTag calling NotificationHub.");
                }

                var nh = NotificationHubClient.CreateClientFromConnectionString(NotificationHub.ListenConnectionString, NotificationHub.NotificationHubName);

                await nh.CreateOrUpdateInstallationAsync(new Installation()
                {
                    Platform = notificationPlatform,
                    InstallationId = installationIdToRegister,
                    PushChannel = pushToken,
                    Tags = tagsToRegister
                });

                //Android and iOS register pushToken directly, but WindowsNative registers a handle like https://tile.notify.windows.com/?token=EXAMPLE_TOKEN, therefor we need to extract the pushToken from this uri
                if(DeviceInfo.Platform == DevicePlatform.WinUI)
                {
                    pushToken = Uri.UnescapeDataString(pushToken.Split("=")[1]);
                }

                if (await DAL.System.RegisterPushTagForDevice(pushToken, deviceTag) == null)
                {
                    await nh.DeleteInstallationAsync(installationIdToRegister);
                    Managers.AppSettings.PushIsRegisteredForDeviceAtBackend = false;
                    Managers.AppSettings.PushIsRegisteredForUserAtZenviriaBackend = false;

                    return false;
                }

                Managers.AppSettings.PushToken = pushToken;
                Managers.AppSettings.PushTag = deviceTag;
                Managers.AppSettings.PushIsRegisteredForDeviceAtBackend = true;

                return true;
            }
            catch (Microsoft.Azure.NotificationHubs.Messaging.MessagingException ex)
            {
                Managers.AppSettings.PushIsRegisteredForDeviceAtBackend = false;
                Managers.AppSettings.PushIsRegisteredForUserAtZenviriaBackend = false;

                Logging.Log.Write(Logging.Log.Level.Warning, ex, $"MessagingException when trying to register device with notification hub on platform: {DeviceInfo.Platform}");

                return false;
            }
            catch (Exception ex)
            {
                Managers.AppSettings.PushIsRegisteredForDeviceAtBackend = false;
                Managers.AppSettings.PushIsRegisteredForUserAtZenviriaBackend = false;

                Logging.Log.Write(Logging.Log.Level.Error, ex, $"Error when trying to register device with notification hub on platform: {DeviceInfo.Platform}");

                return false;
            }
        }

        #endregion
    }
}
