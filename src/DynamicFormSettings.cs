/*
 * Flag options that switch optional parts of a generated form on or off; None is zero, so it means
 * no option is set.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalnovik.Blazor.DynamicForm;

/// <summary>
/// Each member owns its own bit, so ShowValidationSummary | ShowRequiredIndicator equals 3 and
/// HasFlag can test either one.
/// </summary>
[Flags]
public enum DynamicFormSettings
{
    [Display(Name="None", Description="Default value of an uninitialized enumeration to prevent an error.")]
    None = 0,

    [Display(Name="Show validation summary", Description="Display a validation summary for form-level errors.")]
    ShowValidationSummary = 0b001,

    [Display(Name="Show required indicator", Description="Show an indicator for required fields on the generated form.")]
    ShowRequiredIndicator = 0b010
}
