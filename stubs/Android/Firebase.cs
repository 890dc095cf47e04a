// Stand-in for Xamarin.Firebase.Messaging: the device delivers tokens and messages to the app's
// messaging service; nothing reaches Firebase's servers.
namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Android.App.Service
	{
		public virtual void OnNewToken(string token) { }

		public virtual void OnMessageReceived(RemoteMessage message) { }
	}

	public sealed class RemoteMessage
	{
		readonly Notification? _notification;

		public RemoteMessage(string? from, string? messageId, IDictionary<string, string> data, Notification? notification)
		{
			From = from;
			MessageId = messageId;
			Data = data;
			_notification = notification;
		}

		public string? From { get; }
		public string? MessageId { get; }
		public IDictionary<string, string> Data { get; }

		public Notification? GetNotification() => _notification;

		public sealed class Notification
		{
			public string? Title { get; init; }
			public string? Body { get; init; }
			public string? Sound { get; init; }
		}
	}
}
