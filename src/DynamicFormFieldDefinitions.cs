using System.ComponentModel.DataAnnotations;

namespace Jalnovik.Blazor.DynamicForm;

/// <summary>
/// Serializable description of a form field.
/// </summary>
public sealed class DynamicFormField
{
    /// <summary>
    /// Gets or sets the unique name of the field used for binding and validation.
    /// </summary>
    public string Name { get; set; } = string.Empty; // must match property name in model

    /// <summary>
    /// Gets or sets the label displayed to the user.
    /// </summary>
    public string? Label { get; set; }

    /// <summary>
    /// Gets or sets an optional description displayed to the user.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the sort order of the field within its group.
    /// </summary>
    public int Order { get; set; } = 0;

    /// <summary>
    /// Gets or sets whether the field is required for form submission.
    /// </summary>
    public bool Required { get; set; } = false;

    /// <summary>
    /// Gets or sets the group name the field belongs to. If empty, the field is in the default group.
    /// </summary>
    public string GroupName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets an optional short name used when the label is too long to display effectively.
    /// </summary>
    public string ShortName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets an optional prompt or placeholder text displayed in the field.
    /// </summary>
    public string Prompt { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether the field should be automatically generated from the model.
    /// If true, the field will be included in the form even if not explicitly listed.
    /// </summary>
    public bool AutoGenerateField { get; set; } = false;

    /// <summary>
    /// Gets or sets whether a filter UI should be automatically generated for the field.
    /// If true, a filter input will be provided to allow users to filter data based on this field.
    /// </summary>
    public bool AutoGenerateFilter { get; set; } = false;


    /// <summary>
    /// Gets or sets the data type of the field value.
    /// </summary>
    public FormFieldType Type { get; set; } = FormFieldType.None;

    /// <summary>
    /// Gets or sets the options available for selection in option-based fields.
    /// </summary>
    public ICollection<FormOption> Options { get; set; } = new List<FormOption>();

    /// <summary>
    /// The accepted range is 1 to 200 inclusive, so values above 200 also fail, even though the
    /// message only names the lower bound. The default of 1 lies inside the range.
    /// </summary>
    [Range(1, 200, ErrorMessage = "TextAreaLines must be at least 1.")]
    public int TextAreaLines { get; set; } = 1;
}

/// <summary>
/// Represents a selectable option for option-based form fields (radio buttons, dropdowns, etc.).
/// </summary>
public sealed class FormOption
{
    /// <summary>
    /// Gets or sets the underlying value submitted with the form.
    /// </summary>
    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the display label presented to the user.
    /// </summary>
    public string Label { get; set; } = string.Empty;
}
/// <summary>
/// Describes a logical group of fields that should be displayed together on the form.
/// </summary>
public sealed class FieldGroupDefinition
{
    /// <summary>
    /// Gets or sets the type of group container to build.
    /// </summary>
    public FieldGroupType GroupType { get; set; }

    /// <summary>
    /// Gets or sets the label displayed above the group.
    /// </summary>
    public string GroupLabel { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the collection of field names that belong to this group.
    /// </summary>
    public ICollection<string> Fields { get; set; } = new List<string>();
}
