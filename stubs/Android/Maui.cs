// Stand-in for what MAUI does on Android (MauiApplication, MauiAppCompatActivity): builds the
// MauiApp, gives the app a handler with a MauiContext, creates the window and drives its
// lifecycle from the activity's, realises the views a platform view stands in for, shows the
// pages' dialogs on the device, and runs MAUI's dispatcher on the device's main looper.
using Android;
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;

namespace Microsoft.Maui
{
	public abstract class MauiApplication : Android.App.Application
	{
		protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) => Current = this;

		public static MauiApplication Current { get; private set; } = null!;
		public IServiceProvider Services { get; private set; } = null!;
		public IApplication Application { get; private set; } = null!;
		internal IMauiContext MauiContext { get; private set; } = null!;

		protected abstract MauiApp CreateMauiApp();

		public override void OnCreate()
		{
			DispatcherProvider.SetCurrent(new LooperDispatcher());
			Controls.DependencyService.Register<Controls.Internals.IFontNamedSizeService, FontNamedSizeService>();
			Services = CreateMauiApp().Services;
			MauiContext = new MauiContext(new DeviceServices(Services));
			Application = Services.GetRequiredService<IApplication>();
			var handler = new ApplicationHandler();
			handler.SetMauiContext(MauiContext);
			Application.Handler = handler;
			base.OnCreate();
		}

		sealed class ApplicationHandler : ElementHandler<IApplication, Android.App.Application>
		{
			public ApplicationHandler() : base(new PropertyMapper<IApplication>()) { }

