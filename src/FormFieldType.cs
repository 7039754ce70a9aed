/*
 * Lists the input kinds a generated field can take, including single-line and multi-line text,
 * numbers, dropdowns, email and checkboxes, with None as the zero default.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Jalnovik.Blazor.DynamicForm;

/// <summary>
/// The attribute makes System.Text.Json write these values as their member names, such as Textarea,
/// and read those names back.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<FormFieldType>))]
public enum FormFieldType
{
    [Display(Name="None", Description="Default value of an uninitialized enumeration to prevent an error.")]
    None,

    [Display(Name="Text", Description="Single-line text input used for short free-form text.")]
    Text,

    [Display(Name="Textarea", Description="Multi-line text input used for longer free-form text.")]
    Textarea,

    [Display(Name="Number", Description="Numeric input field supporting integer and decimal values.")]
    Number,

    [Display(Name="Select", Description="Dropdown/select input with predefined options.")]
    Select,

    [Display(Name="Email", Description="Email input field with standard email validation semantics.")]
    Email,

    [Display(Name="Checkbox", Description="Boolean toggle input representing true/false values.")]
    Checkbox
}
