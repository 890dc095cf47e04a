/*
 * Drives the one shared app through each user-facing job. Each test feeds text events to the
 * device program with Do, then checks what the device showed, or reads the app's settings, modals
 * and backend records. Most tests take Mark, the count of lines shown so far, before acting, so
 * WaitFor only matches lines produced by their own steps. Every test in the device collection runs
 * against the app that DeviceFixture launched. Tests that switch the network or the backend off
 * therefore restore them in finally blocks, or later tests would start offline.
 */
using Android;
using Flex.AppBridge.Extensions;
using Flex.Apps.Controls;
using Flex.Apps.Logging;
using Flex.Apps.Pages;
using static Flex.AppBridge.Contract.App;

namespace Flex.Apps.Tests;

/// <summary>
/// One test a job (J1-J15 of DESIGN.md), driven as a user's phone drives the app.
/// </summary>
public class JobTests : DeviceTest
{
    /// <summary>
    /// Base address of the portal; the expected web and intent lines are built from it.
    /// </summary>
    private const string Portal = "https://e-vaskeri.zenviria.example";

    [Fact]
    public void J1_Launch_opens_the_portal_with_version_user_agent_and_native_flags()
    {
        // No mark here: the launch lines were shown when the fixture started the app, so the
        // search starts at the first line ever shown.
        WaitFor("activity: SplashActivity started");
        WaitFor("activity: MainActivity started (TabId=-1, MessageId=, JsonPushData=)");
        // The portal is loaded with the app version as the v query value and a fixed user agent;
        // the same version is read back from the settings below.
        WaitFor($"web: loads {Portal}?v=3.217 as 'Zenviria-Droid-e-vaskeri'");
        WaitFor("screen: SplashScreen shown");
        WaitFor("web: runs native.isNative = true;");
        WaitFor("web: runs native.platform = 'android';");
        WaitFor("backend: GET /System/App3/");
        WaitFor("screen: SplashScreen removed");
        Assert.Equal("3.217", Managers.AppSettings.CurrentVersion);
        // background and foreground move MainActivity through the stopped and resumed states it
        // records.
        Do("background");
        Assert.Equal(Enums.AppState.Stopped, Droid.MainActivity.AppState);
        Do("foreground");
        Assert.Equal(Enums.AppState.Resumed, Droid.MainActivity.AppState);
    }

    [Fact]
    public void J2_Page_messages_reach_their_effects_and_unknown_ones_are_logged()
    {
        var mark = Mark;
        // Five messages in one go: a URL to store, a request for notification settings, an unknown
        // type, text that is not JSON, and a store review prompt. The unknown type and the
        // non-JSON text are only logged.
        Do("page {\"type\":\"CurrentUrl\",\"value\":\"" + Portal + "/user/home\"}",
            "page {\"type\":\"OpenPushSettings\"}",
            "page {\"type\":\"Mystery\"}",
            "page no json",
            "page {\"type\":\"StoreReview\"}");
        // The review alert has to be on screen before it is answered; answering accept leads to
        // the store intent checked next.
        WaitFor("alert: Kan du lide appen? / Giv den gerne en bedømmelse i butikken. [Bedøm|Senere]", mark);
        Do("answer accept");
        WaitFor("intent: android.intent.action.VIEW market://details?id=dk.zenviria.elaundry package=com.android.vending", mark);
        Assert.Equal(Portal + "/user/home", Managers.AppSettings.WebViewCurrentUrl);
        WaitFor("intent: android.settings.APP_NOTIFICATION_SETTINGS android.provider.extra.APP_PACKAGE=dk.zenviria.elaundry", mark);
        // The log may still hold these entries in its cache rather than at the log service, so
        // Logged looks in both places and the check is polled.
        WaitUntil(() => Logged("Unknown web message ignored: {\"type\":\"Mystery\"}") && Logged("Unknown web message ignored: no json"));
    }

