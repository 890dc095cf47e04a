/*
 * Which tab a notification opens, and whether the app was already running.
 */
namespace Flex.Apps.Dto
{
    public class NotificationDto
    {
        public string TabId { get; set; } = Managers.Configuration.DefaultTabId;
        public bool IsAlreadyRunning { get; set; }
    }
}
