// Stand-in for Mono.Android's Android.Content types: contexts, intents, shared preferences,
// the package manager (reading the app's AndroidManifest.xml) and resources.
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string LayoutInflaterService = "layout_inflater";

		public string PackageName => PackageManager.Manifest().Attribute("package")!.Value;
		public PackageManager? PackageManager => new();
		public ContentResolver? ContentResolver => new();
		public Res.Resources? Resources => new();
		public Context? ApplicationContext => Android.App.Application.Context;
		public ApplicationInfo? ApplicationInfo => new();

		public Java.Lang.Object? GetSystemService(string name) => name switch
		{
			NotificationService => Android.App.NotificationManager.Instance,
			LayoutInflaterService => new Android.Views.LayoutInflater(this),
			_ => null
		};

		public virtual void StartActivity(Intent intent) => AndroidDevice.StartActivity(intent);

		/// <summary>
		/// Only res/values/strings.xml is read, so a locale folder such as values-fr is never
		/// chosen, unlike Android.
		/// </summary>
		public string GetString(int resId) => Res.Resources.Values("strings", "string", Res.Resources.NameOf(resId));

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);
	}

	public class ContextWrapper : Context { }

	public sealed class ContentResolver : Java.Lang.Object { }

	public enum FileCreationMode { Private = 0 }

	[Flags]
	public enum ActivityFlags
	{
		NoAnimation = 0x10000,
		ClearTop = 0x4000000,
		NewTask = 0x10000000,
		SingleTop = 0x20000000
	}

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryDefault = "android.intent.category.DEFAULT";

		readonly Android.OS.Bundle _extras = new();
		readonly List<string> _categories = new();

		public Intent() { }

		public Intent(Context? packageContext, Type type) => Component = type;

		public Intent(string action, Android.Net.Uri? uri)
		{
			Action = action;
			Data = uri;
		}

		public Type? Component { get; }
		public string? Action { get; private set; }
		public Android.Net.Uri? Data { get; private set; }
		public string? Package { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public Android.OS.Bundle? Extras => _extras.Values.Count == 0 ? null : _extras;

		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent SetAction(string? action) { Action = action; return this; }
		public Intent SetPackage(string? package) { Package = package; return this; }
		public Intent SetData(Android.Net.Uri? data) { Data = data; return this; }
		public Intent AddCategory(string category) { _categories.Add(category); return this; }
		public Intent PutExtra(string name, string? value) { _extras.Values[name] = value; return this; }
		public Intent PutExtra(string name, int value) { _extras.Values[name] = value; return this; }

		internal string ExtrasText() => string.Join(", ", _extras.Values.Select(e => $"{e.Key}={e.Value}"));

		public override string ToString() =>
			string.Join(" ", new[] { Action, Data?.ToString(), Package == null ? null : "package=" + Package, ExtrasText() }.Where(s => !string.IsNullOrEmpty(s)));
	}

	public interface ISharedPreferences
	{
		bool Contains(string key);
		string? GetString(string key, string? defValue);
		bool GetBoolean(string key, bool defValue);
		long GetLong(string key, long defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string? value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutLong(string key, long value);
		void Apply();
	}

	/// <summary>Kept as Android keeps them: data/shared_prefs/NAME.xml, one typed element a key.</summary>
	sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		static readonly Dictionary<string, XElement> _maps = new();
		readonly string _file;

		public SharedPreferences(string name) => _file = Path.Combine(AndroidDevice.DataDir, "shared_prefs", name + ".xml");

		// Callers hold the lock.
		XElement Map() => _maps.TryGetValue(_file, out var map) ? map : _maps[_file] = File.Exists(_file) ? XElement.Load(_file) : new XElement("map");

		XElement? Find(string key) => Map().Elements().FirstOrDefault(e => e.Attribute("name")?.Value == key);

		public bool Contains(string key) { lock (_maps) return Find(key) != null; }

		/// <summary>
		/// A key stored as a boolean or long gives an empty string here, where Android throws
		/// ClassCastException.
		/// </summary>
		public string? GetString(string key, string? defValue) { lock (_maps) return Find(key)?.Value ?? defValue; }

		public bool GetBoolean(string key, bool defValue) { lock (_maps) return Find(key)?.Attribute("value") is { } v ? bool.Parse(v.Value) : defValue; }

		public long GetLong(string key, long defValue) { lock (_maps) return Find(key)?.Attribute("value") is { } v ? long.Parse(v.Value) : defValue; }

		public ISharedPreferencesEditor Edit() => this;

		/// <summary>
		/// A null value is stored as an empty string element, so GetString then returns an empty
		/// string rather than the default, while Android removes the key.
		/// </summary>
		public ISharedPreferencesEditor PutString(string key, string? value) => Put(key, new XElement("string", value));

		public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, new XElement("boolean", new XAttribute("value", value ? "true" : "false")));

		public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, new XElement("long", new XAttribute("value", value)));

		ISharedPreferencesEditor Put(string key, XElement element)
		{
			lock (_maps)
			{
				Find(key)?.Remove();
				element.SetAttributeValue("name", key);
				Map().Add(element);
				Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
				Map().Save(_file);
			}
			return this;
		}

		/// <summary>
		/// Each Put has already changed the map and saved the file, so readers see edits before
		/// Apply and Apply does nothing, where Android applies an editor's changes only on Apply or
		/// Commit.
		/// </summary>
		public void Apply() { }
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode { Multiple = 0, SingleTop = 1 }
	public enum ScreenOrientation { Portrait = 1 }
	public enum Permission { Denied = -1, Granted = 0 }

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenLayout = 0x100,
		UiMode = 0x200,
		ScreenSize = 0x400,
		SmallestScreenSize = 0x800,
		Density = 0x1000
	}

	public sealed class ApplicationInfo : Java.Lang.Object
	{
		public int Uid => 10000 + Math.Abs(Android.App.Application.Context.PackageName.GetHashCode() % 10000);
	}

	public sealed class PackageInfo : Java.Lang.Object
	{
		public string? PackageName { get; init; }
		public string? VersionName { get; init; }
		public long LongVersionCode { get; init; }
		public int VersionCode => (int)LongVersionCode;
	}

	public sealed class PackageManager : Java.Lang.Object
	{
		const string AndroidNs = "{http://schemas.android.com/apk/res/android}";

		internal static XElement Manifest() => XElement.Load(Path.Combine(AndroidDevice.AppDir, "AndroidManifest.xml"));

		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			var manifest = Manifest();
			if (manifest.Attribute("package")?.Value != packageName)
			{
				// Android throws PackageManager.NameNotFoundException here rather than
				// InvalidOperationException.
				throw new InvalidOperationException("NameNotFoundException: " + packageName);
			}
			return new PackageInfo
			{
				PackageName = packageName,
				VersionName = manifest.Attribute(AndroidNs + "versionName")?.Value,
				LongVersionCode = long.Parse(manifest.Attribute(AndroidNs + "versionCode")?.Value ?? "0")
			};
		}
	}
}

