namespace Jalnovik.Blazor.DynamicForm;

/// <summary>
/// How a top-level group should be rendered.
/// </summary>
public enum GroupLayout
{
    /// <summary>No special grouping layout.</summary>
    None,

    /// <summary>Groups rendered with a sidebar title.</summary>
    Sidebar,

    /// <summary>Groups rendered as tabs.</summary>
    Tabs,

    /// <summary>Groups rendered as stepper steps.</summary>
    Stepper
}
