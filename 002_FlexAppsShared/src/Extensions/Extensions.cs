using System.Text;
using System.Threading.Tasks;

namespace Flex.Apps.Shared.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Base64 of the UTF-8 bytes.
    /// </summary>
    public static string ToBase64(this string value)
    {
        return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
    }
}

public static class TaskExtensions
{
    /// <summary>
    /// The task's result, or default when it has not finished within the timeout in milliseconds.
    /// </summary>
    public static async Task<T?> WithTimeout<T>(this Task<T> task, int milliseconds)
    {
        if (await Task.WhenAny(task, Task.Delay(milliseconds)).ConfigureAwait(false) == task)
        {
            return await task.ConfigureAwait(false);
        }
        return default;
    }
}
