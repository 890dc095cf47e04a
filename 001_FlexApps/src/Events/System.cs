namespace Flex.Apps.Events.System
{
    /// <summary>
    /// The app came back to the foreground.
    /// </summary>
    public class AppResume
    {
    }
}
