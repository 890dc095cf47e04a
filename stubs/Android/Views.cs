// Stand-in for Mono.Android's views, window, layout inflater (reading the app's res/layout XML),
// graphics and animation types that the app uses.
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum WindowManagerFlags { DrawsSystemBarBackgrounds = int.MinValue }
	public enum WindowInsetsControllerAppearance { LightStatusBars = 8 }
	public enum StatusBarVisibility { Visible = 0 }
	public enum SystemUiFlags { LightStatusBar = 0x2000 }

	public class View : Java.Lang.Object
	{
		public View(Context? context) => Context = context;

		public Context? Context { get; }
		public int Id { get; set; }
		/// <summary>The layout file or element the view was made from.</summary>
		public string Name { get; internal set; } = "";
		public ViewStates Visibility { get; set; }
		public float Alpha { get; set; } = 1;
		public IViewParent? Parent { get; internal set; }
		public ViewGroup.LayoutParams? LayoutParameters { get; set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }

		/// <summary>
		/// Each call makes a new animator and posts its start, whereas Android returns the one
		/// animator that each view keeps.
		/// </summary>
		public ViewPropertyAnimator? Animate() => new(this);

		public virtual View? FindViewById(int id) => Id == id ? this : null;

		public T? FindViewById<T>(int id) where T : View => FindViewById(id) as T;
	}

	public interface IViewParent { }

	public class ViewGroup : View, IViewParent
	{
		readonly List<View> _children = new();

		public ViewGroup(Context? context) : base(context) { }

		public void AddView(View child, LayoutParams? layoutParams = null)
		{
			child.LayoutParameters = layoutParams ?? child.LayoutParameters;
			child.Parent = this;
			_children.Add(child);
		}

		public void RemoveView(View? child)
		{
			if (child != null && _children.Remove(child))
			{
				child.Parent = null;
				AndroidDevice.Show($"screen: {child.Name} removed");
			}
		}

		public override View? FindViewById(int id) => base.FindViewById(id) ?? _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

		public class LayoutParams : Java.Lang.Object
		{
			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }

			public int TopMargin { get; set; }
			public int BottomMargin { get; set; }
		}
	}

	public interface IWindowInsetsController
	{
		void SetSystemBarsAppearance(int appearance, int mask);
	}

	public sealed class Window : Java.Lang.Object, IWindowInsetsController
	{
		public Window(Context context) => DecorView = new ViewGroup(context) { Name = "decor" };

		public ViewGroup DecorView { get; }
		public IWindowInsetsController? InsetsController => this;
		public WindowManagerFlags Flags { get; private set; }
		public int SystemBarsAppearance { get; private set; }
		public Android.Graphics.Color StatusBarColor { get; private set; }

		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
		/// <summary>
		/// The stored value is replaced by the masked bits, so bits outside the mask are cleared;
		/// Android changes only the bits in the mask and keeps the others.
		/// </summary>
		public void SetSystemBarsAppearance(int appearance, int mask) => SystemBarsAppearance = appearance & mask;
		public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
		public View? FindViewById(int id) => DecorView.FindViewById(id);

		public void AddContentView(View view, ViewGroup.LayoutParams? layoutParams)
		{
			DecorView.AddView(view, layoutParams);
			AndroidDevice.Show($"screen: {view.Name} shown");
		}
	}

	public sealed class LayoutInflater : Java.Lang.Object
	{
		readonly Context _context;

		internal LayoutInflater(Context context) => _context = context;

		/// <summary>Builds the views of res/layout/NAME.xml; android:id="@+id/x" takes the id of Resource.Id.x.</summary>
		public View? Inflate(int resource, ViewGroup? root)
		{
			var name = Android.Content.Res.Resources.NameOf(resource);
			var view = Create(XElement.Load(Android.Content.Res.Resources.Path("layout", name + ".xml")));
			view.Name = name;
			// The inflated view is returned even when a root is given; Android's Inflate returns
			// the root in that case.
			root?.AddView(view);
			return view;
		}

		View Create(XElement element)
		{
			XNamespace android = "http://schemas.android.com/apk/res/android";
			View view = element.Name.LocalName switch
			{
				"ImageView" => new Android.Widget.ImageView(_context),
				"LinearLayout" => new Android.Widget.LinearLayout(_context),
				_ => new ViewGroup(_context)
			};
			view.Name = element.Name.LocalName;
			if (element.Attribute(android + "id")?.Value is { } id)
			{
				view.Id = new Android.Content.Res.Resources().GetIdentifier(id.Split('/').Last(), "id", null);
			}
			foreach (var child in element.Elements())
			{
				var childView = Create(child);
				((ViewGroup)view).AddView(childView, new Android.Widget.LinearLayout.LayoutParams(-1, -1));
			}
			return view;
		}
	}

	/// <summary>Runs an alpha animation on the main looper and tells its listener when it ends.</summary>
	public sealed class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View _view;
		float _alpha;
		long _duration = 300;
		Android.Animation.Animator.IAnimatorListener? _listener;

		internal ViewPropertyAnimator(View view)
		{
			_view = view;
			_alpha = view.Alpha;
			AndroidDevice.Main.Post(Start);
		}

		public ViewPropertyAnimator? Alpha(float value) { _alpha = value; return this; }
		public ViewPropertyAnimator? SetDuration(long duration) { _duration = duration; return this; }
		public ViewPropertyAnimator? SetListener(Android.Animation.Animator.IAnimatorListener? listener) { _listener = listener; return this; }

		void Start()
		{
			var animator = new Android.Animation.ValueAnimator();
			_listener?.OnAnimationStart(animator);
			// Alpha jumps to the target once the duration has passed, whereas Android changes it
			// step by step over the duration.
			AndroidDevice.Main.PostDelayed(TimeSpan.FromMilliseconds(_duration), () =>
			{
				_view.Alpha = _alpha;
				_listener?.OnAnimationEnd(animator);
			});
		}
	}
}

