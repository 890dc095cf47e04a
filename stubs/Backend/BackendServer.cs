// Stand-in for the Zenviria backend and the log service, which cannot be had here. It serves on
// 127.0.0.1 exactly the calls the app makes, keeps what it is sent and answers as the app's DTOs
// expect: {"return": N} with the numbers of Root.ReturnTypes (0 OK, 2 SessionError).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Web;

namespace Backend;

public sealed class BackendServer : IDisposable
{
	const int Ok = 0;
	const int SessionError = 2;

	readonly HttpListener _listener = new();

	/// <summary>The user push registrations by device id, with the values the app sent.</summary>
	public readonly ConcurrentDictionary<string, IDictionary<string, string>> UserRegistrations = new();
	/// <summary>The push token of each device tag.</summary>
	public readonly ConcurrentDictionary<string, string> DeviceTags = new();
	/// <summary>The app version each device last reported.</summary>
	public readonly ConcurrentDictionary<string, string> Versions = new();
	public readonly ConcurrentQueue<string> PushRequests = new();
	/// <summary>The log entries received: level, message and the app and device fields.</summary>
	public readonly ConcurrentQueue<Dictionary<string, string>> LogEntries = new();

	public event Action<string>? Request;

	public BackendServer()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		var port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = $"http://127.0.0.1:{port}/";
		_listener.Prefixes.Add(Url);
		_listener.Start();
		Task.Run(Serve);
	}

	public string Url { get; }

	/// <summary>The backend goes away (connections are refused) or comes back at the same address.</summary>
	public void SetUp(bool up)
	{
		if (up && !_listener.IsListening)
		{
			_listener.Start();
			Task.Run(Serve);
		}
		else if (!up)
		{
			_listener.Stop();
		}
	}

	async Task Serve()
	{
		while (_listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await _listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			_ = Task.Run(() => Handle(context));
		}
	}

	void Handle(HttpListenerContext context)
	{
		var request = context.Request;
		var path = request.Url!.AbsolutePath;
		var query = HttpUtility.ParseQueryString(request.Url.Query);
		var body = new StreamReader(request.InputStream).ReadToEnd();
		var shown = path == "/api/log" && Entry(body) is { } entry ? $"{entry.GetValueOrDefault("level")}: {entry.GetValueOrDefault("message")?.Split('\n')[0]}" : body;
		Request?.Invoke($"backend: {request.HttpMethod} {path} {string.Join(" ", query.AllKeys.Where(k => k is not null and not "App" and not ".json").Select(k => $"{k}={query[k]}"))} {shown}".TrimEnd());
		var (status, answer) = path switch
		{
			"/" => (200, "Zenviria"),
			"/User/StorePushNotification2/" => StoreUser(query),
			"/System/PNR1/" => Store(DeviceTags, query["Tag"], query["Token"]),
			"/System/App3/" => Store(Versions, query["DeviceId"], query["Version"]),
			"/System/Push1/" when request.HttpMethod == "POST" => Queue(PushRequests, body),
			"/api/log" when request.HttpMethod == "POST" => Log(body),
			_ => (404, "")
		};
		var bytes = Encoding.UTF8.GetBytes(answer);
		context.Response.StatusCode = status;
		context.Response.ContentType = "application/json";
		context.Response.OutputStream.Write(bytes);
		context.Response.Close();
	}

	/// <summary>A log post's entry: {"logJsonData": "{...}"}, a JSON object in a JSON string.</summary>
	static Dictionary<string, string>? Entry(string body)
	{
		try
		{
			return JsonSerializer.Deserialize<Dictionary<string, string>>(JsonDocument.Parse(body).RootElement.GetProperty("logJsonData").GetString()!);
		}
		catch (Exception)
		{
			return null;
		}
	}

	(int, string) Log(string body)
	{
		if (Entry(body) is not { } entry)
		{
			return (400, "");
		}
		LogEntries.Enqueue(entry);
		return Return(Ok);
	}

	static (int, string) Return(int code) => (200, $"{{\"return\":{code}}}");

	(int, string) StoreUser(System.Collections.Specialized.NameValueCollection query)
	{
		if (string.IsNullOrEmpty(query["Session"]) || string.IsNullOrEmpty(query["DeviceId"]))
		{
			return Return(SessionError);
		}
		UserRegistrations[query["DeviceId"]!] = query.AllKeys.Where(k => k != null).ToDictionary(k => k!, k => query[k] ?? "");
		return Return(Ok);
	}

	static (int, string) Store(ConcurrentDictionary<string, string> store, string? key, string? value)
	{
		if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
		{
			return (400, "");
		}
		store[key] = value;
		return Return(Ok);
	}

	static (int, string) Queue(ConcurrentQueue<string> queue, string body)
	{
		queue.Enqueue(body);
		return Return(Ok);
	}

	/// <summary>What it keeps, a line a record.</summary>
	public IEnumerable<string> Stored() =>
		UserRegistrations.Select(r => $"backend: user registration {r.Key}: {string.Join(" ", r.Value.Where(v => v.Key is not "App" and not ".json").Select(v => $"{v.Key}={v.Value}"))}")
			.Concat(DeviceTags.Select(t => $"backend: device tag {t.Key} token {t.Value}"))
			.Concat(Versions.Select(v => $"backend: device {v.Key} version {v.Value}"))
			.Concat(PushRequests.Select(p => $"backend: push request {p}"))
			.Append($"backend: {LogEntries.Count} log entries");

	public void Dispose() => _listener.Close();
}
