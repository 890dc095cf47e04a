#if ANDROID
using Android.Webkit;
using Microsoft.Maui.Handlers;
using AWebView = Android.Webkit.WebView;

namespace HybridWebView;

/// <summary>
/// Drives the Android web view: loads StartPath with the user agent, keeps CanGoBack current,
/// raises Navigated when a page has finished, and hands the page's messages to the control
/// through the "hybridWebViewHost" JavaScript interface (the page calls
/// hybridWebViewHost.sendMessage(json)).
/// </summary>
public class HybridWebViewHandler : ViewHandler<HybridWebView, AWebView>
{
    public static readonly PropertyMapper<HybridWebView, HybridWebViewHandler> HybridWebViewMapper = new(ViewMapper)
    {
        [nameof(HybridWebView.CustomUserAgent)] = (handler, view) => handler.PlatformView.Settings.UserAgentString = view.CustomUserAgent,
        [nameof(HybridWebView.StartPath)] = (handler, view) =>
        {
            if (!string.IsNullOrEmpty(view.StartPath))
            {
                handler.PlatformView.LoadUrl(view.StartPath);
            }
        }
    };

    public static readonly CommandMapper<HybridWebView, HybridWebViewHandler> HybridWebViewCommandMapper = new(ViewCommandMapper)
    {
        [nameof(IWebView.Reload)] = (handler, view, args) => handler.PlatformView.Reload(),
        [nameof(IWebView.GoBack)] = (handler, view, args) => handler.PlatformView.GoBack(),
        [nameof(HybridWebView.Navigate)] = (handler, view, args) => handler.PlatformView.LoadUrl((string)args!),
        [nameof(IWebView.EvaluateJavaScriptAsync)] = (handler, view, args) =>
        {
            var request = (EvaluateJavaScriptAsyncRequest)args!;
            handler.PlatformView.EvaluateJavascript(request.Script, new ResultCallback(request));
        }
    };

    public HybridWebViewHandler() : base(HybridWebViewMapper, HybridWebViewCommandMapper)
    {
    }

    protected override AWebView CreatePlatformView()
    {
        var webView = new AWebView(Android.App.Application.Context);
        webView.Settings.JavaScriptEnabled = true;
        webView.SetWebViewClient(new Client(this));
        webView.AddJavascriptInterface(new Host(this), "hybridWebViewHost");
        return webView;
    }

    private sealed class Client(HybridWebViewHandler handler) : WebViewClient
    {
        public override void OnPageFinished(AWebView? view, string? url)
        {
            IWebView webView = handler.VirtualView;
            webView.CanGoBack = view?.CanGoBack() ?? false;
            webView.Navigated(WebNavigationEvent.NewPage, url ?? string.Empty, WebNavigationResult.Success);
        }
    }

    private sealed class Host(HybridWebViewHandler handler) : Java.Lang.Object
    {
        [JavascriptInterface]
        [Java.Interop.Export("sendMessage")]
        public void SendMessage(string message)
        {
            handler.VirtualView?.OnRawMessageReceived(message);
        }
    }

    private sealed class ResultCallback(EvaluateJavaScriptAsyncRequest request) : Java.Lang.Object, IValueCallback
    {
        public void OnReceiveValue(Java.Lang.Object? value)
        {
            request.SetResult(value?.ToString() ?? "null");
        }
    }
}
#endif
