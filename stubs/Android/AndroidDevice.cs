// Stand-in for the Android device itself: its main looper, the activity stack, the notification
// tray, network, location and granted permissions, and what the screen shows. There is no Android
// on this machine; the device program and the tests drive the app through this class.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Android.App;
using Android.Content;
using Application = Android.App.Application;

namespace Android;

public static class AndroidDevice
{
	public static string AppDir { get; private set; } = "";
	public static string DataDir { get; private set; } = "";
	public static int SdkInt { get; set; } = 34;
	public static string Release { get; set; } = "14";
	public static string Model { get; set; } = "Pixel 8";
	public static string Manufacturer { get; set; } = "Google";
	public static string Locale { get; set; } = "da_DK";
	public static string AndroidId { get; } = Guid.NewGuid().ToString("N")[..16];
	public static bool Internet { get; private set; } = true;
	public static bool WiFi { get; private set; } = true;
	public static (double Latitude, double Longitude)? Location { get; private set; }
	public static readonly HashSet<string> Granted = new();
	/// <summary>Permissions refused in their dialog: Android then says a rationale should be shown.</summary>
	public static readonly HashSet<string> Refused = new();
	/// <summary>Permissions whose next dialog the user refuses.</summary>
	static readonly HashSet<string> _refuses = new();
	static readonly List<TaskCompletionSource<string>> _dialogs = new();
	public static event Action? NetworkChanged;
	public static event Action? LocationChanged;

	public static readonly Looper Main = new();
	internal static readonly List<Activity> Activities = new();
	public static Activity? CurrentActivity => Activities.LastOrDefault();
	public static Android.Webkit.WebView? WebView { get; internal set; }
	public static readonly ConcurrentDictionary<int, Notification> Tray = new();
	public static readonly ConcurrentDictionary<string, NotificationChannel> Channels = new();
	internal static Service? FirebaseService;
	static Type? _launcher;
	static int _systemNotifications;

	static readonly List<string> _shown = new();
	public static event Action<string>? Shows;

	/// <summary>Prints a line of what the device shows and keeps it for whoever reads the screen.</summary>
	public static void Show(string line)
	{
		lock (_shown)
		{
			_shown.Add(line);
		}
		Shows?.Invoke(line);
	}

	public static string[] Shown()
	{
		lock (_shown)
		{
			return _shown.ToArray();
		}
	}

