/*
 * Prepares the app when it is built and on each lifecycle change. The constructor sets the locale,
 * gives the logger its URL and a description of the device, hooks global handlers that log
 * unhandled and unobserved task exceptions, and then creates the main page. On start it launches a
 * one-time Android push re-registration without awaiting it, resets push and review flags when the
 * installed version changed, and initializes push registration. Resume publishes an AppResume
 * event, and sleep cancels device location.
 */
using Flex.Apps.Events.System;
using Flex.Apps.Logging;
using Flex.Apps.Managers;
using Flex.Apps.Push;
using Flex.Apps.Shared;
using Flex.Apps.Shared.Dto;

namespace Flex.Apps
{
    public partial class App : Application
    {
        public App()
        {
            Localize.SetLocale(Localize.GetCurrentCultureInfo());
            // Inside this namespace, AppSettings resolves to Flex.Apps.AppSettings and its cached
            // configuration, while the other calls use Managers.AppSettings.
            Log.ZenviriaLogUrl = AppSettings.Get().LogUrl;
            Log.AppDeviceInfoDto = new AppDeviceInfoDto
            {
                AppName = Android.App.Application.Context.GetString(Resource.String.app_name),
                AppVersion = Package.GetVersionAndBuild(),
                DevicePlatform = DeviceInfo.Platform.ToString(),
                DeviceId = Managers.AppSettings.DeviceId,
                DeviceModel = DeviceInfo.Model,
                DeviceManufacturer = DeviceInfo.Manufacturer,
                DeviceName = DeviceInfo.Name,
                DeviceOSVersion = DeviceInfo.VersionString
            };
            InitializeComponent();
            // These handlers are hooked only after the logger is configured above, so the
            // exceptions they log carry the URL and device info.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            MainPage = new MainPage();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The task is discarded, not awaited; if it throws, the exception can reach the
            // unobserved-task handler below.
            _ = UpgradeAndroidToFCMV1();
            CheckIfNewVersion();
            Push.Register.Initialize();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _ = EventHub.PublishAsync(new AppResume());
        }

        protected override void OnSleep()
        {
            DeviceLocation.CancelDeviceLocation();
            base.OnSleep();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception ?? new Exception();
            Log.Write(Log.Level.Error, ex, nameof(CurrentDomain_UnhandledException));
            Thread.Sleep(2000);
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            var ex = e.Exception;
            Log.Write(Log.Level.Error, ex, nameof(TaskScheduler_UnobservedTaskException));
            // Marks the exception as handled, so the runtime's unobserved-exception escalation
            // does not apply to it.
            e.SetObserved();
        }

        private static void CheckIfNewVersion()
        {
            // This is a plain string inequality, so any change of version or build, up or down,
            // triggers the reset.
            if (Package.GetVersionAndBuild() != Managers.AppSettings.CurrentVersion)
            {
                Managers.AppSettings.PushIsRegisteredForUserAtZenviriaBackend = false;
                Managers.AppSettings.PushIsRegisteredForDeviceAtBackend = false;
                Managers.AppSettings.RequestStoreReview = true;
                DAL.System.UpdateVersionNumberForDevice();
                // The new version is stored last, so if the update call above throws, the reset
                // runs again on the next start.
                Managers.AppSettings.CurrentVersion = Package.GetVersionAndBuild();
            }
        }

        /// <summary>
        /// Returns true if the device was already upgraded or re-registration succeeds. The flag is
        /// set only on success, so a missing token or a failed call retries on a later start.
        /// </summary>
        private static async Task<bool> UpgradeAndroidToFCMV1()
        {
            if (DeviceInfo.Platform != DevicePlatform.Android)
            {
                return false;
            }

            if (Managers.AppSettings.NotificationPlatformAndroidFCMV1)
            {
                return true;
            }

            var androidPushToken = Managers.AppSettings.PushToken;

            if (string.IsNullOrEmpty(androidPushToken))
            {
                return false;
            }

            var success = await Register.RegisterDeviceWithNotificationHub(androidPushToken);
            if (success)
            {
                Managers.AppSettings.NotificationPlatformAndroidFCMV1 = true;
            }
            else
            {
                Log.Write(Log.Level.Error, "Error upgrading Android to FCMV1.");
            }
            return success;
        }
    }
}
