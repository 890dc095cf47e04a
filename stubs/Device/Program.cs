// The Android device, standing in for a phone: it starts the backend stand-in, points the app's
// settings at it, keeps the app's data in one folder, installs and launches the app as Android
// does, then reads device events from standard input, one a line, and prints what it shows.
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Xml;
using Android;
using Backend;
using Firebase.Messaging;
using Microsoft.Azure.NotificationHubs;
using ZXing.Net.Maui.Controls;

namespace Device;

public static class Program
{
	public static BackendServer Backend { get; private set; } = null!;

	static readonly Dictionary<string, string[]> _permissions = new()
	{
		["camera"] = [Manifest.Permission.Camera],
		["location"] = [Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation],
		["notifications"] = [Manifest.Permission.PostNotifications]
	};

	public static int Main(string[] args)
	{
		var dataDir = Path.Combine(Path.GetTempPath(), "flexapps-device");
		var keep = false;
		var legacy = new Dictionary<string, object>();
		for (var i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--data": dataDir = Path.GetFullPath(args[++i]); break;
				case "--keep": keep = true; break;
				case "--legacy": var pair = args[++i].Split('=', 2); legacy[pair[0]] = pair[1]; break;
				default: Console.Error.WriteLine("usage: Device [--data DIR] [--keep] [--legacy KEY=VALUE]..."); return 2;
			}
		}
		AndroidDevice.Shows += Console.WriteLine;
		Start(dataDir, keep, legacy);
		string? line;
		while ((line = Console.ReadLine()) != null && Handle(line))
		{
		}
		return 0;
	}

	/// <summary>Starts the backend and the app on a device whose data folder is dataDir.</summary>
	public static void Start(string dataDir, bool keep, IDictionary<string, object> legacyProperties)
	{
		if (!keep && Directory.Exists(dataDir))
		{
			Directory.Delete(dataDir, true);
		}
		Directory.CreateDirectory(dataDir);
		Backend = new BackendServer();
		Backend.Request += AndroidDevice.Show;
		NotificationHubClient.Changed += AndroidDevice.Show;
		Environment.SetEnvironmentVariable("FLEXAPPS_BaseDomainName", Backend.Url);
		Environment.SetEnvironmentVariable("FLEXAPPS_LogUrl", Backend.Url + "api/log");
		AndroidDevice.Show($"device: backend at {Backend.Url}, app data in {dataDir}");
		AndroidDevice.Install(Path.Combine(AppContext.BaseDirectory, "android"), dataDir);
		if (legacyProperties.Count > 0)
		{
			// What the old Xamarin.Forms app left in its isolated storage.
			using var store = IsolatedStorageFile.GetUserStoreForApplication();
			using var file = store.CreateFile("PropertyStore.forms");
			using var writer = XmlDictionaryWriter.CreateBinaryWriter(file);
			new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(writer, new Dictionary<string, object>(legacyProperties));
		}
		AndroidDevice.Launch(typeof(Flex.Apps.App).Assembly);
		// Events wait until the app's page is up.
		for (var i = 0; i < 100 && AndroidDevice.WebView == null; i++)
		{
			Thread.Sleep(100);
		}
	}

	/// <summary>Carries out one device event; false on quit.</summary>
	public static bool Handle(string line)
	{
		var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		var rest = words.Length > 1 ? words[1] : "";
		try
		{
			switch (words.FirstOrDefault())
			{
				case null: break;
				case "quit": return false;
				case "page": Task.Run(() => AndroidDevice.WebView!.CallFromPage("hybridWebViewHost", "sendMessage", rest)).Wait(); break;
				case "link": AndroidDevice.Main.Send(() => AndroidDevice.WebView!.LoadUrl(rest)); break;
				case "fcm" when rest.StartsWith("token "): AndroidDevice.DeliverToken(rest[6..].Trim()); break;
				case "fcm" when rest.StartsWith("message "): AndroidDevice.DeliverMessage(Message(rest[8..])); break;
				case "tap": AndroidDevice.TapNotification(int.Parse(rest)); break;
				case "camera": Camera(rest); break;
				case "button": Button(rest); break;
				case "drag": Drag(rest.Split(' ').Select(d => double.Parse(d, System.Globalization.CultureInfo.InvariantCulture)).ToArray()); break;
				case "network": AndroidDevice.SetNetwork(rest.StartsWith("internet"), rest.Contains("wifi")); break;
				case "location": var at = rest.Split(' '); AndroidDevice.SetLocation(double.Parse(at[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(at[1], System.Globalization.CultureInfo.InvariantCulture)); break;
				case "grant": _permissions[rest].ToList().ForEach(AndroidDevice.Grant); break;
				case "deny": _permissions[rest].ToList().ForEach(AndroidDevice.Deny); break;
				case "answer": AndroidDevice.Answer(rest); break;
				case "touch": Touch(rest); break;
				case "back": AndroidDevice.Back(); break;
				case "background": AndroidDevice.Background(); break;
				case "foreground": AndroidDevice.Foreground(); break;
				case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture))); break;
				case "screen": AndroidDevice.Main.Send(Screen); break;
				case "backend" when rest is "down" or "up": Backend.SetUp(rest == "up"); AndroidDevice.Show("backend: " + rest); break;
				case "backend": Backend.Stored().ToList().ForEach(AndroidDevice.Show); break;
				default: AndroidDevice.Show("device: unknown event: " + line); break;
			}
		}
		catch (Exception ex)
		{
			AndroidDevice.Show($"device: {line}: {ex.Message}");
		}
		return true;
	}

	/// <summary>{"messageId":"m1","from":"...","data":{"tabId":"5"},"notification":{"title":"..","body":"..","sound":".."}}</summary>
	static RemoteMessage Message(string json)
	{
		var root = JsonDocument.Parse(json).RootElement;
		string? Text(JsonElement element, string name) => element.TryGetProperty(name, out var value) ? value.GetString() : null;
		var data = root.TryGetProperty("data", out var d) ? d.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString() ?? "") : new Dictionary<string, string>();
		var notification = root.TryGetProperty("notification", out var n)
			? new RemoteMessage.Notification { Title = Text(n, "title"), Body = Text(n, "body"), Sound = Text(n, "sound") }
			: null;
		return new RemoteMessage(Text(root, "from"), Text(root, "messageId"), data, notification);
	}

	static Page CurrentPage()
	{
		var page = Application.Current!.Windows[0].Page!;
		return page.Navigation.ModalStack.LastOrDefault() ?? page;
	}

	static IEnumerable<Element> Visible(Element element) =>
		element is VisualElement { IsVisible: false } ? [] : ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(Visible).Prepend(element);

	/// <summary>The camera sees a QR code with the text: a grey frame made with ZXing.Net goes to the open camera view.</summary>
	static void Camera(string text)
	{
		CameraBarcodeReaderView? camera = null;
		AndroidDevice.Main.Send(() => camera = Visible(CurrentPage()).OfType<CameraBarcodeReaderView>().FirstOrDefault());
		if (camera == null)
		{
			AndroidDevice.Show("device: no camera view is open");
			return;
		}
		var options = new ZXing.QrCode.QrCodeEncodingOptions { Width = 300, Height = 300, Margin = 4, CharacterSet = "UTF-8" };
		var matrix = new ZXing.BarcodeWriterGeneric { Format = ZXing.BarcodeFormat.QR_CODE, Options = options }.Encode(text);
		var frame = new byte[matrix.Width * matrix.Height];
		for (var y = 0; y < matrix.Height; y++)
		{
			for (var x = 0; x < matrix.Width; x++)
			{
				frame[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;
			}
		}
		camera.OnFrame(frame, matrix.Width, matrix.Height);
	}

	// The click runs on the main looper as a touch does: what its handler throws ends the app.
	static void Button(string text) => AndroidDevice.Main.Post(() =>
	{
		if (Visible(CurrentPage()).OfType<Button>().FirstOrDefault(b => b.Text == text) is IButton button)
		{
			button.Clicked();
		}
		else
		{
			AndroidDevice.Show($"device: no button '{text}' on the screen");
		}
	});

	/// <summary>
	/// The user taps the named view: the tap gestures of the view, or of the first view inside it
	/// that has one, fire as Android's gesture handler fires them (MAUI keeps SendTapped internal).
	/// </summary>
	static void Touch(string name) => AndroidDevice.Main.Send(() =>
	{
		var page = CurrentPage();
		var view = page.FindByName(name) is Element named && Visible(page).Contains(named)
			? Visible(named).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
			: null;
		if (view == null)
		{
			AndroidDevice.Show($"device: nothing named '{name}' to touch on the screen");
			return;
		}
		var sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
		foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
		{
			sendTapped.Invoke(tap, [view, null]);
		}
	});

	/// <summary>The user drags the view that has a pan gesture (the QR code) by dx, dy and lets go.</summary>
	static void Drag(double[] by) => AndroidDevice.Main.Send(() =>
	{
		var view = Visible(CurrentPage()).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<PanGestureRecognizer>().Any());
		if (view == null)
		{
			AndroidDevice.Show("device: nothing to drag on the screen");
			return;
		}
		IPanGestureController pan = view.GestureRecognizers.OfType<PanGestureRecognizer>().First();
		pan.SendPanStarted(view, 1);
		pan.SendPan(view, by[0], by[1], 1);
		pan.SendPanCompleted(view, 1);
		AndroidDevice.Show(FormattableString.Invariant($"screen: {view.GetType().Name} at {view.TranslationX}, {view.TranslationY}"));
	});

	/// <summary>What the current page shows: its texts, buttons and QR codes.</summary>
	static void Screen()
	{
		var page = CurrentPage();
		AndroidDevice.Show($"screen: page {page.GetType().Name}");
		foreach (var element in Visible(page))
		{
			switch (element)
			{
				case Label { Text.Length: > 0 } label: AndroidDevice.Show($"screen: text '{label.Text}'"); break;
				case Button button: AndroidDevice.Show($"screen: button '{button.Text}'"); break;
				case BarcodeGeneratorView { Matrix: { } matrix } code: AndroidDevice.Show(FormattableString.Invariant($"screen: QR code '{code.Value}' ({matrix.Width}x{matrix.Height} modules, {code.WidthRequest} wide)")); break;
				case CameraBarcodeReaderView camera: AndroidDevice.Show($"screen: camera {camera.CameraLocation}, torch {(camera.IsTorchOn ? "on" : "off")}"); break;
			}
		}
	}
}
