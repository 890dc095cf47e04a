/*
 * Wraps System.Text.Json with one shared option set: serializing returns indented camel-case JSON,
 * and deserializing reports failure through a DeserializeResult instead of throwing.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Flex.Apps.Logging;

namespace Flex.Apps.Shared.Json;

public class Convert
{
    /// <summary>
    /// Property names match case-insensitively on read, so "AppName" and "appName" both bind;
    /// dictionary keys keep their casing because only the property naming policy is set.
    /// </summary>
    private static JsonSerializerOptions SerializerOptions { get; } = new JsonSerializerOptions
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,  // Use camel case for property names
        WriteIndented = true,                               // Format JSON output with indentation
        PropertyNameCaseInsensitive = true                  // Ignore case when deserializing property names
    };

    public static DeserializeResult<T> TryDeserializeObject<T>(string json) where T : class
    {
        var deserializeResult = new DeserializeResult<T>();
        if (string.IsNullOrEmpty(json))
        {
            deserializeResult.Success = false;
            deserializeResult.ErrorMessage = "Input json string is null or empty.";
            return deserializeResult;
        }
        try
        {
            // A JSON literal null deserializes to a null Result while Success stays true.
            deserializeResult.Result = JsonSerializer.Deserialize<T>(json, SerializerOptions);
        }
        catch (Exception ex)
        {
            Log.Write(Log.Level.Error, ex, "JsonConvert Error");
            deserializeResult.Success = false;
            deserializeResult.ErrorMessage = ex.Message;
        }
        return deserializeResult;
    }

    public static string SerializeObject<T>(T obj)
    {
        // A null object gives an empty string rather than the text null.
        if (obj == null)
        {
            return string.Empty;
        }
        return JsonSerializer.Serialize(obj, SerializerOptions);
    }
}
