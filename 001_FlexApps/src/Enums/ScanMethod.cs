/*
 * Scan methods, with Unknown as the zero default value.
 */
namespace Flex.Apps.Enums
{
    public enum ScanMethod
    {
        Unknown,

        ScanTag,

        QRCode
    }
}
