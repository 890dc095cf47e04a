using Flex.Apps.Enums;

namespace Flex.Apps.Events.Send
{
    /// <summary>
    /// Events that end in something sent to the web page.
    /// </summary>
    public class BarCodeScanned
    {
        public ScanMethod ScanMethod { get; set; }
        public string BarCodeValue { get; set; } = string.Empty;
        /// <summary>
        /// Set by the subscriber that handled the code.
        /// </summary>
        public bool ScanResultHandled { get; set; }
    }

    public class Navigate
    {
        public string TabId { get; set; } = Managers.Configuration.DefaultTabId;
        public bool IsAlreadyRunning { get; set; }
        /// <summary>
        /// Empty means the tab is opened by the page itself.
        /// </summary>
        public string Url { get; set; } = string.Empty;
    }

    public class PushReceived
    {
        public string JsonPushData { get; set; } = string.Empty;
    }
}
