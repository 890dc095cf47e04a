/*
 * Shows a QR code in a small rounded frame that the user can drag around the screen and tap to
 * enlarge toward full screen. The code value arrives through a binding to the view model's
 * QRCodeValue. Each change is saved to the app settings and pushed into the inner barcode view,
 * and an empty value first shrinks an enlarged code. Tapping toggles between the fixed 200 by 200
 * size and a page-sized layout with a dimming overlay found by name on the parent page. Ending a
 * drag snaps the control to the nearer side, keeps it on screen and saves its position unless it
 * is enlarged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Flex.Apps.Events.Receive;
using Flex.Apps.Managers;
using Flex.Apps.Shared;
using Flex.Apps.ViewModels;
using Microsoft.Maui.Controls.Compatibility;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using Application = Microsoft.Maui.Controls.Application;
using Color = Microsoft.Maui.Graphics.Color;
using TapGestureRecognizer = Microsoft.Maui.Controls.TapGestureRecognizer;
using View = Microsoft.Maui.Controls.View;

namespace Flex.Apps.Controls
{
    public class DraggableBarcodeControl : ContentView
    {
        /// <summary>
        /// Gap kept from the screen edge when snapping. With the multiplier at 0 it works out to 0
        /// × 200 = 0, so the control snaps flush to the edge.
        /// </summary>
        public static double QRCodeViewOffset => _qrCodeViewOffsetMultiplier * _originalWidth;

        private readonly QRCodeViewModel _barcodeViewModel;

        private readonly BarcodeGeneratorView _smallBarcode;

        private Timer? _timer;

        /// <summary>
        /// Last settled position, loaded from the stored location and written back after each drag
        /// that ends while the control is small.
        /// </summary>
        private double _originalX = Managers.AppSettings.QRCodeLocation.X;
        private double _originalY = Managers.AppSettings.QRCodeLocation.Y;
        /// <summary>
        /// Translation at the start of a pan; each running update adds the gesture's total offset
        /// to it.
        /// </summary>
        private double _startX;
        private double _startY;

        private static DraggableBarcodeControl? _instance;

        public readonly BindableProperty QRCodeValueProperty = BindableProperty.Create("QRCodeValue", typeof(string), typeof(QRCodeViewModel), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnQRCodeChanged);

        private static readonly int _originalWidth = 200;
        private static readonly int _originalHeight = 200;
        private static readonly double _qrCodeViewOffsetMultiplier = 0;

        /// <summary>
        /// Only scaling up checks this flag; scaling down ignores it.
        /// </summary>
        public bool IsNetworkAvailable { get; set; } = true;

        public static readonly BindableProperty IsDraggableProperty =
            BindableProperty.Create("IsDraggable", typeof(bool), typeof(DraggableBarcodeControl), true);

        /// <summary>
        /// Visibility before the last scale-up, restored on scale-down, because scaling up forces
        /// the control visible.
        /// </summary>
        public bool ShouldBeVisibleAfterScaleDown { get; set; }
        /// <summary>
        /// True while enlarged. It is set only after the enlarge or shrink animations finish.
        /// </summary>
        public bool IsScaledUp;

        private static void OnQRCodeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            DraggableBarcodeControl control = (DraggableBarcodeControl)bindable;
            // Null counts as empty, so switching between null and an empty string changes nothing.
            string newVal = newValue?.ToString() ?? string.Empty;
            string oldVal = oldValue?.ToString() ?? string.Empty;

            if (newVal != oldVal)
            {
                // An empty code shrinks an enlarged view first, which also restores its saved
                // visibility.
                if (string.IsNullOrEmpty(newVal))
                {
                    control.HideQRFullScreen();
                }
                // The value is stored before the view is updated, so a newly built control starts
                // from it.
                Managers.AppSettings.QRCode = newVal;
                control.UpdateQRView(newVal);
            }
        }

        private void SetupTimerForTesting()
        {
            // Set up a timer that calls the OnTimedEvent method every 20 seconds
            _timer = new Timer(OnTimedEvent, null, 0, 20000);
        }


        private void OnTimedEvent(object? state)
        {
            // The timer callback runs off the UI thread, so publishing is dispatched. Seconds
            // whose digits contain 2 or 5 publish an empty code and the rest publish a random one:
            // at second 25 the value is empty, while at second 13 it is "Random: n".
            Dispatcher.Dispatch(() =>
            {
                // Publish an event with the new QRCode value
                if (DateTime.Now.Second.ToString().Contains('2') || DateTime.Now.Second.ToString().Contains('5'))
                {
                    EventHub.PublishAsync(new QRCode { Value = string.Empty });
                }
                else
                {
                    var newQRCodeValue = "Random: " + new Random().Next(0, 100000);
                    EventHub.PublishAsync(new QRCode { Value = newQRCodeValue });
                }
            });
        }

        public DraggableBarcodeControl()
        {
            // The static field keeps the most recently created control.
            _instance = this;
            // The inner code starts at the fixed size with the stored value.
            _smallBarcode = new BarcodeGeneratorView
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = _originalWidth,
                HeightRequest = _originalHeight,
                Format = BarcodeFormat.QrCode,
                Value = Managers.AppSettings.QRCode,
                BarcodeMargin = 1
            };

            // The control starts at the saved location and stays hidden when no code is stored.
            TranslationX = _originalX;
            TranslationY = _originalY;
            IsVisible = Managers.AppSettings.QRCode.Length > 0;

            _barcodeViewModel = new();

            // This binding resolves against the view model once the view model becomes the
            // BindingContext below.
            this.SetBinding(QRCodeValueProperty, new Binding("QRCodeValue"));

            Content = new Frame
            {
                CornerRadius = 10,
                BorderColor = Colors.Transparent, // no border around the view
                HasShadow = true,
                Content = _smallBarcode,
                Padding = 0,
                Margin = new Thickness(5),
                BackgroundColor = Color.FromArgb(AppSettings.Get().NoInternetBackgroundColor)
            };

            BindingContext = _barcodeViewModel;

            // The control starts transparent and fades in over 500 ms once it is loaded.
            Opacity = 0;

            SetupGestureRecognizers();

            Loaded += (sender, e) =>
            {
                this.FadeTo(1, 500);
            };
        }


        private void SetupGestureRecognizers()
        {
            // IsDraggable is read once, during construction, so the default true adds the pan
            // recognizer. Later changes to the property neither add nor remove it.
            if ((bool)GetValue(IsDraggableProperty))
            {
                PanGestureRecognizer panGesture = new PanGestureRecognizer();
                panGesture.PanUpdated += OnPanUpdated;
                GestureRecognizers.Add(panGesture);
            }

            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += (s, e) =>
            {
                HandleTap();
            };
            // Add the tap recognizer to the view
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                _smallBarcode.GestureRecognizers.Add(tapRecognizer);
            }
            else
            {
                GestureRecognizers.Add(tapRecognizer);
            }
        }

        private async Task ShowOverlay()
        {
            // Nothing happens when the control is not inside a page or the page has no element
            // named OverlayView.
            var overlay = FindParentPage(this)?.FindByName<BoxView>("OverlayView");

            if (overlay != null)
            {
                overlay.Opacity = 0;
                overlay.IsVisible = true;
                await overlay.FadeTo(1, 250);
            }
        }

        /// <summary>
        /// Walks up the Parent chain recursively and returns the first Page, or null when it
        /// reaches the top without finding one.
        /// </summary>
        private static Page? FindParentPage(Element? element)
        {
            if (element == null)
                return null;

            if (element is Page page)
                return page;

            return FindParentPage(element.Parent);
        }

        private async Task HideOverlay()
        {
            var overlay = FindParentPage(this)?.FindByName<BoxView>("OverlayView");
            if (overlay != null)
            {
                // The overlay is made visible so the 25 ms fade can run, then hidden so it stops
                // covering the page.
                overlay.IsVisible = true;
                await overlay.FadeTo(0, 25);
                overlay.IsVisible = false;
            }
        }

        public void UpdateQRView(string qrCode)
        {
            _smallBarcode.ClearValue(BarcodeGeneratorView.ValueProperty);
            _smallBarcode.Value = qrCode;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }


        /// <summary>
        /// Each of these toggles only from the other state, so calling either one twice has the
        /// same effect as calling it once.
        /// </summary>
        public void ShowQRFullScreen()
        {
            if (!IsScaledUp)
            {
                HandleTap();
            }
        }
        private void HideQRFullScreen()
        {
            if (IsScaledUp)
            {
                HandleTap();
            }
        }
        /// <summary>
        /// Toggles between small and enlarged. It is async void, so callers cannot await it.
        /// </summary>
        private async void HandleTap()
        {
            if (!IsScaledUp)
            {
                // Logic to scale up the bar

                if (IsNetworkAvailable)
                {
                    ShouldBeVisibleAfterScaleDown = IsVisible; //Store the current state of the visibility for the ScaleDown

                    IsVisible = true; //Make parent element visible for the scale up

                    // The control is sized to the main page, or to 0 by 0 when there is no main
                    // page.
                    double scaleToFactor = Application.Current?.MainPage?.Width ?? 0;
                    double maxHeight = Application.Current?.MainPage?.Height ?? 0;
                    MaximumHeightRequest = maxHeight;
                    MaximumWidthRequest = scaleToFactor;

                    WidthRequest = scaleToFactor;
                    HeightRequest = maxHeight;

                    // The overlay fade, the inner resize and the scale to 1/√2 run together. On a
                    // 400 by 800 page the inner code becomes 400 by 400, the smaller side, and
                    // shows at about 283 by 283 after scaling.
                    double scale = 1 / Math.Sqrt(2);  // 1 / sqrt(2) = ~0.707

                    await Task.WhenAll(ShowOverlay(), ScaleUpBar(scaleToFactor, maxHeight), this.ScaleTo(scale, 50, Easing.Linear));

                    IsScaledUp = true;
                }
            }
            else
            {
                // Logic to scale down the bar

                IsVisible = ShouldBeVisibleAfterScaleDown; //Restore original visibility

                // Control and inner code both return to 200 by 200, then the overlay fades out
                // while the scale goes back to 1.
                MaximumHeightRequest = _originalHeight;
                MaximumWidthRequest = _originalWidth;

                WidthRequest = _originalWidth;
                HeightRequest = _originalHeight;

                _smallBarcode.WidthRequest = _originalWidth;
                _smallBarcode.HeightRequest = _originalHeight;
                
                await Task.WhenAll(HideOverlay(), this.ScaleTo(1, 50, Easing.Linear));

                IsScaledUp = false;
            }
        }

        /// <summary>
        /// Makes the inner code a square of the page's smaller side. The work is synchronous, so
        /// the returned task is already complete.
        /// </summary>
        private async Task ScaleUpBar(double screenWidth, double screenHeight)
        {
            // Prolongate the size of the smaller QR code to cover a bigger portion of the screen
            double smallestDimension = Math.Min(screenWidth, screenHeight);

            _smallBarcode.WidthRequest = smallestDimension;
            _smallBarcode.HeightRequest = smallestDimension;
            await Task.CompletedTask;
        }

        private void OnPanUpdated(object? sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // Remembers where the control was when the drag began.
                    _startX = TranslationX;
                    _startY = TranslationY;
                    // Handle the start of the pan gesture
                    break;
                case GestureStatus.Running:
                    // Handle pan gesture updates
                    TranslationX = _startX + e.TotalX;
                    TranslationY = _startY + e.TotalY;

                    // On Android the start point moves to each new position, so each update's
                    // total is added to the previous position rather than to the drag's start.
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        _startX = TranslationX;
                        _startY = TranslationY;
                    }
                    break;
                case GestureStatus.Completed:
                case GestureStatus.Canceled:

                    // Snapping and bounds correction run before saving, so the stored location is
                    // the corrected one.
                    ValidatePosition(true);

                    // Handle the end or cancellation of the pan gesture
                    // Store the coordinates
                    if (!IsScaledUp)
                    {
                        _originalX = TranslationX;
                        _originalY = TranslationY;
                        Managers.AppSettings.QRCodeLocation = new Microsoft.Maui.Graphics.Point(_originalX, _originalY);
                    }
                    break;
            }
        }

        private void ValidatePosition(bool alwaysSnapToSide)
        {
            // Page size is 0 when there is no main page.
            double viewWidth = Microsoft.Maui.Controls.Application.Current?.MainPage?.Width ?? 0;
            double viewHeight = Microsoft.Maui.Controls.Application.Current?.MainPage?.Height ?? 0;

            // Check if the view is outside the screen bounds and correct it
            var bounds = Microsoft.Maui.Controls.AbsoluteLayout.GetLayoutBounds(this);
            // Layout bounds are multiplied by the page size, so they are treated as proportional
            // values.
            double boundsx = bounds.X * viewWidth;
            double boundsy = bounds.Y * viewHeight;

            if (alwaysSnapToSide)
            {
                // On a 400 wide page with a 200 wide control, a drop at X 250 is past the middle
                // (200), so X becomes 400 − 200 − 0 = 200.
                if (TranslationX <= viewWidth / 2)
                {
                    TranslationX = QRCodeViewOffset;
                }
                else
                {
                    TranslationX = viewWidth - Width - QRCodeViewOffset;
                }
            }

            // Horizontal clamp: a left edge past 0 or a right edge past the page width is moved
            // back to that side.
            if (TranslationX + boundsx < 0)
            {
                TranslationX = QRCodeViewOffset;
            }
            else if (TranslationX + boundsx + Width > viewWidth)
            {
                TranslationX = viewWidth - Width - QRCodeViewOffset;
            }

            // Adjust for vertical bounds
            if (TranslationY < -boundsy + Height / 2)
            {
                TranslationY = -boundsy + Height / 2;
            }
            else if (TranslationY + boundsy > viewHeight - Height)
            {
                TranslationY -= Height;
            }
        }


    }
}
