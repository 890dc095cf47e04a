/*
 * A test page for manual checks. When built, it fills labels with the app version, the build
 * configuration, a web URL and every property of the app settings. Its buttons request a store
 * review, open a QR scanner, close the modal page and send two kinds of test push notification,
 * showing the result in an alert. Other buttons publish a full-screen QR event or raise unhandled
 * exceptions in three ways: on the main thread, on a background thread and in an unobserved task.
 */
using Flex.Apps.DAL;
using Flex.AppBridge.Dto;
using Flex.AppBridge.Enums;
using Flex.Apps.Events.Receive;
using Flex.Apps.Shared;
using Flex.Apps.Enums;
using Flex.Apps.Dto;
using Microsoft.Maui.ApplicationModel;

namespace Flex.Apps;

public partial class TestPage : ContentPage 
{
    public TestPage()
    {
        InitializeComponent();
        lblVersion.Text = Managers.Package.GetVersionAndBuild();
        lblConfiguration.Text = Managers.Configuration.IsProduction() ? "Release" : "Debug";
        lblWebUrl.Text = Managers.Configuration.GetWebUrl("-1");
        AppSettingsDto appSettings = AppSettings.Get();
        // Reflection lists each public property as "name: value" on its own line, appended to
        // whatever the label already holds; a null value prints as an empty string.
        foreach (var prop in appSettings.GetType().GetProperties())
        {
            string propName = prop.Name;
            object propValue = prop.GetValue(appSettings, null);
            lblAppSettings.Text += $"{propName}: {propValue}\n";
        }
    }

    private async void OnStoreReview_Clicked(object sender, EventArgs e)
    {
        Managers.AppSettings.RequestStoreReview = true;
        await Managers.Package.RequestStoreReviewWithPrompt();
    }

    private void OnScanner_Clicked(object sender, EventArgs e)
    {
        // The scanner call is queued onto the UI thread, so this handler returns at once and never
        // awaits it.
        MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Managers.QR.ShowBarcodeScanner(this, ScanMethod.QRCode);
            });
    }

    private void OnClose_Clicked(object sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync();
            });
    }

    private async void OnPushReminder_Clicked(object sender, EventArgs e)
    {
        PushRequestDto pushRequestDto = new()
        {
            Title = "Test Push Reminder",
            Body = $"This is a test push notification - {eSmsChannel.ScannerReminderAction}",
            TabId = (byte)61,
            Tag = Managers.AppSettings.PushTag,
            Type = eSmsChannel.ScannerReminderAction,
            IsProduction = Managers.Configuration.IsProduction(),
            AppVersion = Managers.Package.GetVersionAsInt()
        };

        await SendPushNotification(pushRequestDto);
    }

    private async void OnPushFinish_Clicked(object sender, EventArgs e)
    {
        PushRequestDto pushRequestDto = new()
        {
            Title = "Test Push Finish",
            Body = $"This is a test push notification - {eSmsChannel.ScannerFinishAction}",
            TabId = (byte)61,
            Tag = Managers.AppSettings.PushTag,
            Type = eSmsChannel.ScannerFinishAction,
            IsProduction = Managers.Configuration.IsProduction(),
            AppVersion = Managers.Package.GetVersionAsInt()
        };

        await SendPushNotification(pushRequestDto);
    }

    private void OnTestBackgroundThreadException_Clicked(object sender, EventArgs e)
    {
        TestBackgroundThreadException();
    }
    
    private void OnTestMainThreadException_Clicked(object sender, EventArgs e)
    {
        TestMainThreadException();
    }

    private async void OnQRFullScreenTest_Clicked(object sender, EventArgs e)
    {
        await EventHub.PublishAsync(new ShowQRCode { Value = string.Empty });
    }


    private void OnTestUnobservedThreadException_Clicked(object sender, EventArgs e)
    {
        TestUnobservedTaskException();
    }

    private static async Task<bool> SendPushNotification(PushRequestDto pushRequestDto)
    {
        bool result = await DAL.Push.SendPushNotification(pushRequestDto);

        // The alert is skipped when no main page exists, but the send result is still returned
        // either way.
        if (Application.Current?.MainPage is not null)
        {
            await Application.Current.MainPage.DisplayAlert("Push Notification",
                result
                ? "Push notification sent"
                : "Failed to send push notification",
                "OK");
        }

        return result;
    }

    private static void TestBackgroundThreadException()
    {
        System.Threading.Thread thread = new(() =>
        {
            // Nothing catches this on the raw thread, so the exception is unhandled and in .NET
            // normally ends the process.
            throw new Exception("Test exception from background thread");
        });
        thread.Start();
    }

    private static void TestMainThreadException()
    {
        // The exception is thrown synchronously inside the click handler and travels up through
        // the UI thread's event dispatch.
        throw new Exception("Test exception from main thread");
    }

    private static void TestUnobservedTaskException()
    {
        // The faulted task is discarded, so its exception is never observed. After the sleep,
        // collection lets the task's finalizer report it through
        // TaskScheduler.UnobservedTaskException.
        CreateFaultedTask();
        Thread.Sleep(1000); // allow task to fault
        ForceGarbageCollection();      // force GC
    }

    private static void ForceGarbageCollection()
    {
        // The first collection queues finalizers, the wait runs them, and the second collection
        // reclaims objects that only became unreachable after finalizing.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }

    private static void CreateFaultedTask()
    {
        // Discarding the task without awaiting it keeps its exception unobserved, which the caller
        // relies on.
        _ = Task.Run(() =>
        {
            throw new InvalidOperationException("Test exception in Task");
        });
    }

}   
