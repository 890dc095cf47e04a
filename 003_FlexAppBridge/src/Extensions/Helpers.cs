/*
 * Extensions that render bytes as lowercase hex with no separators, taking either Base64-decoded
 * bytes or UTF-8 bytes; for example, "AQI=" gives "0102".
 */
using System;
using System.Text;

namespace Flex.AppBridge.Extensions;

public static class Helpers
{
    /// <summary>
    /// Convert.FromBase64String throws a FormatException on malformed Base64 input.
    /// </summary>
    public static string FromBase64StringToHex(this string base64String)
    {
        return BitConverter.ToString(Convert.FromBase64String(base64String)).Replace("-", "").ToLowerInvariant();
    }

    public static string FromStringToHex(this string input)
    {
        return BitConverter.ToString(Encoding.UTF8.GetBytes(input)).Replace("-", "").ToLowerInvariant();
    }
}
