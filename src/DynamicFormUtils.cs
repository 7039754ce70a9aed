/*
 * Parses JSON text into a DynamicFormSchema and returns null for blank input. It first tries the
 * source-generated context and, if that throws, parses again with reflection-based options. Both
 * passes ignore name case and accept enums as camel-case strings or integers.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalnovik.Blazor.DynamicForm;

internal record DeleteLater
{
    /// <summary>
    /// Guid.CreateVersion7 gives each new instance a time-ordered identifier.
    /// </summary>
    public Guid DeleteLaterId { get; set; } = Guid.CreateVersion7();
}

public static class DynamicFormUtils
{
    public static DynamicFormSchema? FromJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            var options = new JsonSerializerOptions(JsonSerializerDefaults.General)
            {
                PropertyNameCaseInsensitive = true,
                TypeInfoResolver = DynamicFormJsonContext.Default
            };

            options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true));

            return JsonSerializer.Deserialize<DynamicFormSchema>(json, options);
        }
        catch
        {
            // Any exception from the first pass lands here, but an exception thrown by this second
            // pass is not caught and reaches the caller.
            var options = new JsonSerializerOptions(JsonSerializerDefaults.General)
            {
                PropertyNameCaseInsensitive = true,
            };

            options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true));

            return JsonSerializer.Deserialize<DynamicFormSchema>(json, options);
        }
    }
}
