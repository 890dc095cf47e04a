/*
 * Outgoing web message kinds; the only one marks a scanned barcode.
 */
namespace Flex.Apps.Enums
{
    enum WebMessageSend
    {
        BarCodeScanned
    }
}
