namespace Flex.Apps.Dto
{
    /// <summary>
    /// The backend's answer; Return tells how the call went. The numbers are what the backend sends.
    /// </summary>
    public class Root
    {
        public enum ReturnTypes
        {
            OK = 0,
            SessionExpired = 1,
            SessionError = 2,
            ServerError = 3
        }

        public ReturnTypes Return { get; set; } = ReturnTypes.ServerError;
    }

    public class PushRoot : Root
    {
    }
}
