/*
 * Holds the notification hub name and chooses the listen connection string by
 * Configuration.IsProduction. It also turns an incoming notification that carries a real tab id
 * into a Navigate event on EventHub.
 */
using Flex.Apps.Dto;
using Flex.Apps.Events.Send;
using Firebase.Messaging;
using Flex.Apps.Shared;

namespace Flex.Apps.Managers
{
	internal sealed class NotificationHub
	{
		public const string NotificationHubName = "e-vaskeri";
		const string _listenConnectionStringSandbox = "Endpoint=sb://Zenviria-Sandbox.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SANDBOX_LISTEN_SHARED_ACCESS_KEY>";
		const string _listenConnectionStringProduction = "Endpoint=sb://zenviria.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<PRODUCTION_LISTEN_SHARED_ACCESS_KEY>";

		public static string ListenConnectionString =>
			Configuration.IsProduction() ? _listenConnectionStringProduction : _listenConnectionStringSandbox;

		public static void ProcessNotification(NotificationDto notificationDto)
		{
			var tabId = notificationDto.TabId;
			// A blank tab id, or the default "-1", produces no navigation.
			if (!String.IsNullOrWhiteSpace(tabId) && tabId != Configuration.DefaultTabId)
			{
				// The publish task is discarded, so this method returns without waiting for
				// subscribers, and their failures are not seen here.
				_ =EventHub.PublishAsync<Navigate>(new Navigate
				{
					TabId = tabId,
					IsAlreadyRunning = notificationDto.IsAlreadyRunning
				});
			}
		}
	}
}
