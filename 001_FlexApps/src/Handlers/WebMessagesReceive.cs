/*
 * Turns each message the web page posts into app state or an action. The raw text is parsed into
 * WebMessage, and its type is checked against WebMessageReceive. The matching case then stores the
 * value in AppSettings, publishes an event through EventHub, or awaits a manager call. The stored
 * session id is what System.WaitForWebSessionIsAvailable polls for.
 */
using Flex.Apps.Enums;
using Flex.Apps.Events.Receive;
using Flex.Apps.Logging;
using Flex.Apps.Managers;
using Flex.Apps.Shared;

namespace Flex.Apps.Handlers;

/// <summary>
/// The messages the web page posts to the app: a JSON object with the WebMessageReceive kind as
/// "type" and an optional text "value", e.g. {"type":"CurrentUrl","value":"https://..."}.
/// Unknown kinds and malformed messages are logged and ignored.
/// </summary>
internal static class WebMessagesReceive
{
    private sealed class WebMessage
    {
        public string? Type { get; set; }
        public string? Value { get; set; }
    }

    /// <summary>
    /// This is async void because it is an event handler, and nothing awaits it. The try/catch
    /// keeps a failing awaited call from escaping the method.
    /// </summary>
    public static async void Browser_RawMessageReceived(object? sender, HybridWebView.HybridWebViewRawMessageReceivedEventArgs e)
    {
        try
        {
            var message = Shared.Json.Convert.TryDeserializeObject<WebMessage>(e.Message ?? string.Empty);
            // Enum.TryParse also accepts numeric text, so IsDefined is needed as well. For
            // example, {"type":"99"} parses to 99, but 99 is not defined, so the message is logged
            // and ignored. A null type fails TryParse.
            if (!message.Success || !Enum.TryParse<WebMessageReceive>(message.Result?.Type, out var kind) || !Enum.IsDefined(kind))
            {
                Log.Write(Log.Level.Warning, $"Unknown web message ignored: {e.Message}");
                return;
            }

            // Result cannot be null here, because a null Result fails the check above. A missing
            // value becomes empty, so a CurrentSessionId message without one keeps
            // WaitForWebSessionIsAvailable waiting.
            var value = message.Result.Value ?? string.Empty;
            switch (kind)
            {
                case WebMessageReceive.CurrentUrl:
                    Managers.AppSettings.WebViewCurrentUrl = value;
                    break;
                case WebMessageReceive.CurrentSessionId:
                    Managers.AppSettings.WebViewCurrentSessionId = value;
                    break;
                case WebMessageReceive.HideSplash:
                    // With no Splash subscriber, PublishAsync returns an empty array and nothing
                    // happens.
                    await EventHub.PublishAsync(new Splash());
                    break;
                case WebMessageReceive.RegisterForPush:
                    await Managers.User.RegisterUserForPush(true);
                    break;
                case WebMessageReceive.CheckPushEnabled:
                    await Managers.User.RegisterNotificationLogic();
                    break;
                case WebMessageReceive.OpenPushSettings:
                    await Push.Register.OpenNativePushSettings();
                    break;
                case WebMessageReceive.ApplePay:
                    await Payment.OpenPaymentView(value);
                    break;
                case WebMessageReceive.ScanTag:
                    await EventHub.PublishAsync(new Scan { Method = ScanMethod.ScanTag });
                    break;
                case WebMessageReceive.ScanQR:
                    await EventHub.PublishAsync(new Scan { Method = ScanMethod.QRCode });
                    break;
                case WebMessageReceive.QrCode:
                    await EventHub.PublishAsync(new QRCode { Value = value });
                    break;
                case WebMessageReceive.StoreReview:
                    await Package.RequestStoreReviewWithPrompt();
                    break;
                case WebMessageReceive.Logout:
                    await Managers.User.Logout();
                    break;
                case WebMessageReceive.ShowQRCode:
                    await EventHub.PublishAsync(new ShowQRCode { Value = value });
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Write(Log.Level.Error, ex, $"Web message failed: {e.Message}");
        }
    }
}
