// Stand-in for the Android web view: it records the loaded URL, user agent and history, prints
// each script it evaluates, reports a finished page to its client, and hands what the page posts
// to the exported methods of the objects added with AddJavascriptInterface. It renders nothing
// and fetches no page.
using System.Reflection;
using Android.Content;

namespace Android.Webkit
{
	public sealed class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public string? UserAgentString { get; set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageFinished(WebView? view, string? url) { }
	}

	public interface IValueCallback
	{
		void OnReceiveValue(Java.Lang.Object? value);
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute { }

	public class WebView : Android.Views.View
	{
		readonly List<string> _history = new();
		readonly Dictionary<string, Java.Lang.Object> _interfaces = new();
		int _index = -1;
		WebViewClient? _client;

		public WebView(Context? context) : base(context) => AndroidDevice.WebView = this;

		public WebSettings Settings { get; } = new();
		public string? Url => _index >= 0 ? _history[_index] : null;

		public void SetWebViewClient(WebViewClient client) => _client = client;

		public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => _interfaces[interfaceName] = obj;

		public void LoadUrl(string url)
		{
			_history.RemoveRange(_index + 1, _history.Count - _index - 1);
			_history.Add(url);
			_index++;
			Load();
		}

		public void Reload()
		{
			if (Url != null)
			{
				Load();
			}
		}

		public bool CanGoBack() => _index > 0;

		public void GoBack()
		{
			if (CanGoBack())
			{
				_index--;
				Load();
			}
		}

		void Load()
		{
			var url = Url;
			AndroidDevice.Show($"web: loads {url} as '{Settings.UserAgentString}'");
			AndroidDevice.Main.Post(() => _client?.OnPageFinished(this, url));
		}

		public void EvaluateJavascript(string script, IValueCallback? resultCallback)
		{
			AndroidDevice.Show("web: runs " + script);
			AndroidDevice.Main.Post(() => resultCallback?.OnReceiveValue(null));
		}

		/// <summary>
		/// The page's script calls NAME.METHOD(argument) on an object added with AddJavascriptInterface:
		/// only its [JavascriptInterface] methods exported to Java under that name are there.
		/// </summary>
		public void CallFromPage(string interfaceName, string methodName, string argument)
		{
			var method = _interfaces.GetValueOrDefault(interfaceName)?.GetType().GetMethods().FirstOrDefault(m =>
				m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null && m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == methodName);
			if (method == null)
			{
				AndroidDevice.Show($"web: TypeError: {interfaceName}.{methodName} is not a function");
				return;
			}
			method.Invoke(_interfaces[interfaceName], [argument]);
		}
	}
}
