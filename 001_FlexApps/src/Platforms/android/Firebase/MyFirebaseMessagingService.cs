using Android.Util;
using Android.Content;
using Android.OS;
using Flex.Apps.Managers;
using Android.App;
using Firebase.Messaging;
using Flex.AppBridge.Enums;
using Flex.Apps.Platforms.android.Notifications;
using Flex.Apps.Droid;
using AndroidX.Core.App;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Flex.Apps.Platforms.android.Firebase;

[Service(Exported = true), IntentFilter(["com.google.firebase.MESSAGING_EVENT"])]
internal class MyFirebaseMessagingService : FirebaseMessagingService
{
    const string _tag = "MyFirebaseMsgService";

    /// <summary>
    /// A new token always re-registers, using force to bypass the "already registered" shortcut.
    /// </summary>
    public override void OnNewToken(string deviceToken)
    {
        base.OnNewToken(deviceToken);

        Managers.AppSettings.PushToken = deviceToken;

        RegisterDeviceForPushAtBackend(deviceToken, true);
    }

    public static async Task<bool> IsRegisteredForNotificationsAsync()
    {
#pragma warning disable CA1416
        // From API 33, posting notifications needs a runtime permission that is requested here if
        // missing. Below 33 only the user's app-level switch is checked.
        if ((int)Build.VERSION.SdkInt >= 33)
        {
            if (await Permissions.CheckStatusAsync<PostNotificationsPermission>() != PermissionStatus.Granted)
            {
                return await MainThread.InvokeOnMainThreadAsync(Permissions.RequestAsync<PostNotificationsPermission>) == PermissionStatus.Granted;
            }

            return true;
        }
        return NotificationManagerCompat.From(global::Android.App.Application.Context).AreNotificationsEnabled();
    }

    /// <summary>
    /// The registration runs fire-and-forget, so the value returned reflects the state before it
    /// completes. A first call with a token therefore usually returns false.
    /// </summary>
    public static async Task<bool> EnsurePushTokenIsRegisteredForDeviceAtBackend()
    {
        if (Managers.AppSettings.PushIsRegisteredForDeviceAtBackend)
        {
            return true;
        }
        else if (Managers.AppSettings.PushIsRegisteredForDeviceAtBackend == false && Managers.AppSettings.PushToken.Length > 0)
        {
            RegisterDeviceForPushAtBackend(Managers.AppSettings.PushToken);
        }

        return await Task.FromResult(Managers.AppSettings.PushIsRegisteredForDeviceAtBackend);
    }

    /// <summary>
    /// Opens the native notification settings page for this app.
    /// </summary>
    public static async Task<bool> OpenNativePushSettings()
    {
        try
        {
            var context = global::Android.App.Application.Context;

            if (context == null)
            {
                return await Task.FromResult(false);
            }

            NotificationSettings.GoToNotificationSettings(context);

            return await Task.FromResult(true);
        }
        catch
        {
            return await Task.FromResult(false);
        }
    }

    /// <summary>
    /// Uses async void, so callers cannot await it, and an exception that escapes here is not seen
    /// by them.
    /// </summary>
    private async static void RegisterDeviceForPushAtBackend(string pushToken, bool force = false)
    {
        if (Managers.AppSettings.PushIsRegisteredForDeviceAtBackend && force == false)
        {
            //Currently we never register a new token for android as the old still works. But, if we ever start doing that, we would have to respect that and make a new call to the notification hub. UPDATE: This has been implemented in IOS.
            return;
        }

        var isRegistered = await Push.Register.RegisterDeviceWithNotificationHub(pushToken);

        if (!isRegistered)
        {
            Logging.Log.Write(Logging.Log.Level.Error, "Error registering device for push at backend.");
        }
    }

    /// <summary>
    /// Called when a Push notification is received while this android-app has focus
    /// </summary>
    public override void OnMessageReceived(RemoteMessage message)
    {
        Log.Debug(_tag, "From: " + message.From);

        // The hash of MessageId serves as both the notification id and the PendingIntent request
        // code. Messages without an id all share 0, so they replace one another.
        var notificationMessageId = message.MessageId?.GetHashCode() ?? 0;

        message.Data.TryGetValue("tabId", out var tabId);

        // Parse channel (notification channel) for the notification
        eSmsChannel channel = eSmsChannel.Default;

        // "type" must match an eSmsChannel name, or a numeric value accepted by Enum.TryParse.
        // Anything else falls back to Default.
        if (message.Data.TryGetValue("type", out string? channelString) && Enum.TryParse<eSmsChannel>(channelString, out var parsedChannel))
        {
            channel = parsedChannel;
        }

        // Local notification is received and foreground scenario (= app is opened)
        if (message.GetNotification() != null)
        {
            string? soundFileName = message.GetNotification().Sound;

            // Fallback to data payload if notification sound is not set
            if (string.IsNullOrEmpty(soundFileName) && message.Data.TryGetValue("sound", out string? dataSound))
            {
                // The data value is already non-empty here unless it is null, so "default" only
                // covers a null entry.
                soundFileName = dataSound ?? "default";
            }

            Log.Debug(_tag, "Notification Message Body: " + message.GetNotification()?.Body);
            HandleNotification(message.GetNotification().Body, message.GetNotification().Title, tabId, notificationMessageId, channel, soundFileName);
        }

        // Data notification is received and foreground scenario (= app is opened). Eg. from Postman
        else
        {
            message.Data.TryGetValue("title", out string? title);
            message.Data.TryGetValue("body", out string? body);
            message.Data.TryGetValue("sound", out string? soundFileName);

            HandleNotification(body, title, tabId, notificationMessageId, channel, soundFileName);
        }
    }

