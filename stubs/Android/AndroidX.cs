// Stand-in for AndroidX (core, appcompat) types that the app uses.
using Android.App;
using Android.Content;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		/// <summary>The colour of res/values/colors.xml with the name of the id, as ARGB.</summary>
		public static int GetColor(Context context, int id)
		{
			// Only res/values/colors.xml is read, so a colour from a qualified folder such as
			// values-night or from res/color is never returned, unlike Android.
			var hex = Android.Content.Res.Resources.Values("colors", "color", Android.Content.Res.Resources.NameOf(id)).TrimStart('#');
			return (int)Convert.ToUInt32(hex.Length == 6 ? "FF" + hex : hex, 16);
		}

		public static Android.Graphics.Drawables.Drawable? GetDrawable(Context context, int id)
		{
			var name = Android.Content.Res.Resources.NameOf(id);
			// The first file of that name in any res folder is used, whatever its density or other
			// qualifier.
			var file = Directory.GetFiles(Path.Combine(Android.AndroidDevice.AppDir, "res"), name + ".*", SearchOption.AllDirectories).FirstOrDefault();
			return file == null ? null : new Android.Graphics.Drawables.Drawable(file);
		}
	}
}

namespace AndroidX.Core.App
{
	public static class NotificationCompat
	{
		public const int PriorityHigh = 1;

		public sealed class Builder
		{
			readonly string _channelId;
			string? _title, _text;
			int _icon;
			bool _autoCancel;
			Android.Net.Uri? _sound;
			int _priority;
			long[]? _vibrate;
			PendingIntent? _contentIntent;

			public Builder(Context context, string channelId) => _channelId = channelId;

			public Builder SetSmallIcon(int icon) { _icon = icon; return this; }
			public Builder SetContentTitle(string? title) { _title = title; return this; }
			public Builder SetContentText(string? text) { _text = text; return this; }
			public Builder SetAutoCancel(bool autoCancel) { _autoCancel = autoCancel; return this; }
			public Builder SetSound(Android.Net.Uri? sound) { _sound = sound; return this; }
			public Builder SetPriority(int priority) { _priority = priority; return this; }
			public Builder SetVibrate(long[]? pattern) { _vibrate = pattern; return this; }
			public Builder SetContentIntent(PendingIntent? intent) { _contentIntent = intent; return this; }

			public Notification Build() => new()
			{
				ChannelId = _channelId,
				Title = _title,
				Text = _text,
				SmallIcon = _icon,
				AutoCancel = _autoCancel,
				Sound = _sound,
				Priority = _priority,
				Vibrate = _vibrate,
				ContentIntent = _contentIntent
			};
		}
	}

	public sealed class NotificationManagerCompat
	{
		public static NotificationManagerCompat From(Context context) => new();

		public bool AreNotificationsEnabled() => NotificationManager.Instance.AreNotificationsEnabled();

		public void Notify(int id, Notification notification) => NotificationManager.Instance.Notify(id, notification);
	}
}

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Activity { }
}
