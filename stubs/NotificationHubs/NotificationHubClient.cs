// Stand-in for the Azure Notification Hubs client. The real hub is a service that commands other
// machines; this one keeps the installations it is given, per hub, in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Azure.NotificationHubs
{
	public enum NotificationPlatform
	{
		Wns = 1,
		Apns = 2,
		FcmV1 = 10
	}

	public class Installation
	{
		public string InstallationId { get; set; }
		public NotificationPlatform Platform { get; set; }
		public string PushChannel { get; set; }
		public IList<string> Tags { get; set; }
	}

	public class NotificationHubClient
	{
		/// <summary>The installations of each hub, by hub name and installation id.</summary>
		public static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, Installation>> Hubs = new();

		/// <summary>
		/// Stub only: the Azure client has no such event. Here each stored or deleted installation
		/// is reported as one line of text, and the tests wait for that line.
		/// </summary>
		public static event Action<string> Changed;

		readonly string _hubPath;

		NotificationHubClient(string hubPath) => _hubPath = hubPath;

		ConcurrentDictionary<string, Installation> Installations => Hubs.GetOrAdd(_hubPath, _ => new());

		public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath)
		{
			if (!connectionString.Contains("Endpoint=sb://") || !connectionString.Contains("SharedAccessKeyName="))
			{
				throw new ArgumentException("Invalid connection string", nameof(connectionString));
			}
			return new NotificationHubClient(notificationHubPath);
		}

		public Task CreateOrUpdateInstallationAsync(Installation installation)
		{
			if (string.IsNullOrEmpty(installation.InstallationId) || string.IsNullOrEmpty(installation.PushChannel))
			{
				throw new Messaging.MessagingException("Installation id and push channel are required.");
			}
			Installations[installation.InstallationId] = installation;
			Changed?.Invoke($"hub {_hubPath}: installation {installation.InstallationId} {installation.Platform} tags {string.Join(",", installation.Tags ?? new List<string>())}");
			return Task.CompletedTask;
		}

		public Task DeleteInstallationAsync(string installationId)
		{
			if (Installations.TryRemove(installationId, out _))
			{
				Changed?.Invoke($"hub {_hubPath}: installation {installationId} deleted");
			}
			return Task.CompletedTask;
		}
	}
}

namespace Microsoft.Azure.NotificationHubs.Messaging
{
	public class MessagingException : Exception
	{
		public MessagingException(string message) : base(message) { }
	}
}