			protected override Android.App.Application CreatePlatformElement() => Current;
		}
	}

	public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		IWindow? _window;

		protected override void OnCreate(Bundle? savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var context = MauiApplication.Current.MauiContext;
			_window = MauiApplication.Current.Application.CreateWindow(new ActivationState(context));
			if (_window is Controls.Window window)
			{
				// The window and its page get handlers as on Android; MAUI then sends the page's dialogs.
				window.Handler = new WindowHandler(this);
				window.Handler.SetMauiContext(context);
				window.Page!.Handler = new PageHandler();
				window.Page.Handler.SetMauiContext(context);
				Realize(window.Page, context);
				window.ModalPushed += (_, e) => Realize(e.Modal, context);
				// The page fills the screen: 412 x 915 dp.
				((IView?)window.Page)?.Arrange(new Graphics.Rect(0, 0, 412, 915));
			}
			_window.Created();
		}

		protected override void OnResume()
		{
			base.OnResume();
			_window?.Activated();
		}

		protected override void OnRestart()
		{
			base.OnRestart();
			_window?.Resumed();
		}

		protected override void OnPause()
		{
			_window?.Deactivated();
			base.OnPause();
		}

		protected override void OnStop()
		{
			_window?.Stopped();
			base.OnStop();
		}

		protected override void OnDestroy()
		{
			_window?.Destroying();
			base.OnDestroy();
		}

		public override void OnBackPressed()
		{
			if (_window?.BackButtonClicked() != true)
			{
				base.OnBackPressed();
			}
		}

		/// <summary>Gives a handler to each view whose platform view is an Android view; the rest have none here.</summary>
		static void Realize(IVisualTreeElement? page, IMauiContext context)
		{
			foreach (var view in page?.GetVisualTreeDescendants().OfType<IView>() ?? [])
			{
				var handlerType = context.Handlers.GetHandlerType(view.GetType());
				for (var type = handlerType; type != null; type = type.BaseType)
				{
					if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ViewHandler<,>) &&
						typeof(Android.Views.View).IsAssignableFrom(type.GetGenericArguments()[1]))
					{
						view.ToHandler(context);
						break;
					}
				}
				if (view.Handler == null && view is not Controls.Page)
				{
					var handler = new DeviceViewHandler();
					handler.SetMauiContext(context);
					view.Handler = handler;
				}
			}
		}
	}

	sealed class WindowHandler(Android.App.Activity activity) : ElementHandler<IWindow, Android.App.Activity>(new PropertyMapper<IWindow>())
	{
		protected override Android.App.Activity CreatePlatformElement() => activity;
	}

	sealed class PageHandler() : ViewHandler<IView, Android.Views.View>(new PropertyMapper<IView>())
	{
		protected override Android.Views.View CreatePlatformView() => new(Android.App.Application.Context);

		// Android's layout pass: the page measures and arranges its content in its frame.
		public override void PlatformArrange(Graphics.Rect frame)
		{
			var layout = (ICrossPlatformLayout)VirtualView;
			layout.CrossPlatformMeasure(frame.Width, frame.Height);
			layout.CrossPlatformArrange(frame);
		}
	}

	/// <summary>
	/// Any other view's Android view: a plain view is as big as it asks to be (its width and
	/// height requests), a layout measures and arranges its children.
	/// </summary>
	sealed class DeviceViewHandler() : ViewHandler<IView, Android.Views.View>(new PropertyMapper<IView>(), new CommandMapper<IView, DeviceViewHandler>(ViewCommandMapper)
	{
		// Its size or visibility changed: Android lays the screen out again before the next frame.
		[nameof(IView.InvalidateMeasure)] = (_, view, _) => AndroidDevice.Main.Post(() =>
			{
				if ((view as Controls.VisualElement)?.Window?.Page is IView page)
				{
					page.Arrange(page.Frame);
				}
			})
	})
	{
		protected override Android.Views.View CreatePlatformView() => new(Android.App.Application.Context);

		public override Graphics.Size GetDesiredSize(double widthConstraint, double heightConstraint) =>
			VirtualView is ICrossPlatformLayout layout ? layout.CrossPlatformMeasure(widthConstraint, heightConstraint) : Graphics.Size.Zero;

		public override void PlatformArrange(Graphics.Rect frame) =>
			(VirtualView as ICrossPlatformLayout)?.CrossPlatformArrange(new Graphics.Rect(Graphics.Point.Zero, frame.Size));
	}

	/// <summary>
	/// The app's services, and the phone's dialogs under the keys MAUI asks for them by: the device
	/// shows each alert and prompt, and its user's answer (accept, cancel or a text) closes it.
	/// </summary>
	sealed class DeviceServices(IServiceProvider services) : IKeyedServiceProvider
	{
		readonly Dictionary<string, object> _dialogs = new()
		{
			["Microsoft.Maui.Controls.DisplayAlert"] = new Func<Controls.Page, AlertArguments, Task<bool>>(async (_, alert) =>
				await AndroidDevice.Ask($"alert: {alert.Title} / {alert.Message} [{string.Join("|", new[] { alert.Accept, alert.Cancel }.OfType<string>())}]") == "accept"),
			["Microsoft.Maui.Controls.DisplayPrompt"] = new Func<Controls.Page, PromptArguments, Task<string>>(async (_, prompt) =>
				await AndroidDevice.Ask($"prompt: {prompt.Title} / {prompt.Message} [{prompt.Accept}|{prompt.Cancel}]") is var text && text == "cancel" ? null! : text)
		};

		public object? GetService(Type serviceType) => services.GetService(serviceType);

		public object? GetKeyedService(Type serviceType, object? serviceKey) =>
			serviceKey is string key && _dialogs.TryGetValue(key, out var dialog) ? dialog : ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);

		public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
			GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType} '{serviceKey}'.");
	}

	/// <summary>Named font sizes in sp, as Android's text appearances give them.</summary>
	sealed class FontNamedSizeService : Controls.Internals.IFontNamedSizeService
	{
		public double GetNamedSize(Controls.NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			Controls.NamedSize.Micro => 10,
			Controls.NamedSize.Small => 14,
			Controls.NamedSize.Medium => 17,
			Controls.NamedSize.Large => 22,
			Controls.NamedSize.Body => 16,
			Controls.NamedSize.Caption => 12,
			Controls.NamedSize.Header => 96,
			Controls.NamedSize.Subtitle => 16,
			Controls.NamedSize.Title => 24,
			_ => 14
		};
	}

	/// <summary>MAUI's dispatcher on the device's main looper.</summary>
	sealed class LooperDispatcher : IDispatcher, IDispatcherProvider
	{
		public bool IsDispatchRequired => !AndroidDevice.Main.IsCurrent;

		public bool Dispatch(Action action)
		{
			AndroidDevice.Main.Post(action);
			return true;
		}

		public bool DispatchDelayed(TimeSpan delay, Action action)
		{
			AndroidDevice.Main.PostDelayed(delay, action);
			return true;
		}

		public IDispatcherTimer CreateTimer() => new LooperTimer();

		public IDispatcher? GetForCurrentThread() => this;

		sealed class LooperTimer : IDispatcherTimer
		{
			Timer? _timer;

			public TimeSpan Interval { get; set; }
			public bool IsRepeating { get; set; } = true;
			public bool IsRunning => _timer != null;
			public event EventHandler? Tick;

			public void Start()
			{
				Stop();
				_timer = new Timer(_ => AndroidDevice.Main.Post(() =>
				{
					if (!IsRepeating)
					{
						Stop();
					}
					Tick?.Invoke(this, EventArgs.Empty);
				}), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
			}

			public void Stop()
			{
				_timer?.Dispose();
				_timer = null;
			}
		}
	}
}