    [Fact]
    public void J3_Scanned_tag_goes_to_the_page_and_a_QR_link_opens_the_browser()
    {
        var mark = Mark;
        Do("grant camera", "page {\"type\":\"ScanTag\"}");
        // Waiting for the scanner modal first keeps the camera event from arriving before a
        // scanner is open.
        WaitUntil(() => Modal is BarcodeScanner);
        Do("camera TAG-æøå");
        // The scanned text reaches the page as Base64 of its UTF-8 bytes, computed here the same
        // way; the scanner then closes by itself.
        WaitFor($"web: runs $(window).trigger('Zenviria_barCodeScan', ['{Convert.ToBase64String("TAG-æøå"u8.ToArray())}']);", mark);
        WaitUntil(() => Modal == null);

        Do("page {\"type\":\"ScanQR\"}");
        WaitUntil(() => Modal is BarcodeScanner);
        // The flip and torch buttons switch the scanner to the front camera and turn the torch on,
        // and the screen dump shows both.
        Do("button 🔄️", "button 💡", "screen");
        WaitFor("screen: camera Front, torch on", mark);
        Do("camera https://qr.zenviria.example/go/7");
        // A link on the QR host opens in the browser with a fixed marker and the device's push tag
        // appended.
        WaitFor("intent: android.intent.action.VIEW https://qr.zenviria.example/go/7?ZenviriaGo?" + Managers.AppSettings.PushTag, mark);
        WaitUntil(() => Modal == null);

        // Plain text is refused, and so is a foreign link that only carries a QR-host link in its
        // query; both show the unknown-code alert, and cancelling closes the scanner.
        foreach (var other in new[] { "not-ours", "https://elsewhere.example/?to=https://qr.zenviria.example/go/7" })
        {
            mark = Mark;
            Do("page {\"type\":\"ScanQR\"}");
            WaitUntil(() => Modal is BarcodeScanner);
            Do("camera " + other);
            WaitFor("alert: Ukendt QR-kode / Denne QR-kode kan ikke bruges i appen. [OK]", mark);
            Do("answer cancel");
            WaitUntil(() => Modal == null);
        }
    }

    [Fact]
    public void J4_QR_code_is_kept_shown_offline_dragged_to_a_side_and_shown_full_screen()
    {
        var mark = Mark;
        Do("page {\"type\":\"QrCode\",\"value\":\"ticket-42\"}");
        WaitUntil(() => Managers.AppSettings.QRCode == "ticket-42");
        // The control is looked up once and polled through the steps below.
        var code = MainPage.FindByName<DraggableBarcodeControl>("DraggableBarcode");
        try
        {
            // Offline, the code is shown over the page; finally restores the network because every
            // test shares this app.
            Do("network none");
            WaitUntil(() => code.IsVisible && code.Width > 0);
            Do("screen");
            WaitFor("screen: QR code 'ticket-42' (23x23 modules, 200 wide)", mark);
            // Drags are clamped. 300 points left puts X at 0; 300 points right stops the right
            // edge at 412, so X is 412 minus the control's width.
            Do("drag -300 0");
            Assert.Equal(0, Managers.AppSettings.QRCodeLocation.X);
            Do("drag 300 0");
            Assert.Equal(412 - code.Width, Managers.AppSettings.QRCodeLocation.X);
        }
        finally
        {
            Do("network internet wifi");
        }
        // Back online, the floating code hides again.
        WaitUntil(() => !code.IsVisible);
        Do("page {\"type\":\"ShowQRCode\"}");
        WaitUntil(() => code.IsScaledUp);
        // ShowQRCode scales the code up, and a touch on it scales it back down.
        Do("touch DraggableBarcode");
        WaitUntil(() => !code.IsScaledUp);
        Do("page {\"type\":\"ShowQRCode\"}");
        WaitUntil(() => code.IsScaledUp);
        // An empty value clears the stored code and undoes the scale-up; asking to show it
        // afterwards gives the no-code alert instead.
        Do("page {\"type\":\"QrCode\",\"value\":\"\"}");
        WaitUntil(() => !code.IsScaledUp && Managers.AppSettings.QRCode == "");
        Do("page {\"type\":\"ShowQRCode\"}");
        WaitFor("alert: Ingen QR-kode / Der er endnu ingen QR-kode at vise. [OK]", mark);
        Do("answer cancel");
    }

