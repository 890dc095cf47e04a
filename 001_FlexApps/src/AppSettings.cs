/*
 * Builds configuration once and binds it into typed settings objects, caching one instance per
 * type so later calls return the same object.
 */
using System.Collections.Concurrent;
using Flex.Apps.Dto;
using Flex.Apps.Extensions;
using Microsoft.Extensions.Configuration;

namespace Flex.Apps;

public class AppSettings
{
    private static readonly ConcurrentDictionary<Type, object> _cachedSettings = new();
    private static IConfiguration? _configuration;

    public static AppSettingsDto Get()
    {
        // The delegate may run more than once under concurrent first calls, but GetOrAdd keeps
        // only one result per type.
        return (AppSettingsDto)_cachedSettings.GetOrAdd(typeof(AppSettingsDto), _ =>
        {
            // If binding yields null, a default instance is cached instead.
            return GetConfiguration().Get<AppSettingsDto>() ?? new AppSettingsDto();
        });
    }

    public static T Get<T>() where T : new()
    {
        // Shares the cache with Get(), so Get<AppSettingsDto>() returns the same instance.
        return (T)_cachedSettings.GetOrAdd(typeof(T), _ =>
        {
            return GetConfiguration().Get<T>() ?? new T();
        });
    }

    public static IConfiguration GetConfiguration()
    {
        if (_configuration != null)
        {
            return _configuration;
        }

        var builder = new ConfigurationBuilder();
        builder.AddDefaultAppSettings();
        _configuration = builder.Build();
        return _configuration;
    }
}
