// Stand-in for the resource designer class that the Android build generates from the resources
// that ship in 001_FlexApps (src/Platforms/android/res).
namespace _Microsoft.Android.Resource.Designer
{
	public class Resource
	{
		public class Color
		{
			public const int black = 0x7f050000;
			public const int white = 0x7f050001;
		}

		public class Drawable
		{
			public const int AppIcon = 0x7f070000;
		}

		public class Id
		{
			public const int Splashscreen = 0x7f080000;
		}

		public class Layout
		{
			public const int SplashScreen = 0x7f0b0000;
		}

		public class Mipmap
		{
			public const int arrow_back = 0x7f0d0000;
		}

		public class String
		{
			public const int app_name = 0x7f100000;
		}
	}
}