	/// <summary>Installs the app's files (manifest and res/) and gives it its data folder, as Android does on install.</summary>
	public static void Install(string appDir, string dataDir)
	{
		AppDir = appDir;
		DataDir = dataDir;
		Directory.CreateDirectory(dataDir);
		// Environment.SpecialFolder.LocalApplicationData is the app's files folder on Android.
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDir);
		foreach (var line in File.Exists(PermissionsFile) ? File.ReadAllLines(PermissionsFile) : [])
		{
			(line.StartsWith("granted ") ? Granted : Refused).Add(line.Split(' ')[1]);
		}
	}

	// Android keeps the app's permission answers across launches.
	static string PermissionsFile => Path.Combine(DataDir, "permissions.txt");

	static void SavePermissions() =>
		File.WriteAllLines(PermissionsFile, Granted.Select(p => "granted " + p).Concat(Refused.Select(p => "refused " + p)));

	/// <summary>The user allows the permission in the phone's settings.</summary>
	public static void Grant(string permission)
	{
		_refuses.Remove(permission);
		Refused.Remove(permission);
		Granted.Add(permission);
		SavePermissions();
	}

	/// <summary>The user takes the permission back in the phone's settings and refuses its next dialog.</summary>
	public static void Deny(string permission)
	{
		Granted.Remove(permission);
		_refuses.Add(permission);
		SavePermissions();
	}

	/// <summary>The system's permission dialog: the user allows it unless told to refuse it.</summary>
	public static bool AskPermission(string permission)
	{
		var allowed = !_refuses.Remove(permission);
		Show($"permission: {permission} asked, {(allowed ? "allowed" : "refused")}");
		if (allowed)
		{
			Grant(permission);
		}
		else
		{
			Refused.Add(permission);
			SavePermissions();
		}
		return allowed;
	}

	/// <summary>Shows a dialog over the screen; the user's answer to it is the result.</summary>
	public static Task<string> Ask(string line)
	{
		var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
		lock (_dialogs)
		{
			_dialogs.Add(answer);
		}
		Show(line);
		return answer.Task;
	}

	/// <summary>The user answers the dialog on top, once one is open (waiting up to 5 s for it).</summary>
	public static void Answer(string text)
	{
		for (var i = 0; i < 50; i++)
		{
			lock (_dialogs)
			{
				if (_dialogs.Count > 0)
				{
					var top = _dialogs[^1];
					_dialogs.RemoveAt(_dialogs.Count - 1);
					top.SetResult(text);
					return;
				}
			}
			Thread.Sleep(100);
		}
		Show("device: no dialog is open");
	}

	/// <summary>Starts the app as Android does: the [Application] class, then the MainLauncher activity.</summary>
	public static void Launch(Assembly app)
	{
		// On Android the runtime's default culture is the phone's locale, on every thread.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(Locale.Replace('_', '-'));
		var types = app.GetTypes();
		Main.Send(() =>
		{
			var application = types.First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
			var instance = (Application)Activator.CreateInstance(application, IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer)!;
			Application.Context = instance;
			instance.OnCreate();
			var firebase = types.First(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
			FirebaseService = (Service)Activator.CreateInstance(firebase, true)!;
			_launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			StartActivity(new Intent(instance, _launcher).AddFlags(ActivityFlags.NewTask));
		});
	}

	// Firebase calls the messaging service on a worker thread, as here on the caller's.
	public static void DeliverToken(string token) => ((Firebase.Messaging.FirebaseMessagingService)FirebaseService!).OnNewToken(token);

	// While the app is not on the screen, the system shows a message's notification part itself;
	// its tap starts the launcher activity with the message's data as extras.
	public static void DeliverMessage(Firebase.Messaging.RemoteMessage message)
	{
		if (message.GetNotification() is not { } part || CurrentActivity?.State == Activity.Lifecycle.Resumed)
		{
			((Firebase.Messaging.FirebaseMessagingService)FirebaseService!).OnMessageReceived(message);
			return;
		}
		var intent = new Intent(Application.Context, _launcher!);
		foreach (var pair in message.Data)
		{
			intent.PutExtra(pair.Key, pair.Value);
		}
		NotificationManager.Instance.CreateNotificationChannel(new NotificationChannel("fcm_fallback_notification_channel", "Miscellaneous", NotificationImportance.Default));
		NotificationManager.Instance.Notify(Interlocked.Increment(ref _systemNotifications), new Notification
		{
			ChannelId = "fcm_fallback_notification_channel",
			Title = part.Title,
			Text = part.Body,
			AutoCancel = true,
			ContentIntent = PendingIntent.GetActivity(Application.Context, 0, intent, PendingIntentFlags.Immutable)
		});
	}

	public static void TapNotification(int id)
	{
		Main.Send(() =>
		{
			if (!Tray.TryGetValue(id, out var notification))
			{
				Show($"notification: no notification {id}");
				return;
			}
			if (notification.AutoCancel)
			{
				Tray.TryRemove(id, out _);
			}
			notification.ContentIntent?.Send();
		});
	}

	public static void SetNetwork(bool internet, bool wifi)
	{
		Internet = internet;
		WiFi = wifi;
		NetworkChanged?.Invoke();
	}

	public static void SetLocation(double latitude, double longitude)
	{
		Location = (latitude, longitude);
		LocationChanged?.Invoke();
	}

	public static void Background() => Main.Send(() => { if (CurrentActivity is { } top) Stop(top); Show("activity: app in background"); });

	public static void Foreground() => Main.Send(() => { if (CurrentActivity is { } top) Resume(top); });

	public static void Back() => Main.Send(() => CurrentActivity?.OnBackPressed());

	internal static void StartActivity(Intent intent)
	{
		if (intent.Component == null)
		{
			// An implicit intent opens another app: a browser, the store, the settings.
			Show("intent: " + intent);
			return;
		}
		Main.Post(() => Open(intent));
	}

	static void Open(Intent intent)
	{
		var type = intent.Component!;
		var attribute = type.GetCustomAttribute<ActivityAttribute>();
		var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || attribute?.LaunchMode == Content.PM.LaunchMode.SingleTop;
		var existing = Activities.LastOrDefault(a => a.GetType() == type);
		if (existing != null && intent.Flags.HasFlag(ActivityFlags.ClearTop))
		{
			while (CurrentActivity != existing)
			{
				Destroy(CurrentActivity!);
			}
			if (singleTop)
			{
				existing.DeliverNewIntent(intent);
				Resume(existing);
				return;
			}
			Destroy(existing);
		}
		else if (existing != null && existing == CurrentActivity && singleTop)
		{
			existing.DeliverNewIntent(intent);
			Resume(existing);
			return;
		}
		var previous = CurrentActivity;
		if (previous != null)
		{
			Pause(previous);
		}
		var activity = (Activity)Activator.CreateInstance(type)!;
		activity.Intent = intent;
		Activities.Add(activity);
		Show($"activity: {type.Name} started ({intent.ExtrasText()})");
		activity.Perform(Activity.Lifecycle.Created);
		Resume(activity);
		if (previous != null)
		{
			Stop(previous);
			if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
			{
				Destroy(previous);
			}
		}
	}

	internal static void Resume(Activity activity)
	{
		if (activity.State is Activity.Lifecycle.Created or Activity.Lifecycle.Stopped)
		{
			activity.Perform(Activity.Lifecycle.Started);
		}
		if (activity.State != Activity.Lifecycle.Resumed)
		{
			activity.Perform(Activity.Lifecycle.Resumed);
		}
	}

	static void Pause(Activity activity)
	{
		if (activity.State == Activity.Lifecycle.Resumed)
		{
			activity.Perform(Activity.Lifecycle.Paused);
		}
	}

	static void Stop(Activity activity)
	{
		Pause(activity);
		if (activity.State == Activity.Lifecycle.Paused)
		{
			activity.Perform(Activity.Lifecycle.Stopped);
		}
	}

	internal static void Destroy(Activity activity, bool resumeNext = false)
	{
		Stop(activity);
		Activities.Remove(activity);
		activity.Perform(Activity.Lifecycle.Destroyed);
		Show($"activity: {activity.GetType().Name} finished");
		if (Activities.Count == 0)
		{
			Show("activity: app closed, home screen shown");
		}
		else if (resumeNext)
		{
			Resume(CurrentActivity!);
		}
	}
}