    /// <summary>
    /// Shows a notification with sound and a bubble. If the app is in the background or not running
    /// the notification will automatically be displayed in the statusbar. By clicking the notification
    /// the app will launch and be focused and the user will be led to the tab with extratab-id set
    /// in the message data. This extratab-id is specified in the .json payload when sending a remote-notification
    /// </summary>
    /// <param name="messageTitle">The title of the notification</param>
    /// <param name="messageBody">The body text of the notification</param>
    /// <param name="messageId">A unique identifier fort the notification </param>
    /// <param name="pendingIntent">Specify what should happen when the notification is pressed by the user</param>
    private void SendNotification(string? messageTitle, string? messageBody, int messageId, PendingIntent? pendingIntent, eSmsChannel type, string? soundFileName)
    {
        try
        {
            var notificationChannelManager = new NotificationChannelManager(this);

            notificationChannelManager.CreateNotificationChannelIfNotExists(type, soundFileName);

            var soundUri = notificationChannelManager.GetSoundUri(soundFileName);

            var notificationBuilder = new NotificationCompat.Builder(this, notificationChannelManager.NotificationChannelId(type))
                .SetSmallIcon(Resource.Drawable.AppIcon) //Please note that the icon is hard coded to a maximum of a 96x96 px image
                .SetContentTitle(messageTitle)
                .SetContentText(messageBody)
                .SetAutoCancel(true) //Dismiss the notification when it is tapped
                .SetSound(soundUri)
                .SetPriority(NotificationCompat.PriorityHigh)
                .SetVibrate([0])
                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(this);
            notificationManager.Notify(messageId, notificationBuilder.Build());
        }
        catch (Exception ex)
        {
            Logging.Log.Write(Logging.Log.Level.Error, $"Error sending notification: {ex}");
        }
    }

    private void HandleNotification(string? messageBody, string? messageTitle, string? tabId, int messageId, eSmsChannel type, string? soundFileName)
    {
        var intent = new Intent(global::Android.App.Application.Context, typeof(SplashActivity)).AddFlags(
            ActivityFlags.ClearTop | ActivityFlags.SingleTop);

        intent.PutExtra("TabId", tabId);
        intent.PutExtra("MessageId", messageId.ToString());
        intent.PutExtra("JsonPushData", string.Empty);

        PendingIntent? pendingIntent;
        // From API 31 a PendingIntent must declare its mutability, and creating one without it
        // throws.
        if ((int)Build.VERSION.SdkInt >= 31)
        {
            // The message id is the request code, so notifications with different ids get separate
            // PendingIntents instead of overwriting each other's extras.
            pendingIntent = PendingIntent.GetActivity(this, messageId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);
        }
        else
        {
            pendingIntent = PendingIntent.GetActivity(this, messageId, intent, PendingIntentFlags.OneShot);
        }

        SendNotification(messageTitle, messageBody, messageId, pendingIntent, type, soundFileName);
    }

    /// <summary>
    /// Allows the user to turn off native push notifications, so that they can be reenabled in android settings.
    /// </summary>
    internal class PostNotificationsPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                var permissions = new List<(string androidPermission, bool isRuntime)>();

                //Register the device for notifications id device is new and supports it
                if (DeviceInfo.Platform == DevicePlatform.Android && OperatingSystem.IsAndroidVersionAtLeast(33))
                {
                    //After inheriting BasePlatformPermission, we can call Permissions.CheckStatusAsync<Permissions.PostNotifications>(); and if it does not return PermissionStatus.Granted, it means the user has disabled notification for the app in the App Info screen. We can then re-enable those permissions by calling Permissions.RequestAsync<Permissions.PostNotifications>(), which should trigger the user to re-enable notifications.
                    permissions.Add(new(Android.Manifest.Permission.PostNotifications, true));
                }

                return permissions.ToArray();
            }
        }
    }
}