    [Fact]
    public void J5_Offline_shows_the_notice_and_back_online_reloads_the_portal()
    {
        var mark = Mark;
        // Losing the network shows the localized no-connection text. Coming back probes the
        // backend and reloads the portal, and no line shown since contains that text.
        Do("network none", "screen");
        WaitFor("screen: text 'Ingen internetforbindelse'", mark);
        mark = Mark;
        Do("network internet wifi");
        WaitFor("backend: GET /", mark);
        WaitFor("web: loads", mark);
        Do("screen");
        WaitFor("screen: page MainPage", mark);
        Assert.DoesNotContain(AndroidDevice.Shown().Skip(mark), l => l.Contains("Ingen internetforbindelse"));

        // On WiFi the backend probe decides: with the backend the page stays, without it the notice shows.
        var code = MainPage.FindByName<DraggableBarcodeControl>("DraggableBarcode");
        var notice = MainPage.FindByName<Grid>("InfoNoConnection");
        try
        {
            mark = Mark;
            // On local WiFi the backend is probed as well; while it answers, the notice stays
            // hidden.
            Do("network local wifi");
            WaitFor("backend: GET /", mark);
            WaitFor("web: loads", mark);
            WaitUntil(() => !notice.IsVisible);
            // The same network event is sent again after the backend goes down, which repeats the
            // probe; the control then reports no network and the notice shows.
            Do("backend down", "network local wifi");
            WaitUntil(() => !code.IsNetworkAvailable && notice.IsVisible);
        }
        finally
        {
            // Both are restored for the tests that follow, after which the network flag and the
            // notice return to their online state.
            Do("backend up", "network internet wifi");
        }
        WaitUntil(() => code.IsNetworkAvailable && !notice.IsVisible);
    }

    [Fact]
    public void J6_Push_token_registers_device_at_hub_and_backend_then_the_user()
    {
        var mark = Mark;
        // The device tag is a fixed prefix built from platform and package, followed by the
        // installation id taken over from the old app's properties.
        var tag = "Zenviria-Droid-dk.zenviria.elaundry-" + DeviceFixture.LegacyInstallationId;
        Do("page {\"type\":\"CurrentSessionId\",\"value\":\"session-j6\"}", "fcm token token-j6");
        // The hub installation id is the legacy id as lowercase hex of its UTF-8 bytes. The
        // installation carries the general app tag plus the device tag.
        WaitFor($"hub e-vaskeri: installation {DeviceFixture.LegacyInstallationId.FromStringToHex()} FcmV1 tags Zenviria-Droid-dk.zenviria.elaundry,{tag}", mark);
        // The backend maps the device tag to the FCM token, and the app marks the device as
        // registered.
        WaitUntil(() => Device.Program.Backend.DeviceTags.GetValueOrDefault(tag) == "token-j6" && Managers.AppSettings.PushIsRegisteredForDeviceAtBackend);
        Assert.Equal(tag, Managers.AppSettings.PushTag);
        Assert.Equal("token-j6", Managers.AppSettings.PushToken);

        // As on a new install, notifications are not allowed yet: checking asks for them.
        AndroidDevice.Granted.Remove(Manifest.Permission.PostNotifications);
        // With the permission removed, the check asks for it. Once it is allowed, the user is
        // registered at the backend under DeviceId with this session and token.
        Do("page {\"type\":\"CheckPushEnabled\"}");
        WaitFor("permission: android.permission.POST_NOTIFICATIONS asked, allowed", mark);
        WaitUntil(() => Device.Program.Backend.UserRegistrations.TryGetValue(Managers.AppSettings.DeviceId, out var user) && user["Session"] == "session-j6" && user["Token"] == "token-j6");
        WaitUntil(() => Managers.AppSettings.PushIsRegisteredForUserAtZenviriaBackend);
        // A successful user registration schedules the next forced one more than 13 days ahead.
        Assert.True(Managers.AppSettings.NextForceRegisterUserForPush > DateTime.UtcNow.AddDays(13));
    }

    [Fact]
    public void J7_Push_message_is_notified_and_its_tap_opens_the_tab()
    {
        var mark = Mark;
        // The notification id is the message id's string hash. .NET randomizes string hashes per
        // process, so this matches only because the test and the app run in one process.
        var id = "j7".GetHashCode();
        Do("grant notifications", "fcm message {\"messageId\":\"j7\",\"data\":{\"tabId\":\"5\",\"type\":\"MobileWash\"},\"notification\":{\"title\":\"Wash done\",\"body\":\"Ready\"}}");
        // A typed message creates its channel, with sound and vibration, before posting to it.
        WaitFor("notification: channel 12 'MobileWash' sound=content://settings/system/notification_sound vibrate=[0,2000]", mark);
        WaitFor($"notification: {id} 'Wash done' 'Ready' on channel 12", mark);
        // Tapping from the background restarts through SplashActivity with the tab and message id
        // as extras and navigates the page to the tab. The notification leaves the tray, and
        // MainActivity is current again.
        Do("background", $"tap {id}");
        WaitFor($"activity: SplashActivity started (TabId=5, MessageId={id}, JsonPushData=)", mark);
        WaitFor("web: runs window.navigateTo('/user/authenticated/app/tab/5');", mark);
        Assert.False(AndroidDevice.Tray.ContainsKey(id));
        Assert.IsType<Droid.MainActivity>(AndroidDevice.CurrentActivity);

        // In the background the system shows it; its tap hands the data to the app.
        mark = Mark;
        // Here the keys are TabId and JsonPushData; the JSON text reaches the page as Base64 of
        // its UTF-8 bytes.
        Do("background", "fcm message {\"messageId\":\"j7b\",\"data\":{\"TabId\":\"6\",\"JsonPushData\":\"{\\\"wash\\\":1}\"},\"notification\":{\"title\":\"Wash started\",\"body\":\"Go\"}}");
        // The shown line reads notification, id, then title, so splitting on spaces and taking the
        // second word gives the id to tap.
        Do("tap " + WaitFor("'Wash started' 'Go' on channel fcm_fallback_notification_channel", mark).Split(' ')[1]);
        WaitFor($"web: runs $(window).trigger('Zenviria_nativePushReceived', ['{Convert.ToBase64String("{\"wash\":1}"u8.ToArray())}']);", mark);
        WaitFor("web: runs window.navigateTo('/user/authenticated/app/tab/6');", mark);
    }

