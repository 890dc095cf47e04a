/*
 * Exposes a QR code string for data binding, starting from the app settings value and replacing it
 * whenever a QR code event arrives through the event hub. The constructor subscribes and Dispose
 * unsubscribes, so the instance stays registered until disposed.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Flex.Apps.Shared;
using Flex.Apps.Events.Receive;
using Microsoft.Maui.ApplicationModel;

namespace Flex.Apps.ViewModels
{
    public class QRCodeViewModel : INotifyPropertyChanged, IDisposable
    {
        private bool _disposedValue;

        public event PropertyChangedEventHandler? PropertyChanged;

        public bool IsDraggable { get; set; }

        /// <summary>
        /// Read once when the instance is created; later values come only from events.
        /// </summary>
        private string _qrCodeValue = Managers.AppSettings.QRCode;

        public string QRCodeValue
        {
            get => _qrCodeValue;
            set
            {
                // Equal strings raise no PropertyChanged, so a repeated event does not refresh
                // bindings.
                if (_qrCodeValue != value)
                {
                    _qrCodeValue = value;
                    OnPropertyChanged(nameof(QRCodeValue));
                }
            }
        }

        public QRCodeViewModel()
        {
            EventHub.Subscribe<Events.Receive.QRCode>(OnQRCodeChanged);
        }

        private async Task<Events.Receive.QRCode> OnQRCodeChanged(Events.Receive.QRCode eventData)
        {
            // The handler returns before this runs; the assignment is queued to the main thread,
            // where bound UI reads the property.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                QRCodeValue = eventData.Value;
            });

            return await Task.FromResult(eventData);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    EventHub.Unsubscribe<Events.Receive.QRCode>(OnQRCodeChanged);
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
