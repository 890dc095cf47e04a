/*
 * Records the latest lifecycle event of any activity in the application into the static
 * MainActivity.AppState, one enum value per Android callback. MainActivity registers it on the
 * Application, so every activity's transitions overwrite the same shared value and the most recent
 * callback wins.
 */
using Android.App;
using Android.OS;
using Flex.Apps.Enums;
using AppState = Flex.Apps.Enums.AppState;
using Application = Android.App.Application;
namespace Flex.Apps.Droid.Activities
{
	/// <inheritdoc />
	public class ListeningToActivityCallbacks : Java.Lang.Object, Application.IActivityLifecycleCallbacks
	{
		/// <inheritdoc />
		public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
		{
			MainActivity.AppState = AppState.Created;
		}

		/// <inheritdoc />
		public void OnActivityStarted(Activity activity)
		{
			MainActivity.AppState = AppState.Started;
		}

		/// <inheritdoc />
		public void OnActivityResumed(Activity activity)
		{
			MainActivity.AppState = AppState.Resumed;
		}

		/// <inheritdoc />
		public void OnActivityPaused(Activity activity)
		{
			MainActivity.AppState = AppState.Paused;
		}

		/// <inheritdoc />
		public void OnActivityStopped(Activity activity)
		{
			MainActivity.AppState = AppState.Stopped;
		}

		/// <inheritdoc />
		public void OnActivityDestroyed(Activity activity)
		{
			// Fires for any single activity being destroyed, not necessarily the whole
			// application.
			MainActivity.AppState = AppState.Destroyed;
		}

		/// <inheritdoc />
		public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
		{
			// This is not a visibility state, so while it is current, AppState alone does not tell
			// whether the activity is paused or stopped.
			MainActivity.AppState = AppState.SaveInstanceState;
		}
	}
}