    [Fact]
    public void J8_Location_goes_to_the_page_on_resume()
    {
        var mark = Mark;
        // The location fix is sent to the page when the app resumes, hence the background and
        // foreground pair.
        Do("location 55.6761 12.5683", "background", "foreground");
        WaitFor("web: runs setGPSFromNative(55.6761, 12.5683);", mark);
    }

    [Fact]
    public void J9_Back_button_goes_back_in_the_portal()
    {
        var browser = MainPage.FindByName<HybridWebView.HybridWebView>("Browser");
        // The URL before following the link is where back has to return.
        var before = AndroidDevice.WebView!.Url;
        Do($"link {Portal}/user/bookings");
        WaitUntil(() => browser.CanGoBack);
        var mark = Mark;
        Do("back");
        // The trailing space ends the URL in the expected line, so a longer URL starting with the
        // same text does not match.
        WaitFor($"web: loads {before} ", mark);
        // Back stays in the portal rather than leaving MainActivity.
        Assert.IsType<Droid.MainActivity>(AndroidDevice.CurrentActivity);
    }

    [Fact]
    public void J10_Secret_taps_and_code_open_the_test_page_which_sends_a_test_push_through_the_backend()
    {
        // A wrong code opens nothing; half a second is left for a modal to appear before checking.
        OpenTestPage("wrong-code");
        Thread.Sleep(500);
        Assert.Null(Modal);
        // Marked after the wrong attempt, so its lines cannot satisfy the checks below.
        var mark = Mark;
        OpenTestPage();
        WaitUntil(() => Modal is TestPage);
        Do("screen");
        WaitFor("screen: text '3.217'", mark);
        WaitFor("screen: text 'Release'", mark);
        // The test page lists the backend base address the app is configured with.
        WaitFor("BaseDomainName: " + Device.Program.Backend.Url, mark);
        Do("button Test Push (Reminder)");
        WaitFor("alert: Push Notification / Push notification sent [OK]", mark);
        Do("answer cancel");
        // The test push reached the backend as a request of type 15 carrying the reminder text.
        Assert.Contains(Device.Program.Backend.PushRequests, p => p.Contains("\"type\": 15") && p.Contains("Test Push Reminder"));
        Do("button Back");
        WaitUntil(() => Modal == null);
    }

    [Fact]
    public void J11_Log_entries_are_cached_shipped_with_device_details_and_exceptions_logged()
    {
        // A cached log file without a level line; the flush loop below waits for it to be deleted.
        var corrupt = Path.Combine(AndroidDevice.DataDir, "corrupt.norteclog");
        File.WriteAllText(corrupt, "no level line");
        Log.Write(Log.Level.Information, "j11 entry");
        OpenTestPage();
        WaitUntil(() => Modal is TestPage);
        // The test page's task exception goes unobserved and is logged, like the entry written
        // directly above.
        Do("button Test Exception (Task)", "button Back");
        WaitUntil(() => Logged("TaskScheduler_UnobservedTaskException") && Logged("j11 entry"));

        // A flush ships what is cached when it starts, 10 a minute; each new entry starts one, as here.
        for (var until = DateTime.UtcNow.AddMinutes(3); DateTime.UtcNow < until && !(Device.Program.Backend.LogEntries.Any(e => e.GetValueOrDefault("message") == "j11 entry") && !File.Exists(corrupt));)
        {
            // Each call runs one flush. The loop repeats for up to three minutes, until the entry
            // has reached the backend and the corrupt file is gone.
            new FileCache().ProcessLogFilesAsync().Wait();
        }
        var entry = Device.Program.Backend.LogEntries.First(e => e.GetValueOrDefault("message") == "j11 entry");
        // The shipped entry carries the lowercase level, the app name, the device model and the
        // app's DeviceId.
        Assert.Equal("information", entry["level"]);
        Assert.Equal("e-vaskeri", entry["appName"]);
        Assert.Equal("Pixel 8", entry["deviceModel"]);
        Assert.Equal(Managers.AppSettings.DeviceId, entry["deviceId"]);
        Assert.False(File.Exists(corrupt));
    }

