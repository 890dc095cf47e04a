/*
 * Sends log entries to an HTTP endpoint by way of the disk cache. Write and WriteAsync first store
 * the entry through the shared FileCache, then trigger a processing run; that run calls
 * WriteFromFileCacheAsync, which adds the device fields and posts the entry through
 * Network.PostLogData.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Flex.Apps.Shared.Dto;
using Flex.Apps.Shared.Json;
using Json = Flex.Apps.Shared.Json;
using Flex.Apps.Shared.Managers;

namespace Flex.Apps.Logging;

public class Log
{
    #region Private Properties
    public static string ZenviriaLogUrl { get; set; } = "https://logs.example/api/log";
    #endregion

    #region Public Properties
    /// <summary>
    /// Read on every send, so values assigned after startup apply to later entries.
    /// </summary>
    public static AppDeviceInfoDto AppDeviceInfoDto = new AppDeviceInfoDto();
    #endregion

    #region Private Properties
    private static readonly FileCache _fileCache = new FileCache();
    #endregion

    #region Public Enums
    /// <summary>
    /// These integers are stored in cache files and parsed back into levels, so renumbering would
    /// mislabel entries already on disk.
    /// </summary>
    public enum Level
    {
        // Don't change any values in this enum!
        Debug = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Fatal = 4
    }
    #endregion

    #region Public Methods
    public static void Write(Level level, Exception ex, string message)
    {
        Write(level, $"{message} - {ex}");
    }

    /// <summary>
    /// Returns at once; exceptions inside WriteInternalAsync become a false result that nothing
    /// observes.
    /// </summary>
    public static void Write(Level level, string message)
    {
        // Fire and forget. Task will catch it's own exceptions.
        Task.Run(() => { WriteInternalAsync(level, message, false); });
    }

    public static async Task<bool> WriteAsync(Level level, string message)
    {
        return await WriteInternalAsync(level, message, false);
    }

    public static async Task<bool> WriteFromFileCacheAsync(Level level, string message)
    {
        return await WriteInternalAsync(level, message, true);
    }
    #endregion

    #region Private Methods
    private static async Task<bool> WriteInternalAsync(Level level, string message, bool isFromFileCache)
    {
        try
        {
            var additional = new List<KeyValuePair<string, string>> {
                    { new KeyValuePair<string, string>("appName", AppDeviceInfoDto.AppName) },
                    { new KeyValuePair<string, string>("appVersion", AppDeviceInfoDto.AppVersion) },
                    { new KeyValuePair<string,string>("deviceId", AppDeviceInfoDto.DeviceId) },
                    { new KeyValuePair<string, string>("devicePlatform", AppDeviceInfoDto.DevicePlatform) },
                    { new KeyValuePair<string, string>("deviceModel", AppDeviceInfoDto.DeviceModel) },
                    { new KeyValuePair<string, string>("deviceManufacturer", AppDeviceInfoDto.DeviceManufacturer) },
                    { new KeyValuePair<string, string>("deviceName", AppDeviceInfoDto.DeviceName) },
                    { new KeyValuePair<string, string>("deviceOSVersion", AppDeviceInfoDto.DeviceOSVersion) }
            };
            var writeResult = false;
            // The file-cache path posts directly; the direct path only writes to the cache, so
            // writeResult stays false there and WriteAsync(level, message) returns false even when
            // the entry is later shipped.
            if (isFromFileCache)
            {
                writeResult = await WriteAsync(level, message, additional).ConfigureAwait(false);
            }
            if (!isFromFileCache)
            {
                _fileCache.AddLogEntry(message, level);
                await _fileCache.ProcessLogFilesAsync().ConfigureAwait(false);
            }
            return writeResult;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Example: Level.Warning with message "x" becomes {"level": "warning", "message": "x", ...} as
    /// indented JSON, sent as the string value of logJsonData, so the body is JSON inside a JSON
    /// string.
    /// </summary>
    public static async Task<bool> WriteAsync(Log.Level level, string message, IEnumerable<KeyValuePair<string, string>> additional)
    {
        var logData = new Dictionary<string, string> {
            { "level",level.ToString().ToLower() },
            { "message", message }
        };
        foreach (var kp in additional)
        {
            // Add throws on a duplicate key, so additional pairs named level or message fail the
            // send.
            logData.Add(kp.Key, kp.Value);
        }
        var jsonData = Json.Convert.SerializeObject(logData);
        var postData = new Dictionary<string, string> {
            { "logJsonData", jsonData }
        };
        return await Network.PostLogData(ZenviriaLogUrl, postData);
    }
    #endregion
}
