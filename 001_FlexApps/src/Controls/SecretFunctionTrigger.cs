namespace Flex.Apps.Controls
{
    internal class SecretFunctionTrigger : Microsoft.Maui.Controls.ContentView, IDisposable
    {
        private const string _secretCode = "SECRET_CODE_PLACEHOLDER";
        private readonly Microsoft.Maui.Controls.TapGestureRecognizer _tapGestureRecognizer;
        private short _tapCount;
        private const short _secondsBetweenTaps = 1;
        private const short _tapCountBeforeSecretFunction = 5;
        private DateTime _lastTapTime;

        internal event EventHandler SecretCodeMatched;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecretFunctionTrigger"/> class.
        /// </summary>
        public SecretFunctionTrigger()
        {
            _lastTapTime = DateTime.Now; // Initialize with the current time
            _tapGestureRecognizer = new Microsoft.Maui.Controls.TapGestureRecognizer();
            _tapGestureRecognizer.Tapped += OnTapped;
            GestureRecognizers.Add(_tapGestureRecognizer);
        }

        /// <summary>
        /// Called when the gesture recognizer is tapped.
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Event arguments</param>
        private async void OnTapped(object sender, EventArgs e)
        {
            DateTime currentTapTime = DateTime.Now;
            // Taps less than a second apart keep the run going. For example, taps 0.4 s apart
            // count 1, 2, 3, while a pause of 1.0 s or more sets the count back to 1.
            if ((currentTapTime - _lastTapTime).TotalSeconds < _secondsBetweenTaps) // Using a 1-second threshold
            {
                _tapCount++; // Tap is within the time threshold, increment the tap count
            }
            else
            {
                _tapCount = 1; // Tap is outside the time threshold, reset the tap count
            }

            _lastTapTime = currentTapTime; // Update the last tap time to the current tap
            if (_tapCount != _tapCountBeforeSecretFunction)
            {
                return;
            }

            // The count is cleared before the prompt is awaited, so taps made while it is open
            // start a new run.
            _tapCount = 0; // Reset the tap count
            // With no main page there is nowhere to show the prompt, so this run of five is used
            // up without asking.
            if (Microsoft.Maui.Controls.Application.Current?.MainPage is null)
            {
                return;
            }

            var reply = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayPromptAsync("Secret Function", "Enter secret code:", "OK", "Cancel");
            // A cancelled prompt returns null. An empty reply is also treated as no attempt.
            if (string.IsNullOrEmpty(reply))
            {
                return;
            }

            // Case is ignored using the device's current culture rules.
            if (reply.Equals(_secretCode, StringComparison.CurrentCultureIgnoreCase))
            {
                OnSecretCodeMatched(EventArgs.Empty);
            }
        }

        protected virtual void OnSecretCodeMatched(EventArgs e)
        {
            SecretCodeMatched?.Invoke(this, e);

        }
        #region IDisposable Support

        #region Dispose
        private bool _disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _tapGestureRecognizer.Tapped -= OnTapped;
                    // This removes every recognizer on the view, not only the one added in the
                    // constructor.
                    GestureRecognizers.Clear();
                }

                _disposedValue = true;
            }
        }
        #endregion
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
