using Microsoft.Extensions.Configuration;

namespace Flex.Apps.Extensions;

public static class ConfigurationExtensions
{
    /// <summary>
    /// The appsettings.json embedded in the app, then FLEXAPPS_ environment variables over it
    /// (FLEXAPPS_BaseDomainName overrides BaseDomainName).
    /// </summary>
    public static IConfigurationBuilder AddDefaultAppSettings(this IConfigurationBuilder builder)
    {
        var stream = typeof(ConfigurationExtensions).Assembly.GetManifestResourceStream("appsettings.json")!;
        return builder.AddJsonStream(stream).AddEnvironmentVariables("FLEXAPPS_");
    }
}
