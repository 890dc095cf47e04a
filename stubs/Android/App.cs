// Stand-in for Mono.Android's Android.App types: the application, activities with their
// lifecycle, services, the manifest attributes, notifications, channels and pending intents.
using Android.Content;
using Android.OS;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string? Label { get; set; }
		public string? Icon { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public Android.Content.PM.LaunchMode LaunchMode { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) => Actions = actions;

		public string[] Actions { get; }
	}

	public class Application : ContextWrapper
	{
		readonly List<IActivityLifecycleCallbacks> _callbacks = new();

		public Application() { }

		public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

		public static Context Context { get; internal set; } = null!;

		public virtual void OnCreate() { }

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);

		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Remove(callback);

		internal void Dispatch(Action<IActivityLifecycleCallbacks> action) => _callbacks.ToList().ForEach(action);

		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle? savedInstanceState);
			void OnActivityStarted(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityStopped(Activity activity);
			void OnActivityDestroyed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
		}
	}

	public class Service : ContextWrapper { }

	public sealed class ActionBar : Java.Lang.Object
	{
		public void SetHomeAsUpIndicator(Android.Graphics.Drawables.Drawable? indicator) { }
	}

	public class Activity : ContextWrapper
	{
		public enum Lifecycle { Created, Started, Resumed, Paused, Stopped, Destroyed }

		public Activity() => Window = new Android.Views.Window(this);

		public Lifecycle State { get; private set; }
		public Intent? Intent { get; set; }
		public Android.Views.Window? Window { get; }
		// The app's theme has no action bar.
		public ActionBar? ActionBar => null;
		public Application? Application => Application.Context as Application;

		void Dispatch(Lifecycle state, Action<Application.IActivityLifecycleCallbacks> callback)
		{
			State = state;
			Application?.Dispatch(callback);
		}

		protected virtual void OnCreate(Bundle? savedInstanceState) => Dispatch(Lifecycle.Created, c => c.OnActivityCreated(this, savedInstanceState));
		protected virtual void OnStart() => Dispatch(Lifecycle.Started, c => c.OnActivityStarted(this));
		protected virtual void OnRestart() { }
		protected virtual void OnResume() => Dispatch(Lifecycle.Resumed, c => c.OnActivityResumed(this));
		protected virtual void OnPause() => Dispatch(Lifecycle.Paused, c => c.OnActivityPaused(this));
		protected virtual void OnStop() => Dispatch(Lifecycle.Stopped, c => c.OnActivityStopped(this));
		protected virtual void OnDestroy() => Dispatch(Lifecycle.Destroyed, c => c.OnActivityDestroyed(this));
		protected virtual void OnNewIntent(Intent? intent) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
		public virtual void OnBackPressed() => Finish();

		public void Finish() => AndroidDevice.Destroy(this, true);

		internal void DeliverNewIntent(Intent intent) => OnNewIntent(intent);

		internal void Perform(Lifecycle step)
		{
			switch (step)
			{
				// OnCreate always gets a null bundle, so no saved instance state comes back,
				// unlike Android after an activity is recreated.
				case Lifecycle.Created: OnCreate(null); break;
				case Lifecycle.Started: if (State == Lifecycle.Stopped) OnRestart(); OnStart(); break;
				case Lifecycle.Resumed: OnResume(); break;
				case Lifecycle.Paused: OnPause(); break;
				case Lifecycle.Stopped: OnStop(); break;
				default: OnDestroy(); break;
			}
		}
	}

	public enum NotificationImportance { Default = 3, High = 4 }

	[Flags]
	public enum PendingIntentFlags { Immutable = 0x4000000, OneShot = 0x40000000 }

	public sealed class PendingIntent : Java.Lang.Object
	{
		PendingIntent(Intent intent) => Intent = intent;

		public Intent Intent { get; }

		/// <summary>
		/// Context, request code and flags are ignored, and each call makes a new PendingIntent,
		/// where Android hands back the existing one for an equal intent with the same request
		/// code.
		/// </summary>
		public static PendingIntent? GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent);

		public void Send() => AndroidDevice.StartActivity(Intent.AddFlags(ActivityFlags.NewTask));
	}

	public sealed class Notification : Java.Lang.Object
	{
		public string? ChannelId { get; init; }
		public string? Title { get; init; }
		public string? Text { get; init; }
		public int SmallIcon { get; init; }
		public bool AutoCancel { get; init; }
		public Android.Net.Uri? Sound { get; init; }
		public int Priority { get; init; }
		public long[]? Vibrate { get; init; }
		public PendingIntent? ContentIntent { get; init; }
	}

	public sealed class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string? Description { get; set; }
		public Android.Net.Uri? Sound { get; private set; }
		public bool ShouldVibrate { get; private set; }
		public long[]? VibrationPattern { get; private set; }

		/// <summary>
		/// The audio attributes are dropped; only the sound's Uri is kept.
		/// </summary>
		public void SetSound(Android.Net.Uri? sound, Android.Media.AudioAttributes? audioAttributes) => Sound = sound;
		public void EnableVibration(bool vibration) => ShouldVibrate = vibration;
		public void SetVibrationPattern(long[]? pattern) => VibrationPattern = pattern;
	}

	public sealed class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new();

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			// A second channel with an existing id leaves the first untouched, even its name,
			// whereas Android updates the name and description of the existing channel.
			if (AndroidDevice.Channels.TryAdd(channel.Id, channel))
			{
				AndroidDevice.Show($"notification: channel {channel.Id} '{channel.Name}' sound={channel.Sound} vibrate=[{string.Join(",", channel.VibrationPattern ?? [])}]");
			}
		}

		public NotificationChannel? GetNotificationChannel(string channelId) => AndroidDevice.Channels.GetValueOrDefault(channelId);

		public void DeleteNotificationChannel(string channelId) => AndroidDevice.Channels.TryRemove(channelId, out _);

		public void Notify(int id, Notification notification)
		{
			if (!AreNotificationsEnabled())
			{
				AndroidDevice.Show($"notification: {id} dropped, POST_NOTIFICATIONS not granted");
				return;
			}
			if (notification.ChannelId == null || !AndroidDevice.Channels.ContainsKey(notification.ChannelId))
			{
				AndroidDevice.Show($"notification: dropped, no channel {notification.ChannelId}");
				return;
			}
			AndroidDevice.Tray[id] = notification;
			AndroidDevice.Show($"notification: {id} '{notification.Title}' '{notification.Text}' on channel {notification.ChannelId}");
		}

		public void Cancel(int id)
		{
			if (AndroidDevice.Tray.TryRemove(id, out _))
			{
				AndroidDevice.Show($"notification: {id} removed");
			}
		}

		// Asked for by the app's notification permission, granted on the device.
		public bool AreNotificationsEnabled() => AndroidDevice.SdkInt < 33 || AndroidDevice.Granted.Contains(Android.Manifest.Permission.PostNotifications);
	}
}
