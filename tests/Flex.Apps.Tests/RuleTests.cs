/*
 * Checks single rules of the app by calling its managers, settings and helpers directly, and
 * drives the device only where a rule shows on screen. Tests that change shared settings, the
 * backend or the device locale save the old values first and restore them in finally. All tests in
 * the device collection run against one app instance, so a leftover value would change later
 * tests. Where a rule shows as device output, the test takes Mark first so WaitFor only matches
 * lines from its own steps.
 */
using Android;
using Flex.AppBridge.Enums;
using Flex.AppBridge.Extensions;
using Flex.Apps.Droid;
using Flex.Apps.Events.Send;
using Flex.Apps.Managers;
using Flex.Apps.Platforms.android.Notifications;
using Flex.Apps.Shared;
using Flex.Apps.Shared.Extensions;
using Flex.Apps.Shared.Managers;
using static Flex.AppBridge.Contract.App;
using Intent = Android.Content.Intent;

namespace Flex.Apps.Tests;

/// <summary>
/// The rules, branches and error paths the jobs rest on.
/// </summary>
public class RuleTests : DeviceTest
{
    private const string Portal = "https://e-vaskeri.zenviria.example";

    [Fact]
    public void Web_url_opens_a_tab_or_the_last_page_without_its_old_version_and_carries_the_session()
    {
        // URL and session are saved and put back, since other tests read them.
        var (url, session) = (Managers.AppSettings.WebViewCurrentUrl, Managers.AppSettings.WebViewCurrentSessionId);
        try
        {
            Managers.AppSettings.WebViewCurrentSessionId = "";
            Managers.AppSettings.WebViewCurrentUrl = Portal + "/user/home?v=3.100";
            // A tab id gives the tab path. The default tab reopens the last page, with its old
            // v=3.100 replaced by the current version.
            Assert.Equal(Portal + "/user/authenticated/app/tab/7?v=3.217", Configuration.GetWebUrl("7"));
            Assert.Equal(Portal + "/user/home?v=3.217", Configuration.GetWebUrl(Configuration.DefaultTabId));
            Managers.AppSettings.WebViewCurrentUrl = "https://elsewhere.example/page";
            // A last page on another host is dropped in favour of the portal root.
            Assert.Equal(Portal + "?v=3.217", Configuration.GetWebUrl(Configuration.DefaultTabId));
            Managers.AppSettings.WebViewCurrentSessionId = "s1";
            // A session adds a session query value: the Base64 text of the session id, written as
            // hex.
            Assert.Equal(Portal + "?v=3.217&session=" + "s1".ToBase64().FromStringToHex(), Configuration.GetWebUrl(Configuration.DefaultTabId));
        }
        finally
        {
            (Managers.AppSettings.WebViewCurrentUrl, Managers.AppSettings.WebViewCurrentSessionId) = (url, session);
        }
    }

    [Fact]
    public void Package_reads_name_version_and_build_from_the_manifest()
    {
        Assert.Equal("dk.zenviria.elaundry", Package.GetPackageName());
        Assert.Equal("3.217", Package.GetVersionAndBuild());
        Assert.Equal(32, Package.GetVersionAsInt());
        Assert.Equal(AppIdentifier.Android, Package.GetAppIdentifier());
    }

    [Fact]
    public void QR_code_location_falls_back_to_the_side_when_stored_badly()
    {
        var stored = Managers.AppSettings.QRCodeLocation;
        // The MAUI preferences are opened as the Android store that holds them, so a malformed
        // value can be written under the setting's key.
        var preferences = Android.App.Application.Context.GetSharedPreferences("dk.zenviria.elaundry.microsoft.maui.essentials.preferences", Android.Content.FileCreationMode.Private);
        try
        {
            // x#y parses to a point. A part that is not a number, or a missing second part, gives
            // (0, 0).
            preferences.Edit().PutString("Zenviria_QRCodeLocation", "120#40").Apply();
            Assert.Equal(new Point(120, 40), Managers.AppSettings.QRCodeLocation);
            preferences.Edit().PutString("Zenviria_QRCodeLocation", "120#north").Apply();
            Assert.Equal(new Point(0, 0), Managers.AppSettings.QRCodeLocation);
            preferences.Edit().PutString("Zenviria_QRCodeLocation", "120").Apply();
            Assert.Equal(new Point(0, 0), Managers.AppSettings.QRCodeLocation);
        }
        finally
        {
            Managers.AppSettings.QRCodeLocation = stored;
        }
    }

