/*
 * Renders the whole prepared root node at once, with no section navigation, through the nested
 * form renderer's none layout. The render context is built from the inherited parameters with
 * heading level 0, no submit-attribute or reference-registration callbacks, no configuration
 * provider or logger, and an extra "mb-8" argument.
 */
namespace Jalnovik.Blazor.DynamicForm;

using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

/// <summary>
/// Rendering-only None layout. Assumes filtering is already applied via RootNode.
/// Renders the root through the nested form renderer's none layout.
/// </summary>
internal sealed class NoneLayoutComponent : GroupLayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        // RootNode is required, so a null root throws ArgumentNullException during rendering
        // instead of producing an empty form.
        ArgumentNullException.ThrowIfNull(RootNode, nameof(RootNode));

        var ctx = new NestedFormRenderer.RenderContext(
            sharedConfiguration: SharedConfiguration,
            showSubmitButton: ShowSubmitButton,
            submitButtonText: SubmitButtonText,
            submitButtonClass: SubmitButtonClass,
            submittingText: SubmittingText,
            isSubmitting: IsSubmitting,
            baseHeadingTypo: HeadingTypo,
            baseLevel: 0,
            createOnValidSubmitAttribute: null,
            registerComponentReference: null,
            injectedConfigurationProvider: null,
            logger: null,
            "mb-8");

        NestedFormRenderer.RenderNoneLayout(builder, RootNode!, ctx);
    }
}
