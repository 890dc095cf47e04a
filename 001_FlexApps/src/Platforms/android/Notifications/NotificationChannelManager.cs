using Android.Content;
using Android.Media;
using Android.OS;
using Android.App;
using Android.Net;
using Flex.AppBridge.Enums;
using Flex.Apps.Logging;

namespace Flex.Apps.Platforms.android.Notifications
{
    public class NotificationChannelManager
    {
        private readonly Context _context;

        public NotificationChannelManager(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// The display name seen in system settings. The Default member gets a fixed label, and
        /// every other member uses its enum name.
        /// </summary>
        public static string NotificationChannelName(eSmsChannel type)
        {
            if (type == eSmsChannel.Default)
            {
                return "Default";
            }

            return type.ToString();
        }

        /// <summary>
        /// Patterns alternate off and on in milliseconds, starting with a delay. [0] means no buzz.
        /// </summary>
        public static long[] GetVibratePattern(eSmsChannel type)
        {
            return type switch
            {
                eSmsChannel.MobileWash => [0, 2000],
                eSmsChannel.Manufacturing or eSmsChannel.Domestic => [0, 500, 100, 500, 100, 500],
                _ => [0],
            };
        }

        /// <summary>
        /// The channel id is the enum's byte value, so renumbering enum members orphans channels
        /// that already exist on devices.
        /// </summary>
        public string NotificationChannelId(eSmsChannel type)
        {
            return ((byte)type).ToString();
        }

        /// <summary>
        /// Gets the URI (Uniform Resource Identifier) of the sound file for notifications.
        /// (Resource ID of 0 means use the application's internal notification sound
        /// </summary>
        /// <param name="soundFileName">The name of the sound file without extension. For Android the file must exist in the Resources/raw folder, and be named lower case.</param>
        /// <returns>A URI (Uniform Resource Identifier) representing the location of the sound file.</returns>
        public Android.Net.Uri? GetSoundUri(string? soundFileName)
        {
            //Android lower case the file names: https://learn.microsoft.com/da-dk/xamarin/xamarin-forms/app-fundamentals/custom-renderer/images
            soundFileName = (soundFileName ?? string.Empty).Replace(".wav", string.Empty).ToLower();

            // GetIdentifier returns 0 when the raw resource is missing, and that includes an empty
            // or unmatched file name.
            int? resourceId = _context.Resources?.GetIdentifier(soundFileName, "raw", _context.ApplicationContext?.PackageName);

            // A null resourceId, with no Resources, falls through to the else branch and builds a
            // URI that ends in an empty id.
            if (resourceId == 0)
            {
                return Android.Provider.Settings.System.DefaultNotificationUri;
            }
            else
            {
                //The fully-qualified resource name of an Android resource, in the form of @[namespace:]type/name/. See https://docs.microsoft.com/en-us/xamarin/android/platform/android-resources?tabs=vswin#android-resource-file-reference-guide for a full explanation of the compilcations of this fully-qualified resource name.
                //Also please see this solution for fully qualified name: https://stackoverflow.com/a/19733927
                return Android.Net.Uri.Parse($"android.resource://{_context.ApplicationContext?.PackageName}/{resourceId}");
            }
        }

        private Android.Net.Uri? GetSoundUri(int soundResourceId)
        {
            if (soundResourceId <= 0 || _context == null)
            {
                return RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            }
            return Android.Net.Uri.Parse($"android.resource://{_context.ApplicationContext?.PackageName}/{soundResourceId}");
        }

        /// <summary>
        /// Creates a new notification channel on systems with api level 26 and above. On systems with an older api level, this method will have no effect
        /// </summary>
        public void CreateNotificationChannelIfNotExists(eSmsChannel type, string? soundFileName)
        {
            // Channels only exist from API 26. Once a channel is created, Android keeps its sound
            // and vibration, so a later soundFileName for the same type is ignored here.
            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                if (GetExistingNotificationChannel(type) != null) //Channel already exists
                {
                    //Use existing channel
                    return;
                }

                //Create new channel
                try
                {
                    var soundUri = GetSoundUri(soundFileName);
                    var channelName = NotificationChannelName(type);

                    var channel = new NotificationChannel(NotificationChannelId(type), channelName, NotificationImportance.High) //NotificationImportance.High = Allows sound and heads-up notification
                    {
                        Description = string.Empty,
                    };

                    // If there is no sound URI, or no audio attributes, the method returns without
                    // creating a channel.
                    if (soundUri == null)
                    {
                        return;
                    }

                    var audioAttributes = new AudioAttributes.Builder()
                        ?.SetContentType(AudioContentType.Sonification)
                        ?.SetUsage(AudioUsageKind.Notification)
                        ?.Build();

                    if (audioAttributes == null)
                    {
                        return;
                    }

                    channel.SetSound(soundUri, audioAttributes);
                    channel.EnableVibration(true);
                    channel.SetVibrationPattern(GetVibratePattern(type));

                    // Only this call registers the channel. Every earlier return leaves the
                    // channel uncreated, so a later message retries.
                    if (_context.GetSystemService(Context.NotificationService) is not NotificationManager notificationManager)
                    {
                        return;
                    }

                    notificationManager.CreateNotificationChannel(channel);
                }
                catch (Exception ex)
                {
                    Log.Write(Log.Level.Error, "Error while trying to create notification channel: " + ex.Message + ".");
                }
            }
        }

        public NotificationChannel? GetExistingNotificationChannel(eSmsChannel type)
        {
            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                if ((NotificationManager?)_context.GetSystemService(Context.NotificationService) is not NotificationManager notificationManager)
                {
                    return null;
                }

                return notificationManager.GetNotificationChannel(NotificationChannelId(type));
            }

            return null;
        }

        public void DeleteNotificationChannel(eSmsChannel type)
        {
            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                if ((NotificationManager?)_context.GetSystemService(Context.NotificationService) is not NotificationManager notificationManager)
                {
                    return;
                }

                notificationManager.DeleteNotificationChannel(NotificationChannelId(type));
            }
        }
    }
}
