/*
 * Wraps System.Text.Json with one option set shared by reading and writing the expansion config
 * files: comments are skipped, fields and case-insensitive names are accepted, enums are read and
 * written as strings, and read-only properties are ignored.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace XpExpansions.Information;

internal static class ExpJson
{
    private static readonly JsonSerializerOptions _setting;

    static ExpJson()
    {
        _setting = new()
        {
            ReadCommentHandling = JsonCommentHandling.Skip,
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
            IgnoreReadOnlyProperties = true
        };

        _setting.Converters.Add(
            new JsonStringEnumConverter()
        );
    }

    public static T? Deserialize<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, _setting);
    }

    public static string Serialize<T>(T value)
    {
        return JsonSerializer.Serialize(value, _setting);
    }
}
