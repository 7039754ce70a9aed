/*
 * Renders a group node's sections either as a MudBlazor step wizard or as tabs, using members
 * inherited from GroupLayoutComponentBase. Both components read OrderedSections once, bind the
 * inherited ActiveIndex one-way, and route index changes back through SelectIndexAsync. Each
 * non-null section becomes a child component keyed by its NodeKey. Its body is either the caller's
 * NodeContent fragment or a NestedFormRenderer subtree rendered with a context built from the
 * inherited form parameters.
 */
namespace Jalnovik.Blazor.DynamicForm;

/// <summary>
/// Renders a group node as a step wizard. Each direct child group becomes a
/// step; the step fragment invokes the nested renderer to render its subtree.
/// </summary>
internal sealed class StepperLayoutComponent : GroupLayoutComponentBase
{
    /// <inheritdoc />
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Both guards run before any frame is opened, so a missing builder or RootNode throws
        // without emitting a half-built stepper.
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(RootNode);

        // Captured into a local so the fragments below, which run later when MudStepper renders
        // its child content, use this reference rather than re-reading the property.
        var sections = OrderedSections;
        var seq = 0;

        // ActiveIndex is bound one-way below; the EventCallback keeps our cached
        // index in sync when the user clicks a different step header.
        builder.OpenComponent<global::MudBlazor.MudStepper>(seq++);
        builder.AddAttribute(seq++, "ActiveIndex", ActiveIndex);
        builder.AddAttribute(seq++, "ActiveIndexChanged",
            Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, SelectIndexAsync));

        Microsoft.AspNetCore.Components.RenderFragment stepsContent = b =>
        {
            var s = 0;
            foreach (var step in sections)
            {
                // A null entry produces no step, so later sections move up a position; with
                // sections [A, null, C], C is the second step.
                if (step is null)
                {
                    continue;
                }

                b.OpenComponent<global::MudBlazor.MudStep>(s++);
                // Keying by NodeKey lets the diff match each step to its earlier instance when
                // sections are inserted or reordered, instead of matching by position.
                b.SetKey(step.NodeKey);
                b.AddAttribute(s++, "Title", step.Title);
                Microsoft.AspNetCore.Components.RenderFragment stepContent = innerBuilder =>
                {
                    // A caller-supplied NodeContent replaces the default rendering entirely, and
                    // the return keeps the nested renderer from also drawing the section.
                    if (NodeContent is not null)
                    {
                        NodeContent(step)(innerBuilder);
                        return;
                    }

                    // The context is rebuilt on every render of the step. baseLevel comes from the
                    // step's own Level so nested headings follow the section's depth. The provider
                    // is null when SharedConfiguration does not implement
                    // IFormConfigurationProvider.
                    NestedFormRenderer.RenderContext ctx = new(
                        sharedConfiguration: SharedConfiguration,
                        showSubmitButton: ShowSubmitButton,
                        submitButtonText: SubmitButtonText,
                        submitButtonClass: SubmitButtonClass,
                        submittingText: SubmittingText,
                        isSubmitting: IsSubmitting,
                        baseHeadingTypo: HeadingTypo,
                        baseLevel: step.Level,
                        createOnValidSubmitAttribute: CreateOnValidSubmitAttribute,
                        registerComponentReference: RegisterComponentReference,
                        injectedConfigurationProvider: SharedConfiguration as IFormConfigurationProvider,
                        logger: Logger,
                        formContainerClass: "mb-8");
                    NestedFormRenderer.RenderSubtree(innerBuilder, step, ctx, 0);
                };
                b.AddAttribute(s++, "ChildContent", stepContent);
                b.CloseComponent();
            }
        };

        // The stepper's ChildContent is the fragment that emits one MudStep per section.
        builder.AddAttribute(seq++, "ChildContent", stepsContent);
        builder.CloseComponent();
    }
}

/// <summary>
/// Renders a group node as MudTabs. Each direct child group becomes a panel
/// keyed by NodeKey so MudBlazor can reconcile rebinds.
/// </summary>
internal sealed class TabsLayoutComponent : GroupLayoutComponentBase
{
    /// <inheritdoc />
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        // As in the stepper, a null RootNode throws before MudTabs is opened.
        ArgumentNullException.ThrowIfNull(RootNode);

        var sections = OrderedSections;
        var seq = 0;

        builder.OpenComponent<global::MudBlazor.MudTabs>(seq++);
        builder.AddAttribute(seq++, "Border", true);
        // Binding and the change callback mirror the stepper, so switching tabs updates the
        // inherited index through SelectIndexAsync.
        builder.AddAttribute(seq++, "ActivePanelIndex", ActiveIndex);
        builder.AddAttribute(seq++, "ActivePanelIndexChanged",
            Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, SelectIndexAsync));

        Microsoft.AspNetCore.Components.RenderFragment panelsContent = b =>
        {
            var s = 0;
            foreach (var section in sections)
            {
                // Skipped null sections leave no panel, so panel indices count only the non-null
                // sections.
                if (section is null)
                {
                    continue;
                }

                b.OpenComponent<global::MudBlazor.MudTabPanel>(s++);
                // NodeKey keying keeps each panel's component state attached to its section across
                // rebinds.
                b.SetKey(section.NodeKey);
                b.AddAttribute(s++, "Text", section.Title);
                Microsoft.AspNetCore.Components.RenderFragment panelContent = innerBuilder =>
                {
                    // NodeContent, when set, replaces the nested form rendering for this panel.
                    if (NodeContent is not null)
                    {
                        NodeContent(section)(innerBuilder);
                        return;
                    }

                    // Same context as the stepper builds, with the panel's section supplying the
                    // base heading level.
                    NestedFormRenderer.RenderContext ctx = new(
                        sharedConfiguration: SharedConfiguration,
                        showSubmitButton: ShowSubmitButton,
                        submitButtonText: SubmitButtonText,
                        submitButtonClass: SubmitButtonClass,
                        submittingText: SubmittingText,
                        isSubmitting: IsSubmitting,
                        baseHeadingTypo: HeadingTypo,
                        baseLevel: section.Level,
                        createOnValidSubmitAttribute: CreateOnValidSubmitAttribute,
                        registerComponentReference: RegisterComponentReference,
                        injectedConfigurationProvider: SharedConfiguration as IFormConfigurationProvider,
                        logger: Logger,
                        formContainerClass: "mb-8");
                    NestedFormRenderer.RenderSubtree(innerBuilder, section, ctx, 0);
                };
                b.AddAttribute(s++, "ChildContent", panelContent);
                b.CloseComponent();
            }
        };

        builder.AddAttribute(seq++, "ChildContent", panelsContent);
        builder.CloseComponent();
    }
}
