/*
 * Shows a full-screen splash overlay on the current activity window and later fades it out and
 * removes it. Show inflates the layout, adjusts the image margin, tags the view with a fixed id,
 * adds it and starts a 15-second one-shot timer; Hide starts a 1-second timer. Either timer calls
 * HideSplash, where the shared _isAnimating flag, guarded by _syncLock, lets only one fade run at
 * a time. When the fade ends, the view is found again by id and removed.
 */
namespace Flex.Apps.SplashScreen
{
	public sealed class SplashScreenView
	{
		private static readonly object _syncLock = new object();
		private static bool _isAnimating = false;
		/// <summary>
		/// Fixed id used to find the overlay again in the window; FindViewById returns the first
		/// match, so another view with this id would be found instead.
		/// </summary>
		private const int SplashImageId = 46589;

		#region Private Methods

		private class CustomListener : Java.Lang.Object, Android.Animation.Animator.IAnimatorListener
		{
			private readonly Android.Views.View _view;
			private readonly Action<Android.Animation.Animator> _baseFunction;

			public CustomListener(Android.Views.View view, Action<Android.Animation.Animator> baseFunction)
			{
				_view = view;
				_baseFunction = baseFunction;
			}

			/// <summary>
			/// Calls the shared end handler first and then hides this listener's view at once; the
			/// view is removed later, on the main thread.
			/// </summary>
			public void OnAnimationEnd(Android.Animation.Animator animation)
			{
				_baseFunction(animation);
				_view.Visibility = Android.Views.ViewStates.Gone;
			}

			public void OnAnimationCancel(Android.Animation.Animator animation)
			{
				//ignore
			}

			public void OnAnimationRepeat(Android.Animation.Animator animation)
			{
				//ignore
			}

			public void OnAnimationStart(Android.Animation.Animator animation)
			{
				//ignore
			}
		}

		private static void HideSplash()
		{
			lock (_syncLock)
			{
				// While a fade runs, later timer calls return here; once the view is removed, they
				// find nothing and only clear the flag.
				if (_isAnimating == true)
				{
					return;
				}

				_isAnimating = true;

				Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
				{
					var overlayView = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.Window?.FindViewById(SplashImageId);

					if (overlayView != null)
					{
						try
						{
							var theAnimationEnd = new Action<Android.Animation.Animator>(OnAnimationEnd);

							overlayView.Animate()
								?.Alpha(0.0f)
								?.SetDuration(1000)
								?.SetListener(new CustomListener(overlayView, theAnimationEnd));

							SetStatusBarColor();
						}
						catch (Exception)
						{
							_isAnimating = false;
						}
					}

					// With a fade queued, the flag is cleared when it ends (OnAnimationEnd).
					if (overlayView == null)
						_isAnimating = false;

					return;
				});
			}
		}

		private static void OnAnimationEnd(Android.Animation.Animator obj)
		{
			try
			{
				Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
				{
					var overlayView = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.Window?.FindViewById(SplashImageId);

					if (overlayView != null)
					{
						overlayView.Visibility = Android.Views.ViewStates.Gone;
						((Android.Views.ViewGroup)overlayView.Parent)?.RemoveView(overlayView);
					}

					return;
				});
			}
			catch (Exception)
			{
				//ignore
			}
			finally
			{
				// The flag is cleared as soon as the removal is queued, before the queued removal
				// itself runs.
				_isAnimating = false;
			}
		}

		private static void SetStatusBarColor()
		{
			if ((int)Android.OS.Build.VERSION.SdkInt > 19)
			{
				Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
				{
					return;
				});
			}
		}

		#endregion

		private static void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			HideSplash();
		}

		#region Public Methods

		public static void Hide()
		{
			lock (_syncLock)
			{
				SetStatusBarColor();

				var t = new System.Timers.Timer();

				// AutoReset false fires Timer_Elapsed once, 1000 ms later, on a thread-pool
				// thread; HideSplash then moves the view work onto the main thread.
				t.Interval = 1000;
				t.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
				t.AutoReset = false;
				t.Enabled = true;
			}
		}

		public static async Task Show()
		{
			int matchParent = -1;
			int fillParent = -1;

			var layoutParams = new Android.Views.ViewGroup.LayoutParams(new Android.Widget.LinearLayout.LayoutParams(matchParent, fillParent));

			var layoutInflater = Android.App.Application.Context.GetSystemService(Android.Content.Context.LayoutInflaterService) as Android.Views.LayoutInflater;

			if (layoutInflater == null)
			{
				return;
			}

			var theOverlayView = layoutInflater.Inflate(Resource.Layout.SplashScreen, null);

			if (theOverlayView == null)
			{
				return;
			}

			var imageView = theOverlayView.FindViewById<Android.Widget.ImageView>(Resource.Id.Splashscreen);

			if (imageView != null)
			{
				var layout = imageView.LayoutParameters as Android.Views.ViewGroup.MarginLayoutParams;

				if (layout != null)
				{
					// Margin in dp is -24 from API 31 and 24 below it, converted to pixels with
					// +0.5 for rounding: at density 2.75, 24 gives 66.5, truncated to 66, and -24
					// gives -65.5, truncated toward zero to -65.
					var topMargin = (int)Android.OS.Build.VERSION.SdkInt >= 31 ? -24 : 24;
					var density = imageView?.Context?.Resources?.DisplayMetrics?.Density;

					if (density == null)
					{
						return;
					}

					var marginInPx = (int?)(topMargin * density + 0.5f);

					if (marginInPx == null)
					{
						return;
					}

					layout.BottomMargin = (int)marginInPx;

					if (imageView != null)
					{
						imageView.LayoutParameters = layout;
					}
				}
			}

			theOverlayView.Id = SplashImageId;

			// With no current activity nothing is added, but the timer below still starts.
			Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.Window?.AddContentView(theOverlayView, layoutParams);

			var t = new System.Timers.Timer();

			t.Interval = 15000;
			t.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
			t.AutoReset = false;
			t.Enabled = true;

			await Task.CompletedTask;
		}

		#endregion
	}
}
