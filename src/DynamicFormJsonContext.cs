using System.Text.Json.Serialization;

namespace Jalnovik.Blazor.DynamicForm;

[JsonSourceGenerationOptions(
    WriteIndented = false,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    )]
[JsonSerializable(typeof(DeleteLater))]
internal sealed partial class DynamicFormJsonContext : JsonSerializerContext { }
