using System.Text.Json;
using System.Text.Json.Serialization;

namespace AdIntegration.Backend.Json;

/// <summary>
/// Reads a JSON boolean or a string into a string property, and writes the string.
/// </summary>
public sealed class LaxBooleanJsonConverter : JsonConverter<string>
{
    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.TokenType switch
        {
            JsonTokenType.True or JsonTokenType.False => reader.GetBoolean().ToString(),
            _ => reader.GetString() ?? ""
        };
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value);
    }
}
