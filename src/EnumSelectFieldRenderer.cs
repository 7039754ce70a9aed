/*
 * Supplies the form framework with a fragment that builds an EnumSelectFieldComponent and passes
 * the field context in as its Context parameter.
 */
using FormCraft;
using Microsoft.AspNetCore.Components;

namespace Jalnovik.Blazor.DynamicForm;

/// <summary>Dynamic-form custom field renderer for enum-backed select controls.</summary>
internal sealed class EnumSelectFieldRenderer<TValue> : CustomFieldRendererBase<TValue>
{
    /// <inheritdoc />
    public override RenderFragment Render(IFieldRenderContext context)
    {
        return builder =>
        {
            // TModel is not known here, so the component type is closed by reflection over the
            // model instance's runtime type.
            var modelType = context.Model.GetType();
            var componentType = typeof(EnumSelectFieldComponent<,>).MakeGenericType(modelType, typeof(TValue));
            builder.OpenComponent(0, componentType);
            builder.AddAttribute(1, "Context", context);
            builder.CloseComponent();
        };
    }
}
