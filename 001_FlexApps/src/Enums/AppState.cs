/*
 * Named app lifecycle states, numbered from 0 in the listed order.
 */
namespace Flex.Apps.Enums
{
    public enum AppState
    {
        NotStartedOrKilled,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        SaveInstanceState,
        Destroyed
    }
}
