/*
 * Handles logout and registering the user for push notifications at the backend.
 * RegisterNotificationLogic forces a re-registration when the stored next-force date has passed or
 * the device notification state changed since the last check, then calls RegisterUserForPush. That
 * method first ensures the device token is registered, then sends the session id, push token, tag
 * and device id. It records success and the next force date in AppSettings. Logout clears the
 * session, the user registration flag and the QR code.
 */
using Microsoft.Maui.Storage;
using Flex.Apps.Shared;

namespace Flex.Apps.Managers
{
    internal class User
	{
		const int _daysBetweenForceRegisterUserForPush = 14;

		public static async Task Logout()
		{
			AppSettings.WebViewCurrentSessionId = string.Empty;
			AppSettings.PushIsRegisteredForUserAtZenviriaBackend = false;

			AppSettings.QRCode = string.Empty;
			// Publishing the now-empty QR code lets subscribers clear any code they display.
			await EventHub.PublishAsync(new Events.Receive.QRCode { Value = AppSettings.QRCode });
		}

		public static async Task RegisterNotificationLogic()
		{
			try
			{
				var isRegisteredForPush = await Push.Register.IsRegisteredForNotificationsAsync();

				// Force register user if last register is more then [_daysBetweenForceRegisterUserForPush] days ago
				var forceRegister = AppSettings.NextForceRegisterUserForPush < DateTime.UtcNow;

				// Force register user if device notification state has changed.
				if (AppSettings.LastKnownDeviceNotificationState != isRegisteredForPush)
				{
					forceRegister = true;
					AppSettings.LastKnownDeviceNotificationState = isRegisteredForPush; // Stored for next app startup to determine if state has changed.
				}

				// The force decision becomes resendIfAlreadyRegistered, so a user who is already
				// registered is re-sent only when forced.
				await RegisterUserForPush(forceRegister);
			}
			catch (Exception exception)
			{
				Logging.Log.Write(Logging.Log.Level.Error, exception, "RegisterNotificationLogic");
			}
		}

		public static async Task<bool> RegisterUserForPush(bool resendIfAlreadyRegistered)
		{
            var appIdentifier = Package.GetAppIdentifier();
            // On Android GetAppIdentifier returns Android, so this early exit is not taken here.
            if (appIdentifier == Flex.AppBridge.Contract.App.AppIdentifier.Windows)
            {
				return false;
			}

			if (!AppSettings.PushIsRegisteredForDeviceAtBackend)
			{
				await Push.Register.EnsurePushTokenIsRegisteredForDeviceAtBackend();
			}
			
			// The device step reports its outcome only through this flag, so it is read again
			// after the attempt.
			if (!AppSettings.PushIsRegisteredForDeviceAtBackend)
			{
				// No push support or no permission
				return false;
			}

            // When the user is already registered and no resend is forced, the backend is skipped
            // and true is returned at the end.
            if (!AppSettings.PushIsRegisteredForUserAtZenviriaBackend || resendIfAlreadyRegistered)
            {
                var deviceId = AppSettings.DeviceId;

                if (string.IsNullOrEmpty(AppSettings.WebViewCurrentSessionId) ||
                    string.IsNullOrEmpty(AppSettings.PushToken) ||
                    string.IsNullOrEmpty(AppSettings.PushTag) ||
                    string.IsNullOrEmpty(deviceId))
                {
                    // Clearing the device flag makes the next call redo the device registration
                    // before trying the user step again.
                    AppSettings.PushIsRegisteredForDeviceAtBackend = false;
                    Logging.Log.Write(Logging.Log.Level.Warning, $"User Push registration failed. One or more of the required parameters are empty. " +
                        $"WebViewCurrentSessionId empty: {string.IsNullOrEmpty(AppSettings.WebViewCurrentSessionId)}, PushToken empty: {string.IsNullOrEmpty(AppSettings.PushToken)}, PushTag: {AppSettings.PushTag}, deviceId: {deviceId}");

                    return false;
                }

                var result = await DAL.User.RegisterUserForPush(AppSettings.WebViewCurrentSessionId, AppSettings.PushToken, AppSettings.PushTag, deviceId, appIdentifier);

				if (result.Return == Dto.Root.ReturnTypes.OK)
				{
					AppSettings.PushIsRegisteredForUserAtZenviriaBackend = true;
					// A success now schedules the next forced re-registration 14 days later, for
					// example a call on day 0 is next forced after day 14.
					AppSettings.NextForceRegisterUserForPush = DateTime.UtcNow.AddDays(_daysBetweenForceRegisterUserForPush);
				}
				else
				{
					switch (result.Return)
					{
						case Dto.Root.ReturnTypes.SessionExpired:
							Logging.Log.Write(Logging.Log.Level.Information, "User Push registration failed. Return: " + result.Return.ToString());
							break;
						case Dto.Root.ReturnTypes.SessionError:
							Logging.Log.Write(Logging.Log.Level.Warning, "User Push registration failed. Return: " + result.Return.ToString());
							break;
						default:
							Logging.Log.Write(Logging.Log.Level.Error, "User Push registration failed. Return: " + result.Return.ToString());
							break;
					}

					
					// Any non-OK result clears both flags, so the next attempt starts again from
					// device registration.
					AppSettings.PushIsRegisteredForDeviceAtBackend = false;
					AppSettings.PushIsRegisteredForUserAtZenviriaBackend = false;

					return false;
				}
			}

			return AppSettings.PushIsRegisteredForUserAtZenviriaBackend;
		}
	}
}
