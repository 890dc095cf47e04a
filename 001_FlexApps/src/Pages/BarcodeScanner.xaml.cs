/*
 * Modal camera page that scans one barcode and reports it. The constructor configures the reader
 * and subscribes a detection handler. That handler detaches itself while it works and reattaches
 * on multiple or empty results. Otherwise it publishes a BarCodeScanned event, warns if any
 * subscriber left it unhandled, then pops the modal.
 */
using Flex.Apps.Events.Send;
using Flex.Apps.Shared;
using ZXing.Net.Maui;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Flex.Apps.Logging;
using Flex.Apps.Enums;

namespace Flex.Apps.Pages;

public partial class BarcodeScanner : ContentPage, IDisposable
{
    /// <summary>
    /// Copied into every published BarCodeScanned event so subscribers can tell which scan request
    /// produced the value.
    /// </summary>
    private readonly ScanMethod _method;

    public BarcodeScanner(ScanMethod method)
	{
        this.InitializeComponent();

        _method = method;

        // All formats are accepted and Multiple is false, so one code per detection is expected;
        // the handler still guards against more.
        cameraBarcodeReaderView.Options = new BarcodeReaderOptions
        {
            Formats = BarcodeFormats.All,
            AutoRotate = true,
            Multiple = false
        };

        cameraBarcodeReaderView.CameraLocation = ZXing.Net.Maui.CameraLocation.Rear;

        cameraBarcodeReaderView.BarcodesDetected += BarcodesDetected;
    }

    protected async void BarcodesDetected(object sender, BarcodeDetectionEventArgs e)
    {
        // Detaching first stops further detections from re-entering while this async handler
        // awaits subscribers, so every early return below must reattach or scanning stops.
        cameraBarcodeReaderView.BarcodesDetected -= BarcodesDetected;

        if (e.Results.Length > 1) // we only want 1 result
        {
            cameraBarcodeReaderView.BarcodesDetected += BarcodesDetected;
            return;
        }

        var barcode = e.Results.FirstOrDefault();

        if (string.IsNullOrEmpty(barcode?.Value))
        {
            cameraBarcodeReaderView.BarcodesDetected += BarcodesDetected;
            return;
        }

        var result = await EventHub.PublishAsync<BarCodeScanned>(new BarCodeScanned { ScanMethod = _method, BarCodeValue = barcode.Value ?? string.Empty }); // raise event

        // A warning is logged if even one subscriber reports ScanResultHandled as false, but the
        // scanner closes either way.
        if (result.Any(x => !x.ScanResultHandled))
        {
            Log.Write(Log.Level.Warning, $"Barcode not handled by subscriber, value is {barcode.ToString()}");
        }

        await CloseScanner();
    }

    async Task CloseScanner()
    {
        // Off the UI thread the pop is only queued, so this method can return before the page has
        // actually closed.
        if (MainThread.IsMainThread)
        {
            await Navigation.PopModalAsync();
            return;
        }

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Navigation.PopModalAsync();
        });
    }

    async void Close_Clicked(object sender, EventArgs e)
    {
        await CloseScanner();
    }
    void SwitchCameraButton_Clicked(object sender, EventArgs e)
    {
        cameraBarcodeReaderView.CameraLocation = cameraBarcodeReaderView.CameraLocation == ZXing.Net.Maui.CameraLocation.Rear ? ZXing.Net.Maui.CameraLocation.Front : ZXing.Net.Maui.CameraLocation.Rear;
    }

    void TorchButton_Clicked(object sender, EventArgs e)
    {
        cameraBarcodeReaderView.IsTorchOn = !cameraBarcodeReaderView.IsTorchOn;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }

    #region "IDisposable"
    private bool _disposedValue;

    /// <summary>
    /// Only detaches the detection handler; the flag makes repeated Dispose calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                cameraBarcodeReaderView.BarcodesDetected -= BarcodesDetected;
            }
            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