    [Fact]
    public void Intent_extras_keep_their_defaults_unless_given_as_text()
    {
        // Text extras are read as given. An integer TabId is not text, so all three fall back to
        // -1, empty and empty; an extra with another name is ignored.
        var extra = new IntentExtra(new Intent().PutExtra("TabId", "7").PutExtra("MessageId", "12").PutExtra("JsonPushData", "{}"));
        Assert.Equal(("7", "12", "{}"), (extra.TabId, extra.MessageId, extra.JsonPushData));
        var other = new IntentExtra(new Intent().PutExtra("TabId", 5).PutExtra("Other", "x"));
        Assert.Equal(("-1", "", ""), (other.TabId, other.MessageId, other.JsonPushData));
    }

    [Fact]
    public async Task Push_registration_failures_reset_the_flags()
    {
        // Saved because the failures below overwrite these settings.
        var (device, user, session) = (Managers.AppSettings.PushIsRegisteredForDeviceAtBackend, Managers.AppSettings.PushIsRegisteredForUserAtZenviriaBackend, Managers.AppSettings.WebViewCurrentSessionId);
        try
        {
            // An empty token fails registration and clears both flags.
            Assert.False(await Push.Register.RegisterDeviceWithNotificationHub(""));
            Assert.False(Managers.AppSettings.PushIsRegisteredForDeviceAtBackend);
            Assert.False(Managers.AppSettings.PushIsRegisteredForUserAtZenviriaBackend);

            Managers.AppSettings.PushIsRegisteredForDeviceAtBackend = true;
            Managers.AppSettings.WebViewCurrentSessionId = "";
            // Without a session the user is not registered, and the device flag is cleared as
            // well.
            Assert.False(await Managers.User.RegisterUserForPush(true));
            Assert.False(Managers.AppSettings.PushIsRegisteredForDeviceAtBackend);

            // An empty tag gives null rather than a response.
            Assert.Null(await DAL.System.RegisterPushTagForDevice("", "no-token"));

            // The backend unreachable for the device's tag: the hub installation goes, and both flags.
            Managers.AppSettings.PushIsRegisteredForDeviceAtBackend = Managers.AppSettings.PushIsRegisteredForUserAtZenviriaBackend = true;
            var mark = Mark;
            // With the backend down, the hub installation is deleted again; the stub's change
            // event prints the line with deleted that WaitFor matches.
            Do("backend down");
            Assert.False(await Push.Register.RegisterDeviceWithNotificationHub("token-unsent"));
            WaitFor("deleted", mark);
            Assert.False(Managers.AppSettings.PushIsRegisteredForDeviceAtBackend);
            Assert.False(Managers.AppSettings.PushIsRegisteredForUserAtZenviriaBackend);
        }
        finally
        {
            // Sent in finally so later tests find the backend running.
            Do("backend up");
            (Managers.AppSettings.PushIsRegisteredForDeviceAtBackend, Managers.AppSettings.PushIsRegisteredForUserAtZenviriaBackend, Managers.AppSettings.WebViewCurrentSessionId) = (device, user, session);
        }
    }

    [Fact]
    public async Task Only_QR_host_links_are_opened()
    {
        var mark = Mark;
        // A URL off the QR host returns false and starts no intent.
        Assert.False(await QR.OpenUrl("https://elsewhere.example/qr"));
        Assert.DoesNotContain(AndroidDevice.Shown().Skip(mark), l => l.StartsWith("intent:"));
    }

