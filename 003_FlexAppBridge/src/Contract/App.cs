/*
 * Holds the push tag prefixes, notification hub names and per-platform bundle ids for three apps.
 * Test tags are built by joining a prefix and a bundle id. GetAppPlatform reverses that by first
 * resolving the app through GetAppIdentifier, then checking which platform prefix the tag
 * contains. Every comparison lowercases both sides and uses substring matching, so the prefix and
 * bundle id may appear anywhere in the tag. For example, "Zenviria-Droid-dk.zenviria.go" resolves
 * to nortecgo, matches the Android prefix, and yields AndroidZenviriaGo.
 */
namespace Flex.AppBridge.Contract;

public class App
{
    /// <summary>
    /// GetAppPlatform only checks that these prefixes appear somewhere in a tag, ignoring case, so
    /// the trailing dash is part of what must be present.
    /// </summary>
    public const string PrefixiOS = "Zenviria-iOS-";
    public const string PrefixAndroid = "Zenviria-Droid-";
    public const string PrefixUWP = "Zenviria-UWP-";
    public const string NotificationHubNameEvaskeri = "e-vaskeri";
    public const string NotificationHubNameZenviriaGo = "nortecgo";

    #region Bundle Id's
    /// <summary>
    /// For each app the iOS and Android bundle ids are the same string, so a bundle id identifies
    /// the app but not the platform; only the prefix tells iOS and Android apart.
    /// </summary>
    private const string _evaskeriiOSBundeleId = "dk.zenviria.elaundry";
    private const string _evaskeriAndroidBundeId = "dk.zenviria.elaundry";
    private const string _evaskeriUWPBundleId = "ZenviriaSystemA-S.e-vaskeri";

    private const string _nortecgoiOSBundeleId = "dk.zenviria.go";
    private const string _nortecgoAndroidBundeId = "dk.zenviria.go";
    private const string _nortecgoUWPBundleId = "ZenviriaSystemA-S.ZenviriaGo";
    
    private const string _vuoronvarausiOSBundeleId = "fi.vuoronvaraus";
    private const string _vuoronvarausAndroidBundeId = "fi.vuoronvaraus";
    private const string _vuoronvarausUWPBundleId = "ZenviriaSystemA-S.Vuoronvaraus";
    #endregion

    /// <summary>
    /// Test tags are the platform prefix followed by the bundle id, for example
    /// "Zenviria-Droid-dk.zenviria.go".
    /// </summary>
    public static string AndroidZenviriaGoPushTestTag => PrefixAndroid + _nortecgoAndroidBundeId;
    public static string IOSZenviriaGoPushTestTag => PrefixiOS + _nortecgoiOSBundeleId;
    public static string UWPZenviriaGoPushTestTag => PrefixUWP + _nortecgoUWPBundleId;
    #region Evaskeri Tags
    public static string AndroidEvaskeriPushTestTag => PrefixAndroid + _evaskeriAndroidBundeId;
    public static string IOSEvaskeriPushTestTag => PrefixiOS + _evaskeriiOSBundeleId;
    public static string UWPEvaskeriPushTestTag => PrefixUWP + _evaskeriUWPBundleId;
    #endregion

    public static string BundleIdAndroidZenviriaGo => _nortecgoAndroidBundeId;

    /// <summary>
    /// GetAppIdentifier returns only NotIdentified, evaskeri, nortecgo or vuoronvaraus; nothing in
    /// this class produces Android or Windows.
    /// </summary>
    public enum AppIdentifier
    {
        NotIdentified = 0,
        evaskeri = 1,
        nortecgo = 2,
        vuoronvaraus = 3,
        Android = 4,
        Windows = 5
    }

