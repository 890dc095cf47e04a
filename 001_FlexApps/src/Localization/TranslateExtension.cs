using System.Globalization;
using Flex.Apps.Localization.Resources;

namespace Flex.Apps.Localization;

/// <summary>
/// {i18n:Translate Text=Key} gives the AppResources text for Key in the device's culture, or the
/// key itself when there is none.
/// </summary>
[ContentProperty(nameof(Text))]
public class TranslateExtension : IMarkupExtension
{
    private readonly CultureInfo _cultureInfo = Managers.Localize.GetCurrentCultureInfo();

    public string? Text { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        if (Text == null)
        {
            return string.Empty;
        }
        return AppResources.ResourceManager.GetString(Text, _cultureInfo) ?? Text;
    }
}
