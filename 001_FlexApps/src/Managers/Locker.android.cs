/*
 * On Android, Lock only yields once and then completes.
 */
using Android.App;
using Android.Content;

namespace Flex.Apps.Managers
{
	internal sealed class Locker
	{
		public static async Task Lock()
		{
			await Task.Yield();
		}
	}
}
