/*
 * Kinds of incoming web messages, such as hiding the splash screen, push registration, scanning,
 * QR display and logout.
 */
namespace Flex.Apps.Enums
{
    enum WebMessageReceive
    {
        CurrentUrl,
        HideSplash,
        CurrentSessionId,
        RegisterForPush,
        CheckPushEnabled,
        OpenPushSettings,
        ApplePay,
        ScanTag,
        ScanQR,
        QrCode,
        StoreReview,
        Logout,
        ShowQRCode
    }
}
