using Android.Content;

namespace Flex.Apps.Platforms.android.Notifications;

public class NotificationSettings
{
    /// <summary>
    /// Navigates the user to notification environment, where they can change their settings themselves
    /// </summary>
    /// <param name="context">The calling Android context</param>
    public static void GoToNotificationSettings(Context context)
    {
        string packageName = context.PackageName;

        try
        {
            Intent intent = new();

            // From 27 the platform constants are used, and NewTask is added because the caller may
            // pass a non-activity context.
            if (OperatingSystem.IsAndroidVersionAtLeast(27))
            {
                //Not certain that 27 is the exact version where this was introduced, but create an issue if your device does not and has android version 26 or below. Newer code below uses more extensive ActionConsts from Android.Provider.Settings object which is not available as a constant in earlier versions of Android
                intent.SetAction(Android.Provider.Settings.ActionAppNotificationSettings);
                intent.PutExtra(Android.Provider.Settings.ExtraAppPackage, packageName);
                intent.AddFlags(ActivityFlags.NewTask); //Adding new task from Android 10 (API level 29) and down to level 27
            }
            else if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                intent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
                intent.PutExtra(Android.Provider.Settings.ExtraAppPackage, packageName);
            }
            else if (OperatingSystem.IsAndroidVersionAtLeast(21))
            {
                intent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
                intent.PutExtra("app_package", packageName);
                intent.PutExtra("app_uid", context.ApplicationInfo?.Uid ?? 0);
            }
            else if (OperatingSystem.IsAndroidVersionAtLeast(19))
            {
                intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
                intent.AddCategory(Intent.CategoryDefault);
                intent.SetData(Android.Net.Uri.Parse($"package:{packageName}"));
            }
            else
            {
                //Do nothing. No mean to sending user to OS settings to get notifications. This case only exists for backwards compability with versions below Android 4.4. - does such versions exists anymore?
                return;
            }

            // Any failure to start the settings activity is swallowed, so the caller cannot tell
            // that nothing opened.
            context.StartActivity(intent);
        }
        catch
        {
            //ignore
        }
    }
}
