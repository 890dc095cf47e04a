namespace HybridWebView
{
    /// <summary>
    /// A web view that opens StartPath with CustomUserAgent and raises RawMessageReceived for each
    /// message the page posts to the app.
    /// </summary>
    public class HybridWebView : WebView
    {
        public string? StartPath { get; set; }

        public string? CustomUserAgent { get; set; }

        public event EventHandler<HybridWebViewRawMessageReceivedEventArgs>? RawMessageReceived;

        public void Navigate(string url)
        {
            Handler?.Invoke(nameof(Navigate), url);
        }

        /// <summary>
        /// Runs the script in the page as it is written; without a page there is nothing to run.
        /// </summary>
        public new async Task<string?> EvaluateJavaScriptAsync(string script)
        {
            if (Handler == null)
            {
                return null;
            }
            var request = new EvaluateJavaScriptAsyncRequest(script);
            Handler.Invoke(nameof(IWebView.EvaluateJavaScriptAsync), request);
            return await request.Task;
        }

        internal void OnRawMessageReceived(string message)
        {
            RawMessageReceived?.Invoke(this, new HybridWebViewRawMessageReceivedEventArgs(message));
        }
    }

    public class HybridWebViewRawMessageReceivedEventArgs : EventArgs
    {
        public HybridWebViewRawMessageReceivedEventArgs(string? message)
        {
            Message = message;
        }

        public string? Message { get; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class HybridWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddHybridWebView(this IServiceCollection services)
        {
            return services.ConfigureMauiHandlers(handlers => handlers.AddHandler<global::HybridWebView.HybridWebView, global::HybridWebView.HybridWebViewHandler>());
        }
    }
}
