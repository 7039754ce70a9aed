/*
 * Chooses how generated fields are grouped: tabbed sections or sequential wizard steps, with None
 * as the zero default.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalnovik.Blazor.DynamicForm;

public enum FieldGroupType
{
    [Display(Name="None", Description="Default value of an uninitialized enumeration to prevent an error.")]
    None,

    [Display(Name="Tabs", Description="Render fields grouped into tabbed sections.")]
    Tabs,

    [Display(Name="Steps", Description="Render fields grouped into sequential steps (wizard-style).")]
    Steps
}
