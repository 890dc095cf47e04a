/*
 * Hosts the app's web view and bridges native app events into the page's JavaScript. The
 * constructor subscribes handlers on EventHub and hooks browser navigation, connectivity changes,
 * raw web messages and a secret-code trigger, and Dispose detaches each of them. The shared
 * _webCompleted flag is set only when the splash is hidden, either by a Splash event or by a
 * 10-second fallback timer. Push, navigation and GPS handlers poll it once a second on a
 * background task and then run their script on the main thread. Connectivity handling switches
 * between the browser, a no-connection banner and a draggable QR code overlay.
 */
using Flex.Apps.Events.Receive;
using Flex.Apps.Events.Send;
using Flex.Apps.Events.System;
using Flex.Apps.Handlers;
using Flex.Apps.Enums;
using Flex.Apps.Shared.Extensions;
using Flex.Apps.Logging;
using Flex.Apps.Managers;
using Flex.Apps.Shared;
using Flex.Apps.SplashScreen;
using static Flex.Apps.Logging.Log;
using Microsoft.Maui.Devices.Sensors;
using Flex.Apps.Localization.Resources;

namespace Flex.Apps;

public partial class MainPage : ContentPage, IDisposable
{
    /// <summary>
    /// Guards Dispose so that the unsubscriptions run at most once.
    /// </summary>
    private bool _disposedValue;
    /// <summary>
    /// Set to true only by HideSplashWithFade and never reset here; background loops poll it before
    /// calling into the page, and OnBrowserNavigated sends the session id and location only while
    /// it is still false.
    /// </summary>
    private bool _webCompleted = false;

    public MainPage()
    {
        InitializeComponent();
        Browser.StartPath = Configuration.GetWebUrl("-1");
        Browser.CustomUserAgent = AppSettings.Get().ApplicationNameForUserAgent;

        // In production the debug label is hidden by making its colors transparent, so it still
        // occupies its place in the layout.
        if (Configuration.IsProduction())
        {
            lblDebugBuild.Background = Colors.Transparent;
            lblDebugBuild.TextColor = Colors.Transparent;
        }

        // Every subscription here and below is matched by an Unsubscribe in Dispose; adding one
        // means adding its counterpart there.
        EventHub.Subscribe<Splash>(OnSplashEventReceived);
        EventHub.Subscribe<Scan>(OnScanTagEventReceived);

        EventHub.Subscribe<BarCodeScanned>(OnBarCodeSendEventReceived);
        EventHub.Subscribe<Flex.Apps.Events.Send.Navigate>(OnNavigateEventReceived);
        EventHub.Subscribe<PushReceived>(OnPushReceived);
        EventHub.Subscribe<AppResume>(OnAppResume);
        EventHub.Subscribe<ShowQRCode>(OnShowQRCode);

        Browser.Navigated += OnBrowserNavigated;
        SecretFunctionTrigger.SecretCodeMatched += SecretFunctionTrigger_SecretCodeMatched;

        //Splash hide just to be sure it is hidden!
        Task.Delay(10000).ContinueWith(t => HideSplashWithFade());

        // NetworkCheck is async void, so the constructor carries on without waiting; with no
        // argument it reads the current Connectivity.NetworkAccess.
        NetworkCheck();
        Microsoft.Maui.Networking.Connectivity.ConnectivityChanged += ConnectivityChangedAsync;

        InfoNoConnection.BackgroundColor = Color.FromArgb(AppSettings.Get().NoInternetBackgroundColor);
        OverlayView.BackgroundColor = Color.FromArgb(AppSettings.Get().NoInternetBackgroundColor);

        Initialize();
    }