/// <summary>The main thread: runs posted work in order, with a SynchronizationContext that posts to it.</summary>
public sealed class Looper : SynchronizationContext
{
	readonly BlockingCollection<Action> _queue = new();
	readonly Thread _thread;

	public Looper()
	{
		_thread = new Thread(Loop) { IsBackground = true, Name = "main" };
		_thread.Start();
	}

	public bool IsCurrent => Thread.CurrentThread == _thread;

	void Loop()
	{
		SetSynchronizationContext(this);
		foreach (var action in _queue.GetConsumingEnumerable())
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				// An exception on the main thread ends the app, as on Android.
				AndroidDevice.Show("device: FATAL EXCEPTION: main " + ex.GetType().Name + ": " + ex.Message);
				new Thread(() => throw ex).Start();
			}
		}
	}

	public void Post(Action action) => _queue.Add(action);

	public void PostDelayed(TimeSpan delay, Action action) => Task.Delay(delay).ContinueWith(_ => Post(action));

	public override void Post(SendOrPostCallback d, object? state) => Post(() => d(state));

	public override void Send(SendOrPostCallback d, object? state) => Send(() => d(state));

	/// <summary>Runs the action on the main thread and waits for it.</summary>
	public void Send(Action action)
	{
		if (IsCurrent)
		{
			action();
			return;
		}
		using var done = new ManualResetEventSlim();
		Exception? error = null;
		Post(() =>
		{
			try { action(); }
			catch (Exception ex) { error = ex; }
			finally { done.Set(); }
		});
		done.Wait();
		if (error != null)
		{
			throw error;
		}
	}

	public override SynchronizationContext CreateCopy() => this;
}
