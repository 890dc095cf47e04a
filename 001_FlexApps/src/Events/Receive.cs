using Flex.Apps.Enums;

namespace Flex.Apps.Events.Receive
{
    /// <summary>
    /// Events that start with a message from the web page.
    /// </summary>
    public class Splash
    {
    }

    public class Scan
    {
        public ScanMethod Method { get; set; }
    }

    public class QRCode
    {
        public string Value { get; set; } = string.Empty;
    }

    public class ShowQRCode
    {
        public string Value { get; set; } = string.Empty;
    }
}