    [Fact]
    public void A_refused_camera_opens_no_scanner_and_the_next_scan_explains_why_it_is_needed()
    {
        var mark = Mark;
        // First scan with the camera denied: the settings alert is declined, the permission
        // request is refused, and a second alert follows; no scanner opens.
        Do("deny camera", "page {\"type\":\"ScanTag\"}");
        WaitFor("alert: Kameraadgang / Kameraet er slået fra for appen. Vil du åbne indstillingerne for at tillade det? [Indstillinger|Annuller]", mark);
        Do("answer cancel");
        WaitFor("permission: android.permission.CAMERA asked, refused", mark);
        WaitFor("alert: Ingen kameraadgang / Koder kan ikke scannes uden kameraet. [OK]", mark);
        Do("answer cancel");
        Assert.Null(Modal);

        mark = Mark;
        // Next scan: accepting opens the app's details settings and an explanation follows. The
        // permission is asked again and allowed, so the scanner opens, and X closes it.
        Do("page {\"type\":\"ScanTag\"}", "answer accept");
        WaitFor("intent: android.settings.APPLICATION_DETAILS_SETTINGS package:dk.zenviria.elaundry", mark);
        WaitFor("alert: Kameraadgang / Appen skal bruge kameraet for at scanne koder. [OK]", mark);
        Do("answer cancel");
        WaitFor("permission: android.permission.CAMERA asked, allowed", mark);
        WaitUntil(() => Modal is Pages.BarcodeScanner);
        Do("button X");
        WaitUntil(() => Modal == null);
    }

    [Fact]
    public void Notification_channels_are_named_vibrate_and_sound_by_type()
    {
        Assert.Equal("Default", NotificationChannelManager.NotificationChannelName(eSmsChannel.Default));
        Assert.Equal("BookReminder", NotificationChannelManager.NotificationChannelName(eSmsChannel.BookReminder));
        // Vibration patterns depend on the channel type and follow Android's order of pause,
        // vibrate, pause, starting with a zero pause.
        Assert.Equal([0, 500, 100, 500, 100, 500], NotificationChannelManager.GetVibratePattern(eSmsChannel.Domestic));
        Assert.Equal([0], NotificationChannelManager.GetVibratePattern(eSmsChannel.Done));
        var manager = new NotificationChannelManager(Android.App.Application.Context);
        // A named sound file is given the system notification sound URI here.
        Assert.Equal("content://settings/system/notification_sound", manager.GetSoundUri("Bell.wav")!.ToString());

        var mark = Mark;
        // A data-only message with an unknown type goes to channel 4, named Default, and takes its
        // title and body from the data.
        Do("grant notifications", "fcm message {\"messageId\":\"untyped\",\"data\":{\"title\":\"Hi\",\"body\":\"There\",\"type\":\"NoSuchType\"}}");
        WaitFor("notification: channel 4 'Default'", mark);
        WaitFor($"notification: {"untyped".GetHashCode()} 'Hi' 'There' on channel 4", mark);
    }

    [Fact]
    public async Task Notifications_without_a_tab_navigate_nowhere()
    {
        var navigations = new List<string>();
        // Records the tab of each Navigate event published while subscribed and passes the event
        // on unchanged.
        Func<Navigate, Task<Navigate>> record = navigate => { navigations.Add(navigate.TabId); return Task.FromResult(navigate); };
        EventHub.Subscribe(record);
        try
        {
            // A tab of -1 or blank text publishes no navigation and 9 does; the delay lets
            // asynchronous publishing finish before the list is checked.
            NotificationHub.ProcessNotification(new Dto.NotificationDto { TabId = "-1" });
            NotificationHub.ProcessNotification(new Dto.NotificationDto { TabId = " " });
            NotificationHub.ProcessNotification(new Dto.NotificationDto { TabId = "9" });
            await Task.Delay(100);
            Assert.Equal(["9"], navigations);
        }
        finally
        {
            // Unsubscribing keeps navigations from later tests out of this list.
            EventHub.Unsubscribe(record);
        }
    }