    private void SecretFunctionTrigger_SecretCodeMatched(object? sender, EventArgs e)
    {
        // The modal push is marshalled to the main thread because the event may be raised on
        // another thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Navigation.PushModalAsync(new TestPage());
        });
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
    }

    /// <summary>
    /// Returns the event at once. The script runs later on a background task once _webCompleted is
    /// true, so the caller cannot tell whether it ran.
    /// </summary>
    private Task<PushReceived> OnPushReceived(PushReceived received)
    {
        Task.Run(async () =>
        {
            while (!_webCompleted)
            {
                await Task.Delay(1000);
            }

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The push JSON is base64-encoded with ToBase64, so quotes inside it cannot break
                // the single-quoted script literal.
                await Browser.EvaluateJavaScriptAsync($"$(window).trigger('Zenviria_nativePushReceived', ['{received.JsonPushData.ToBase64()}']);");
            });
        });

        return Task.FromResult(received);
    }

    private Task<Flex.Apps.Events.Send.Navigate> OnNavigateEventReceived(Flex.Apps.Events.Send.Navigate navigate)
    {
        try
        {
            Uri uri = new Uri(Configuration.GetWebUrl(navigate.TabId)); // Assumes url is valid
            // Only the path is handed to window.navigateTo; the scheme, host, query and fragment
            // of the configured tab URL are dropped.
            string urlToLoad = uri.AbsolutePath;

            Task.Run(async () =>
            {
                // When the event is flagged as already running, the wait for _webCompleted is
                // skipped and the script runs immediately.
                if (!navigate.IsAlreadyRunning)
                {
                    while (!_webCompleted)
                    {
                        await Task.Delay(1000);
                    }
                }

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // A non-empty Url takes precedence and is loaded as a full navigation;
                    // otherwise the page routes to the tab path itself.
                    if (navigate.Url.Length > 0)
                        Browser.Navigate(navigate.Url);
                    else
                        await Browser.EvaluateJavaScriptAsync($"window.navigateTo('{urlToLoad}');");
                });
            });
        }
        catch (UriFormatException ex)
        {
            // Only exceptions raised before Task.Run starts reach these handlers, such as those
            // from GetWebUrl or the Uri constructor; failures inside the background task are not
            // caught here.
            Log.Write(Level.Warning, ex, "The URL is not a valid format.");
        }
        catch (Exception ex)
        {
            Log.Write(Level.Warning, ex, "An error occurred while trying to navigate.");
        }

        return Task.FromResult(navigate);
    }

    protected override bool OnBackButtonPressed()
    {
        // Back steps through web history first; returning false lets the platform handle the
        // button as usual.
        if (Browser.CanGoBack)
        {
            Browser.GoBack();

            return true;
        }

        return false;
    }

    private async Task<AppResume> OnAppResume(AppResume resume)
    {
        // Location lookup is fire-and-forget, so resume handling does not wait for the GPS result.
        GetLocationAndSendToWeb();
        return await Task.FromResult(resume);
    }

    private async Task<ShowQRCode> OnShowQRCode(ShowQRCode eventData)
    {
        // With no stored QR code, an alert is shown instead of the full-screen view.
        if (string.IsNullOrEmpty(Managers.AppSettings.QRCode))
            await MainThread.InvokeOnMainThreadAsync(async () => await DisplayAlert(AppResources.QRCodeEmptyTitle, AppResources.QRCodeEmptyDescription, AppResources.QRCodeEmptyOK));
        else
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                DraggableBarcode.ShowQRFullScreen();
            });
        }
        return await Task.FromResult(eventData);
    }

    private void GetLocationAndSendToWeb()
    {
        Task.Run(async () =>
        {
            try
            {
                // A null location sends nothing to the page, and failures are only logged.
                Location? location = await DeviceLocation.GetDeviceLocationAsync();
                if(location != null)
                {
                    MainThread.BeginInvokeOnMainThread(() => {
                        SetWebGPSCoordinates(location.Latitude, location.Longitude);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Write(Level.Warning, ex, "An error occurred while trying to get location");
            }
            
        });
    }

    private void SetWebGPSCoordinates(double latitude, double longitude)
    {
        Task.Run(async () =>
        {
            while (!_webCompleted)
            {
                await Task.Delay(1000);
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // ToString uses the current culture, so 52,37 becomes 52.37 and the page gets
                // valid JavaScript numbers. The script call is not awaited.
                Browser.EvaluateJavaScriptAsync($"setGPSFromNative({latitude.ToString().Replace(",", ".")}, {longitude.ToString().Replace(",", ".")});");
            });
        });
    }

    /// <summary>
    /// Runs after each completed navigation and sets the native object's fields again every time.
    /// </summary>
    private void OnBrowserNavigated(object? sender, WebNavigatedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Until the splash is hidden, each navigation also sends the session id and starts a
            // location lookup.
            if (!_webCompleted)
            {
                string sessionId = Managers.AppSettings.WebViewCurrentSessionId;
                Browser.EvaluateJavaScriptAsync($"native.sessionId = '{Managers.AppSettings.WebViewCurrentSessionId}';");
                GetLocationAndSendToWeb();
            }

            Browser.EvaluateJavaScriptAsync("native.isNative = true;");
            Browser.EvaluateJavaScriptAsync("native.version = 3;");

            Version version = DeviceInfo.Version;
            // A device version of 17.4.1 is sent as "17.4".
            string truncatedVersion = $"{version.Major}.{version.Minor}";
            Browser.EvaluateJavaScriptAsync($"native.platformVersion = '{truncatedVersion}';");

            // On any other platform native.platform is left unset.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
                Browser.EvaluateJavaScriptAsync("native.platform = 'ios';");
            else if (DeviceInfo.Platform == DevicePlatform.Android)
                Browser.EvaluateJavaScriptAsync("native.platform = 'android';");
            else if (DeviceInfo.Platform == DevicePlatform.WinUI)
                Browser.EvaluateJavaScriptAsync("native.platform = 'uwp';");

        });
    }


    private async Task<Scan> OnScanTagEventReceived(Scan scanTag)
    {
        await ShowBarcodeScanner(scanTag.Method);
        return scanTag;
    }

    private async Task<Splash> OnSplashEventReceived(Splash eventData)
    {
        // A Splash event hides the splash one second later, which also releases every loop that
        // waits on _webCompleted.
        await Task.Delay(1000);
        HideSplashWithFade();
        return eventData;
    }

    private async void NetworkCheck(Microsoft.Maui.Networking.NetworkAccess? networkAccess = null)
    {
	    // Only NetworkAccess.Internet counts as online; any other value, including
	    // ConstrainedInternet, takes the offline branch.
	    if ((networkAccess ?? Microsoft.Maui.Networking.Connectivity.NetworkAccess) == Microsoft.Maui.Networking.NetworkAccess.Internet)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Browser.IsVisible = true;
                // The page is reloaded so that it fetches again after being offline.
                Browser.Reload();
                InfoNoConnection.IsVisible = false;
                DraggableBarcode.IsNetworkAvailable = true;

                // Handle the logic based on the scaled state and visibility after scaling down
                if (!DraggableBarcode.IsScaledUp)
                {
                    // If barcode is not scaled up, ensure it stays hidden and update the visibility-after-scale flag
                    DraggableBarcode.IsVisible = false;
                    DraggableBarcode.ShouldBeVisibleAfterScaleDown = false;
                }
                else
                {
                    // If the barcode is fullscreen no need to show it after scale down
                    DraggableBarcode.ShouldBeVisibleAfterScaleDown = false;
                }
            });
        }
        else
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // The offline branch leaves the browser's visibility as it is and only shows the
                // banner and updates the QR overlay.
                InfoNoConnection.IsVisible = true;

                DraggableQRCodeVisibleLogic();
            });
        }
    }

    /// <summary>
    /// Offline, the QR overlay is shown and kept visible after scale-down only when a QR code is
    /// stored.
    /// </summary>
    private void DraggableQRCodeVisibleLogic()
    {
        if (string.IsNullOrEmpty(Managers.AppSettings.QRCode))
        {
            DraggableBarcode.IsVisible = false;
            DraggableBarcode.ShouldBeVisibleAfterScaleDown = false;
        }
        else
        {
            DraggableBarcode.IsVisible = true;
            DraggableBarcode.ShouldBeVisibleAfterScaleDown = true;
        }
    }

    private async void ConnectivityChangedAsync(Object? sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
    {
        var accesType = e.NetworkAccess;

        // On WiFi a successful backend probe upgrades the reported access to Internet, even when
        // the platform reported less.
        if (Microsoft.Maui.Networking.Connectivity.ConnectionProfiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi))
        {
            if (await Managers.Device.CanFetchDataFromBackend())
                accesType = Microsoft.Maui.Networking.NetworkAccess.Internet;
        }

        // NetworkCheck is handed accesType, so a successful probe counts there too.
        if(accesType == Microsoft.Maui.Networking.NetworkAccess.Internet)
            NetworkCheck(accesType);
        else
        {
            // The offline path here also clears IsNetworkAvailable, which NetworkCheck's offline
            // branch does not do.
            InfoNoConnection.IsVisible = true;
            DraggableBarcode.IsNetworkAvailable = false;
            DraggableQRCodeVisibleLogic();
        }
    }

    /// <summary>
    /// ScanTag results go to the page and close the top modal page; QRCode results go to
    /// QR.OpenUrl. Any other method leaves ScanResultHandled true.
    /// </summary>
    private async Task<BarCodeScanned> OnBarCodeSendEventReceived(BarCodeScanned eventData)
    {
        // A null scan value is treated as an empty string, so ToBase64 and OpenUrl always get a
        // string.
        string barCodeValue = eventData.BarCodeValue ?? string.Empty;
        bool scanResultHandled = true;

        switch (eventData.ScanMethod)
        {
            case ScanMethod.ScanTag:
                await Browser.EvaluateJavaScriptAsync($"$(window).trigger('Zenviria_barCodeScan', ['{barCodeValue.ToBase64()}']);");
                // Runs after the page has been given the value, so the topmost modal page closes
                // only once the script call has finished.
                await Navigation.PopModalAsync();
                break;

            case ScanMethod.QRCode:
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (!await QR.OpenUrl(barCodeValue))
                    {
                        scanResultHandled = false;
                        // Reaching this alert means QR.OpenUrl returned false; the flag is already
                        // cleared, so the returned event reports the scan as not handled.
                        await DisplayAlert(AppResources.UnknownQRTitle, AppResources.UnknownQRDescription, AppResources.UnknownQROK);
                    }
                });
                break;
        }

        // The caller reads the outcome from the returned event rather than from the Task itself.
        eventData.ScanResultHandled = scanResultHandled;

        return eventData;
    }
    
    #region Private Functions

    private async void HideSplashWithFade()
    {
        // The flag is set before the hide runs, so the waiting loops are released even while the
        // hide is still pending. Both the timer and a Splash event can call this, so it may run
        // twice.
        _webCompleted = true;
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            SplashScreenView.Hide();
        });
    }

    private async Task ShowBarcodeScanner(ScanMethod scanMethod)
    {
        // Delegates to QR with this page as the host; the scan result comes back later as a
        // BarCodeScanned event.
        await QR.ShowBarcodeScanner(this, scanMethod);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    private void Initialize()
    {
        Browser.RawMessageReceived += WebMessagesReceive.Browser_RawMessageReceived;
    }

    #endregion

    /// <summary>
    /// Only the disposing path detaches handlers; once _disposedValue is set, further calls do
    /// nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                EventHub.Unsubscribe<Splash>(OnSplashEventReceived);
                EventHub.Unsubscribe<Scan>(OnScanTagEventReceived);
                EventHub.Unsubscribe<BarCodeScanned>(OnBarCodeSendEventReceived);
                EventHub.Unsubscribe<Flex.Apps.Events.Send.Navigate>(OnNavigateEventReceived);
                EventHub.Unsubscribe<PushReceived>(OnPushReceived);
                EventHub.Unsubscribe<AppResume>(OnAppResume);
                EventHub.Unsubscribe<ShowQRCode>(OnShowQRCode);

                Microsoft.Maui.Networking.Connectivity.ConnectivityChanged -= ConnectivityChangedAsync;
                Browser.RawMessageReceived -= WebMessagesReceive.Browser_RawMessageReceived;
                Browser.Navigated -= OnBrowserNavigated;
                SecretFunctionTrigger.SecretCodeMatched -= SecretFunctionTrigger_SecretCodeMatched;
            }

            _disposedValue = true;
        }
    }

	public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        // Skips finalization because the handlers have already been detached.
        GC.SuppressFinalize(this);
    }
}
