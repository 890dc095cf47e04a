namespace Flex.Apps.Dto
{
    /// <summary>
    /// The app's settings (appsettings.json, overridable from FLEXAPPS_ environment variables).
    /// </summary>
    public class AppSettingsDto
    {
        public string WebBaseUrl { get; set; } = string.Empty;
        public string ApplicationNameForUserAgent { get; set; } = string.Empty;
        public string NoInternetBackgroundColor { get; set; } = "#FFFFFF";
        /// <summary>
        /// The backend's address; {0} is the server id.
        /// </summary>
        public string BaseDomainName { get; set; } = string.Empty;
        public string LogUrl { get; set; } = string.Empty;
    }
}
