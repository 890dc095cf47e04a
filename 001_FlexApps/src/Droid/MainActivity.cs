/*
 * Hosts the MAUI app on Android and handles notification intents. On creation it styles the status
 * bar and back arrow for a light look, registers the lifecycle listener that keeps the static
 * AppState current, shows the splash screen and handles the launching intent. Intents that arrive
 * later through OnNewIntent take the same path. Intent handling runs on a background task: it
 * cancels the tapped notification, forwards a tab id to NotificationHub and publishes push JSON on
 * EventHub, and any failure is logged back on the UI context.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.Content;
using Flex.Apps.Droid.Activities;
using Flex.Apps.Dto;
using Flex.Apps.Enums;
using Flex.Apps.Events.Send;
using Flex.Apps.Logging;
using Flex.Apps.Managers;
using Flex.Apps.Shared;
using Flex.Apps.SplashScreen;
using Color = Android.Graphics.Color;
using Log = Flex.Apps.Logging.Log;
namespace Flex.Apps.Droid
{
	/// <summary>
	/// SingleTop sends a new intent for an activity already on top to OnNewIntent instead of
	/// creating another instance, and the listed configuration changes do not recreate the
	/// activity, so OnCreate does not rerun on rotation or theme changes.
	/// </summary>
	[Activity(Label = "@string/app_name",
		Icon = "@mipmap/ic_launcher",
		MainLauncher = false,
		LaunchMode = LaunchMode.SingleTop,
		ScreenOrientation = ScreenOrientation.Portrait, // Only portrait mode.
		ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
	/// <summary>
	/// Handles different aspects of an app's lifecycle.
	/// </summary>
	public class MainActivity : MauiAppCompatActivity
	{
		/// <summary>
		/// Kept so OnDestroy can unregister the same instance; null whenever nothing is registered.
		/// </summary>
		private ListeningToActivityCallbacks? _activityCallbacks;

		/// <summary>
		/// Keeps track of the current application state.
		/// </summary>
		public static AppState AppState { get; internal set; }

		/// <inheritdoc />
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			Window?.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

			// On API 30+, passing LightStatusBars as both value and mask turns on dark status bar
			// icons without touching other appearance bits.
			if (OperatingSystem.IsAndroidVersionAtLeast(30))
			{
				Window?.InsetsController?.SetSystemBarsAppearance(
					(int)WindowInsetsControllerAppearance.LightStatusBars,
					(int)WindowInsetsControllerAppearance.LightStatusBars
				);
			}
			else if (Window != null && Window.DecorView != null)
			{
#pragma warning disable CA1422
				// Assigning the whole value clears every other system UI flag and leaves only
				// LightStatusBar set.
				Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
#pragma warning restore CA1422
			}

			// A white status bar with a black back arrow matches the dark icons requested above.
			var white = new Color(ContextCompat.GetColor(this, Resource.Color.white));
			var black = new Color(ContextCompat.GetColor(this, Resource.Color.black));

			Window?.SetStatusBarColor(white);
			var arrow = ContextCompat.GetDrawable(this, Resource.Mipmap.arrow_back);

			if (arrow != null)
			{
				// A missing drawable is left untinted and passed on as null.
				SetColorFilter(arrow, black);
			}
			ActionBar?.SetHomeAsUpIndicator(arrow);

			// Paired with the unregister in OnDestroy, so a recreated activity does not leave an
			// extra listener on the Application.
			_activityCallbacks = new ListeningToActivityCallbacks();
			Application?.RegisterActivityLifecycleCallbacks(_activityCallbacks);

			SplashScreenView.Show();

			// Covers a notification tap that started the activity.
			IntentNotificationLogic(Intent);
		}

		/// <inheritdoc />
		protected override void OnStart()
		{
			base.OnStart();
		}

		/// <inheritdoc />
		protected override void OnStop()
		{
			base.OnStop();
		}

		/// <inheritdoc />
		protected override void OnNewIntent(Android.Content.Intent? intent)
		{
			base.OnNewIntent(intent);

			// With SingleTop, taps while the activity is already on top arrive here rather than in
			// OnCreate.
			IntentNotificationLogic(intent);
		}

		/// <inheritdoc />
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		/// <inheritdoc />
		protected override void OnPause()
		{
			base.OnPause();
		}

		/// <inheritdoc />
		protected override void OnResume()
		{
			base.OnResume();
		}

		/// <summary>
		/// SrcIn keeps the drawable's shape and alpha but replaces its colour; API 29+ uses
		/// BlendModeColorFilter, API 24 to 28 uses PorterDuff, and below 24 nothing is tinted.
		/// </summary>
		private static void SetColorFilter(Android.Graphics.Drawables.Drawable drawable, Android.Graphics.Color color)
		{
			if (OperatingSystem.IsAndroidVersionAtLeast(29))
			{
				if (Android.Graphics.BlendMode.SrcIn is not null)
				{
					var filter = new Android.Graphics.BlendModeColorFilter(color, Android.Graphics.BlendMode.SrcIn);
					drawable.SetColorFilter(filter);
				}
			}
			else if (OperatingSystem.IsAndroidVersionAtLeast(24))
			{
#pragma warning disable CA1422, CS0618 // Validate platform compatibility
				if (Android.Graphics.PorterDuff.Mode.SrcIn is not null)
				{
					drawable.SetColorFilter(color, Android.Graphics.PorterDuff.Mode.SrcIn);
				}
#pragma warning restore CA1422, CS0618 // Validate platform compatibility
			}
		}

		private void IntentNotificationLogic(Android.Content.Intent? intent)
		{
			// The caller does not wait; work runs off the UI thread and the continuation,
			// scheduled on the UI context captured here, logs any exception the task ends with.
			Task.Run(async () => await HandleIntentExtras(intent)).ContinueWith(t =>
			{
				if (t.Exception is not null)
				{
					Log.Write(Log.Level.Error, t.Exception, "OnNewIntent failed to handle extras!");
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private async Task HandleIntentExtras(Android.Content.Intent? intent)
		{
			if (intent is null)
			{
				return;
			}

			// Order matters: cancel the notification, route to the tab, publish the push payload,
			// then cancel again.
			var intentExtra = new IntentExtra(intent);

			RemoveMessageFromNotificationView(intentExtra.MessageId);

			// "-1" counts as no tab, the same as null.
			if (intentExtra.TabId is not null && intentExtra.TabId != "-1")
			{
				NotificationHub.ProcessNotification(new NotificationDto { TabId = intentExtra.TabId, IsAlreadyRunning = false });
			}

			if (intentExtra.JsonPushData.Length > 0)
			{
				await EventHub.PublishAsync(new PushReceived { JsonPushData = intentExtra.JsonPushData });
			}

			// Needs to be here as well to clean up, when app is in foreground OnCreate is not called.
			RemoveMessageFromNotificationView(intentExtra.MessageId);
		}

		private void RemoveMessageFromNotificationView(string messageId)
		{
			switch (messageId)
			{
				case null:
				case "":
					return;
				default:
					var notificationManager = (NotificationManager?)GetSystemService(global::Android.Content.Context.NotificationService);

					// A non-numeric or out-of-range id makes Convert.ToInt32 throw, which ends
					// HandleIntentExtras early and is logged by the continuation.
					notificationManager?.Cancel(Convert.ToInt32(messageId));
					break;
			}
		}

		/// <inheritdoc />
		protected override void OnDestroy()
		{
			base.OnDestroy();

			// The null check and reset make a repeated call skip the unregister.
			if (_activityCallbacks is not null)
			{
				Application?.UnregisterActivityLifecycleCallbacks(_activityCallbacks);
				_activityCallbacks = null;
			}
		}
	}
}
