/*
 * Checks the camera permission and, when it is not granted and a main page exists, leads the user
 * through dialogs on the main thread. If access was denied, it offers to open the app settings. It
 * shows a rationale when Android asks for one, requests the permission, and explains a refusal.
 * The method returns the last status it observed. Any exception is logged and, when a page exists,
 * reported with an error alert.
 */
using Microsoft.Maui.ApplicationModel;

namespace Flex.Apps.Managers
{
    internal class DevicePermissions
    {
        public static async Task<PermissionStatus> CheckAndRequestCameraPermission()
        {
            var page = Microsoft.Maui.Controls.Application.Current?.MainPage;


			// This value stays Unknown only if the status check itself throws.
			var cameraStatus = PermissionStatus.Unknown;
            try
            {
                cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
                // Without a main page no dialog can be shown, so the checked status is returned
                // without requesting anything.
                if (page == null)
                {
                    return cameraStatus;
                }
                
                if (cameraStatus != PermissionStatus.Granted)
                {
                    // The status the lambda returns is not used. The caller still gets the outcome
                    // because the lambda assigns the captured cameraStatus, which the final return
                    // reads.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // After the settings offer, whether accepted or not, execution falls
                        // through to the request step below, because the status is still not
                        // Granted.
                        if (cameraStatus == PermissionStatus.Denied)
                        {
                            var msg = await page.DisplayAlert(Localization.Resources.AppResources.PermissionNeedCameraSettingsHead, Localization.Resources.AppResources.PermissionNeedCameraSettingsText,
                                                              Localization.Resources.AppResources.PermissionNeedCameraSettingsOK, Localization.Resources.AppResources.PermissionNeedCameraSettingsCancel);
                            if (msg)
                            {
                                AppInfo.ShowSettingsUI();
                            }
                        }

                        if (cameraStatus != PermissionStatus.Granted)
                        {
                            if (Permissions.ShouldShowRationale<Permissions.Camera>())
                            {
                                await page.DisplayAlert(Localization.Resources.AppResources.PermissionNeedCameraHead, Localization.Resources.AppResources.PermissionNeedCameraText,
                                                        Localization.Resources.AppResources.PermissionNeedCameraOK);
                            }

                            // The result of this request replaces the stored status. A grant
                            // returns at once; anything else shows the denied explanation.
                            cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();

                            if (cameraStatus == PermissionStatus.Granted)
                            {
                                return cameraStatus;
                            }
                            else
                            {
                                await page.DisplayAlert(Localization.Resources.AppResources.PermissionNeedCameraDeniedHead, Localization.Resources.AppResources.PermissionNeedCameraDeniedText,
                                                        Localization.Resources.AppResources.PermissionNeedCameraDeniedOK);
                            }
                        }

                        return cameraStatus;
                    });
                }
            }
            catch (Exception exception)
            {
                Logging.Log.Write(Logging.Log.Level.Error, exception, "CheckAndRequestCameraPermission");
                
                // An exception can occur before the page check above, so the page is checked again
                // before any alert is shown.
                if (page == null)
                {
                    return cameraStatus;
                }

                await page.DisplayAlert(Localization.Resources.AppResources.PermissionErrorHead, Localization.Resources.AppResources.PermissionErrorText, Localization.Resources.AppResources.PermissionOK);

                return cameraStatus;
            }

            return cameraStatus;
        }
    }
}