    /// <summary>
    /// Each non-zero value pairs one platform with one app, and GetAppPlatform is the mapping from
    /// tags to these values.
    /// </summary>
    public enum AppPlatforms
    {
        NotIdentified = 0,
        WindowsEvaskeri = 1,
        WindowsZenviriaGo = 2,
        WindowsVuoronvaraus = 3,
        AndroidEvaskeri = 4,
        AndroidZenviriaGo = 5,
        AndroidVuoronvaraus = 6,
        iOSEvaskeri = 7,
        iOSZenviriaGo = 8,
        iOSVuoronvaraus = 9
    }

    /// <summary>
    /// Tests the UWP, then Android, then iOS prefix. If a prefix matches but the app is unresolved,
    /// control falls through to the next prefix test and ends at NotIdentified. A null tag throws
    /// when lowercased.
    /// </summary>
    public static AppPlatforms GetAppPlatform(string pushTag)
    {
        var appID = GetAppIdentifier(pushTag);

        // Windows
        if (pushTag.ToLower().Contains(PrefixUWP.ToLower()))
        {
            if (appID == AppIdentifier.nortecgo)
            {
                return AppPlatforms.WindowsZenviriaGo;
            }

            if (appID == AppIdentifier.evaskeri)
            {
                return AppPlatforms.WindowsEvaskeri;
            }

            if (appID == AppIdentifier.vuoronvaraus)
            {
                return AppPlatforms.WindowsVuoronvaraus;
            }
        }

        // Android
        if (pushTag.ToLower().Contains(PrefixAndroid.ToLower()))
        {
            if (appID == AppIdentifier.nortecgo)
            {
                return AppPlatforms.AndroidZenviriaGo;
            }

            if (appID == AppIdentifier.evaskeri)
            {
                return AppPlatforms.AndroidEvaskeri;
            }

            if (appID == AppIdentifier.vuoronvaraus)
            {
                return AppPlatforms.AndroidVuoronvaraus;
            }
        }

        // A tag such as "Zenviria-iOS-fi.vuoronvaraus" returns iOSVuoronvaraus.
        if (pushTag.ToLower().Contains(PrefixiOS.ToLower()))
        {
            if (appID == AppIdentifier.nortecgo)
            {
                return AppPlatforms.iOSZenviriaGo;
            }

            if (appID == AppIdentifier.evaskeri)
            {
                return AppPlatforms.iOSEvaskeri;
            }

            if (appID == AppIdentifier.vuoronvaraus)
            {
                return AppPlatforms.iOSVuoronvaraus;
            }
        }

        // Reached when no prefix is present or the app is unknown, so "Zenviria-Droid-com.other"
        // gives NotIdentified.
        return AppPlatforms.NotIdentified;
    }

    /// <summary>
    /// Tries nortecgo, then evaskeri, then vuoronvaraus, and the first app whose bundle id appears
    /// in the lowercased tag wins; "DK.ZENVIRIA.GO" therefore also resolves to nortecgo.
    /// </summary>
    private static AppIdentifier GetAppIdentifier(string pushTag)
    {
        if (pushTag.ToLower().Contains(_nortecgoiOSBundeleId.ToLower()) ||
            pushTag.ToLower().Contains(_nortecgoAndroidBundeId.ToLower()) ||
            pushTag.ToLower().Contains(_nortecgoUWPBundleId.ToLower()))
        {
            return AppIdentifier.nortecgo;
        }

        if (pushTag.ToLower().Contains(_evaskeriiOSBundeleId.ToLower()) ||
            pushTag.ToLower().Contains(_evaskeriAndroidBundeId.ToLower()) ||
            pushTag.ToLower().Contains(_evaskeriUWPBundleId.ToLower()))
        {
            return AppIdentifier.evaskeri;
        }

        if (pushTag.ToLower().Contains(_vuoronvarausiOSBundeleId.ToLower()) ||
            pushTag.ToLower().Contains(_vuoronvarausAndroidBundeId.ToLower()) ||
            pushTag.ToLower().Contains(_vuoronvarausUWPBundleId.ToLower()))
        {
            return AppIdentifier.vuoronvaraus;
        }

        return AppIdentifier.NotIdentified;
    }
}