namespace Android.Widget
{
	public class ImageView : Android.Views.View
	{
		public ImageView(Context? context) : base(context) { }
	}

	public class LinearLayout : Android.Views.ViewGroup
	{
		public LinearLayout(Context? context) : base(context) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}
}

namespace Android.Graphics
{
	public readonly struct Color
	{
		public Color(int argb) => Argb = argb;

		public int Argb { get; }
	}

	public class ColorFilter : Java.Lang.Object { }

	public sealed class BlendMode : Java.Lang.Object
	{
		public static BlendMode SrcIn { get; } = new();
	}

	public sealed class BlendModeColorFilter : ColorFilter
	{
		/// <summary>
		/// The blend mode is ignored and only the colour is kept, unlike Android, which blends with
		/// the mode.
		/// </summary>
		public BlendModeColorFilter(Color color, BlendMode mode) => Color = color;

		public Color Color { get; }
	}

	public static class PorterDuff
	{
		public sealed class Mode : Java.Lang.Object
		{
			public static Mode SrcIn { get; } = new();
		}
	}
}

namespace Android.Graphics.Drawables
{
	/// <summary>An image of the app's res/ folder.</summary>
	public sealed class Drawable : Java.Lang.Object
	{
		internal Drawable(string file) => File = file;

		public string File { get; }
		public object? Filter { get; private set; }

		public void SetColorFilter(ColorFilter? filter) => Filter = filter;
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => Filter = color;
	}
}

namespace Android.Animation
{
	public abstract class Animator : Java.Lang.Object
	{
		public interface IAnimatorListener
		{
			void OnAnimationCancel(Animator animation);
			void OnAnimationEnd(Animator animation);
			void OnAnimationRepeat(Animator animation);
			void OnAnimationStart(Animator animation);
		}
	}

	public sealed class ValueAnimator : Animator { }
}
