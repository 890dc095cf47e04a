// Stand-in for Mono.Android's Java.* types that the app uses.
namespace Java.Lang
{
	public class Object : IDisposable
	{
		public void Dispose() { }
	}
}

namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
		public static Locale Default => new();

		public override string ToString() => Android.AndroidDevice.Locale;
	}
}

namespace Java.Interop
{
	/// <summary>Makes a method visible to Java (and so to a web page's script) under the name.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportAttribute(string name) : Attribute
	{
		public string Name => name;
	}

	public struct JniObjectReference
	{
		public IntPtr Handle { get; set; }
	}

	public class JniPeerMembers
	{
		public JniPeerMembers(string jniPeerTypeName, Type managedPeerType) { }

		public JniStaticFields StaticFields { get; } = new();

		public sealed class JniStaticFields
		{
			// There is no JVM on the stand-in device, so no Java field can be read.
			public JniObjectReference GetObjectValue(string encodedMember) =>
				throw new NotSupportedException("No JNI on the stand-in device: " + encodedMember);
		}
	}
}