    [Fact]
    public void J12_Values_of_the_old_app_are_moved_into_preferences()
    {
        using (var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
        {
            // Moving the values leaves the old properties file in isolated storage.
            Assert.True(store.FileExists("PropertyStore.forms"));
        }
        Assert.Equal(DeviceFixture.LegacyInstallationId, Managers.AppSettings.UniqueId);
        // Single also asserts there is exactly one preferences file; the legacy id is written
        // there under its old key.
        var preferences = Directory.GetFiles(Path.Combine(AndroidDevice.DataDir, "shared_prefs")).Single();
        Assert.Contains($"<string name=\"Zenviria_UniqueId\">{DeviceFixture.LegacyInstallationId}</string>", File.ReadAllText(preferences));
    }

    [Fact]
    public void J13_Texts_come_in_the_devices_language()
    {
        // The device locale gives da-DK. A known key translates to Danish, and an unknown key
        // comes back unchanged.
        Assert.Equal("da-DK", Managers.Localize.GetCurrentCultureInfo().Name);
        Assert.Equal("Ingen internetforbindelse", new Localization.TranslateExtension { Text = "NetworkNoConnection" }.ProvideValue(null!));
        Assert.Equal("NoSuchText", new Localization.TranslateExtension { Text = "NoSuchText" }.ProvideValue(null!));
        var alertTitle = "";
        // The resource text is read on the app's main thread through OnMain.
        OnMain(() => alertTitle = Localization.Resources.AppResources.UnknownQRTitle);
        Assert.Equal("Ukendt QR-kode", alertTitle);
    }

    [Fact]
    public void J14_Settings_come_from_appsettings_json_with_the_environment_over_them()
    {
        var settings = AppSettings.Get();
        Assert.Equal(Portal, settings.WebBaseUrl);
        Assert.Equal("#F2F2F2", settings.NoInternetBackgroundColor);
        Assert.Equal(Device.Program.Backend.Url, settings.BaseDomainName);
        Assert.Equal(Device.Program.Backend.Url, DAL.Base.Config.BaseDomainName());
        // Get hands out the same settings instance on every call.
        Assert.Same(settings, AppSettings.Get());
    }

    [Fact]
    public async Task J15_Libraries_identify_apps_convert_json_and_reach_the_network()
    {
        // A push test tag maps back to its platform. Base64 AQID decodes to the bytes 1, 2, 3, so
        // its hex is 010203.
        Assert.Equal(AppPlatforms.AndroidZenviriaGo, GetAppPlatform(AndroidZenviriaGoPushTestTag));
        Assert.Equal("010203", "AQID".FromBase64StringToHex());
        // Serializing gives camelCase names and two-space indentation; carriage returns are
        // stripped so the check holds with either line ending.
        Assert.Equal("{\n  \"tabId\": 5\n}", Shared.Json.Convert.SerializeObject(new { TabId = 5 }).Replace("\r", ""));
        // The return value 2 deserializes to SessionError.
        Assert.Equal(Dto.Root.ReturnTypes.SessionError, Shared.Json.Convert.TryDeserializeObject<Dto.Root>("{\"return\":2}").Result.Return);
        // The backend root answers with a fixed body, and the posts to the push and log endpoints
        // report success.
        Assert.Equal("Zenviria", await Shared.Managers.Network.FetchDataWithTimeOut(Device.Program.Backend.Url));
        Assert.True(await Shared.Managers.Network.CanFetchData(Device.Program.Backend.Url));
        Assert.True(await Shared.Managers.Network.PostData(Device.Program.Backend.Url + "System/Push1/", "{}"));
        Assert.True(await Shared.Managers.Network.PostLogData(Device.Program.Backend.Url + "api/log", new() { ["logJsonData"] = "{}" }));
    }
}