namespace Android.Content.Res
{
	/// <summary>The app's res/ folder; ids are those of the app's Resource designer class.</summary>
	public sealed class Resources : Java.Lang.Object
	{
		public Android.Util.DisplayMetrics? DisplayMetrics { get; } = new();

		static IEnumerable<(string Type, FieldInfo Field)> Ids() =>
			typeof(_Microsoft.Android.Resource.Designer.Resource).GetNestedTypes()
				.SelectMany(t => t.GetFields().Select(f => (t.Name.ToLowerInvariant(), f)));

		/// <summary>As on Android, a null name throws (Java's NullPointerException).</summary>
		public int GetIdentifier(string? name, string? defType, string? defPackage) =>
			name == null ? throw new NullReferenceException("name is null") : Ids().Where(i => i.Type == defType && i.Field.Name == name).Select(i => (int)i.Field.GetRawConstantValue()!).FirstOrDefault();

		/// <summary>
		/// An id that is not in the designer class makes First throw InvalidOperationException,
		/// where Android throws Resources.NotFoundException.
		/// </summary>
		internal static string NameOf(int id) => Ids().First(i => (int)i.Field.GetRawConstantValue()! == id).Field.Name;

		internal static string Path(string folder, string file) => System.IO.Path.Combine(AndroidDevice.AppDir, "res", folder, file);

		/// <summary>The value of a named entry of res/values/FILE.xml, e.g. a colour or a string.</summary>
		internal static string Values(string file, string element, string name) =>
			XElement.Load(Path("values", file + ".xml")).Elements(element).First(e => e.Attribute("name")?.Value == name).Value;
	}
}
