/*
 * A no-history launcher activity that passes its launch intent's tab, message and push-data extras
 * on to MainActivity. OnResume runs a short background task and then starts MainActivity with the
 * current Intent on the UI thread. OnNewIntent first replaces Intent and then starts MainActivity
 * at once.
 */
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;

namespace Flex.Apps.Droid;

/// <summary>
/// Used for Android - main launcher call
/// </summary>
[Activity(Label = "@string/app_name", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, NoHistory = true, MainLauncher = true)]
public class SplashActivity : AppCompatActivity
{
    private static readonly string _tag = $"X:{typeof(SplashActivity).Name}";

    protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
    }

    protected override void OnResume()
    {
        base.OnResume();

        Task startupWork = new(() =>
        {
            Android.Util.Log.Debug(_tag, "Performing some startup work that takes a bit of time.");
            Android.Util.Log.Debug(_tag, "Working in the background - important stuff.");
        });

        // The continuation runs on the synchronization context captured in OnResume, which is the
        // UI thread, so StartActivity runs there after the background logging task ends.
        _ = startupWork.ContinueWith((Task t) =>
        {
            StartMainActivity(Intent);
        }, TaskScheduler.FromCurrentSynchronizationContext());

        startupWork.Start();
    }

    protected override void OnNewIntent(Intent? intent)
    {
        base.OnNewIntent(intent);
        Android.Util.Log.Debug(_tag, "SplashActivity.OnNewIntent");
        Intent = intent; //Important, as the onResume lifecycle method does use the latest set intent, not the one given to OnNewIntent

        StartMainActivity(intent);
    }

    private void StartMainActivity(Intent? intent)
    {
        if (intent == null) return;

        var intentExtra = new IntentExtra(intent);

        Intent intent1 = new(global::Android.App.Application.Context, typeof(MainActivity));
        intent1.AddFlags(ActivityFlags.NoAnimation);
        // ClearTop with SingleTop reuses a MainActivity already at the top of the stack instead of
        // stacking a new one, and hands it these extras as a new intent.
        intent1.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

        // These defaults match IntentExtra's, so MainActivity gets all three keys, for example
        // "-1" when no TabId came in.
        intent1.PutExtra("TabId", intentExtra?.TabId ?? "-1");
        intent1.PutExtra("MessageId", intentExtra?.MessageId ?? string.Empty);
        intent1.PutExtra("JsonPushData", intentExtra?.JsonPushData ?? string.Empty);

        StartActivity(intent1);
    }
}
