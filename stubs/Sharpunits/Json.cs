// Stand-in for the Sharpunits utility library: JSON through System.Text.Json.
using System.Text.Json;

namespace Sharpunits.Serialization;

public static class Json
{
    private static readonly JsonSerializerOptions _options = new() { WriteIndented = true };

    public static string Serialize<T>(T value) => JsonSerializer.Serialize(value, _options);

    /// <summary>
    /// Null when the text is not JSON of that shape.
    /// </summary>
    public static T? Deserialize<T>(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json, _options);
        }
        catch (JsonException)
        {
            return default;
        }
    }
}
