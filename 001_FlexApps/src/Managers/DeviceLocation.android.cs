/*
 * Gets one location fix on the main thread, at best accuracy with a 10-second timeout, after
 * checking the when-in-use location permission. The cancellation source is kept in a static field
 * so that CancelDeviceLocation can abort a fetch that is still running. Unsupported, disabled and
 * permission failures return null silently; other exceptions are logged and also return null.
 */
using Microsoft.Maui.Devices.Sensors;

namespace Flex.Apps.Managers
{
	internal class DeviceLocation
	{
		internal static CancellationTokenSource _locationCancellationToken;
		internal static async Task<Location> GetDeviceLocationAsync()
		{
			try
			{
				Location location = null;

				await MainThread.InvokeOnMainThreadAsync(async () =>
				{
					var permissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
					if (permissionStatus != PermissionStatus.Granted)
					{
						// A grant obtained here does not start a fetch in this call, so the method
						// returns null. A later call finds the permission granted and fetches.
						permissionStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
						if (permissionStatus != PermissionStatus.Granted)
						{
							location = null;
						}
					}
					else
					{
						// Each fetch replaces the previous source, so cancelling affects only the
						// most recent request.
						_locationCancellationToken = new CancellationTokenSource();

						var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
						location = await Geolocation.Default.GetLocationAsync(request, _locationCancellationToken.Token);
					}
				});
				return location;
			}
			catch (FeatureNotSupportedException)
			{
			}
			catch (FeatureNotEnabledException)
			{
			}
			catch (PermissionException)
			{
			}
			catch (Exception ex)
			{
				Logging.Log.Write(Logging.Log.Level.Warning, ex, "An error occurred while trying to get location");
			}
			return null;
		}

		internal static void CancelDeviceLocation()
		{
			// Does nothing before the first fetch or when cancellation was already requested.
			if (_locationCancellationToken != null && !_locationCancellationToken.IsCancellationRequested)
			{
				_locationCancellationToken.Cancel();
			}
		}
	}
}
