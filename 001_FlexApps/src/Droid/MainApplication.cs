/*
 * Android application class for the MAUI app; the runtime creates it through the JNI handle
 * constructor.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Controls;
using Android;
using Firebase.Messaging;
using Flex.Apps.Logging;


namespace Flex.Apps.Droid
{
    [Application]
    public class MainApplication : Microsoft.Maui.MauiApplication
    {
        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        { }

        /// <summary>
        /// App building and service setup are handed to the shared MauiProgram.CreateMauiApp.
        /// </summary>
        protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