    [Fact]
    public void Android_locales_become_dotnet_cultures()
    {
        // Mappings: ms-MY becomes plain ms, in-ID becomes id-ID and gsw-CH becomes de-CH, while
        // en-GB stays as it is.
        Assert.Equal("ms", Localize.ToDotnetLanguage("ms-MY"));
        Assert.Equal("id-ID", Localize.ToDotnetLanguage("in-ID"));
        Assert.Equal("de-CH", Localize.ToDotnetLanguage("gsw-CH"));
        Assert.Equal("en-GB", Localize.ToDotnetLanguage("en-GB"));
        var locale = AndroidDevice.Locale;
        try
        {
            // An Android locale with underscores and a script suffix still becomes zh-TW; the
            // device locale is restored afterwards.
            AndroidDevice.Locale = "zh_TW_#Hant";
            Assert.Equal("zh-TW", Localize.GetCurrentCultureInfo().Name);
        }
        finally
        {
            AndroidDevice.Locale = locale;
        }
        // The language code is the part before the underscore.
        Assert.Equal("pt", new Localization.PlatformCulture("pt_BR").LanguageCode);
    }

    [Fact]
    public void Push_tags_identify_platform_and_app()
    {
        Assert.Equal(AppPlatforms.iOSEvaskeri, GetAppPlatform(IOSEvaskeriPushTestTag));
        Assert.Equal(AppPlatforms.WindowsEvaskeri, GetAppPlatform(UWPEvaskeriPushTestTag));
        Assert.Equal(AppPlatforms.iOSVuoronvaraus, GetAppPlatform("zenviria-ios-FI.VUORONVARAUS"));
        // An unknown package under the Android prefix, or a tag without a platform prefix, is
        // NotIdentified.
        Assert.Equal(AppPlatforms.NotIdentified, GetAppPlatform(PrefixAndroid + "com.other.app"));
        Assert.Equal(AppPlatforms.NotIdentified, GetAppPlatform("dk.zenviria.go"));
        // A null tag throws NullReferenceException instead of giving NotIdentified.
        Assert.Throws<NullReferenceException>(() => GetAppPlatform(null!));
        // Hex is taken from the UTF-8 bytes in lowercase: é is the bytes C3 A9.
        Assert.Equal("c3a9", "é".FromStringToHex());
    }

    [Fact]
    public void Json_conversion_reports_failures_instead_of_throwing()
    {
        // Empty input fails with a fixed message and malformed JSON fails. The literal null
        // succeeds with a null result, and serializing null gives the empty string.
        var empty = Shared.Json.Convert.TryDeserializeObject<Dto.Root>("");
        Assert.False(empty.Success);
        Assert.Equal("Input json string is null or empty.", empty.ErrorMessage);
        Assert.False(Shared.Json.Convert.TryDeserializeObject<Dto.Root>("{broken").Success);
        var literalNull = Shared.Json.Convert.TryDeserializeObject<Dto.Root>("null");
        Assert.True(literalNull.Success);
        Assert.Null(literalNull.Result);
        Assert.Equal("", Shared.Json.Convert.SerializeObject<Dto.Root?>(null));
    }

    [Fact]
    public async Task Network_failures_give_empty_content_or_false()
    {
        var backend = Device.Program.Backend.Url;
        // An invalid URL and a missing resource give empty content or false instead of an
        // exception; a connection that cannot be made makes CanFetchData false.
        Assert.Equal("", await Network.FetchData("not a url"));
        Assert.Equal("", await Network.FetchData(backend + "missing"));
        Assert.False(await Network.PostData(backend + "missing", "{}"));
        Assert.False(await Network.PostData("not a url", "{}"));
        Assert.False(await Network.CanFetchData("http://127.0.0.1:9/"));
    }
}
