namespace Flex.Apps.Localization;

/// <summary>
/// A platform culture such as "pt_BR" or "gsw-CH"; LanguageCode is the part before the region.
/// </summary>
public class PlatformCulture
{
    public PlatformCulture(string platformCultureString)
    {
        if (string.IsNullOrEmpty(platformCultureString))
        {
            throw new ArgumentException("Expected culture identifier", nameof(platformCultureString));
        }
        LanguageCode = platformCultureString.Replace("_", "-").Split('-')[0];
    }

    public string LanguageCode { get; }
}
