/*
 * Success starts true; only failure paths clear it and fill ErrorMessage, leaving Result unset.
 */
namespace Flex.Apps.Shared.Json
{
    public class DeserializeResult<T> where T : class
    {
        public T Result { get; set; }
        public bool Success { get; set; } = true;
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
