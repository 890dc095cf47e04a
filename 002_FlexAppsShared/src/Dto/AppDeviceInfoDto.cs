/*
 * Holds the app and device description as strings, each defaulting to empty; Log reads these
 * values on every cache-shipped entry and sends them as extra key-value fields.
 */
namespace Flex.Apps.Shared.Dto
{
    public class AppDeviceInfoDto
    {
        public string AppName { get; set; } = string.Empty;
        public string AppVersion { get; set; } = string.Empty;
        public string DevicePlatform { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public string DeviceModel { get; set; } = string.Empty;
        public string DeviceManufacturer { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public string DeviceOSVersion { get; set; } = string.Empty;
    }
}
