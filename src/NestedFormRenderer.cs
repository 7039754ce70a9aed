using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using FormCraft;
using FormCraft.ForMudBlazor;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace Jalnovik.Blazor.DynamicForm
{
    // Expose renderer as a Blazor component so parent components can pass RenderContext values

internal sealed class NestedFormRenderer : ComponentBase
{
    /// <summary>
    /// The default context carries no configuration, hides the submit button and starts headings at
    /// h3.
    /// </summary>
    [Parameter] public RenderContext Context { get; set; } = new RenderContext(null, false, null, null, null, false, Typo.h3, 0);
    // Optional: allow passing a single FormNode and optional snapshot so the renderer can render it
    [Parameter] public FormNode? Node { get; set; }
    [Parameter] public object? NodeModelSnapshot { get; set; }

    // Optional EditContext produced by the consumer so nested FormCraft components can
    // render inside a controlled EditForm context. If provided, the renderer will open
    // a CascadingValue<EditContext> before rendering the node.
    [Parameter] public EditContext? EditContext { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        // With no node, nothing is rendered, not even the cascading wrapper.
        if (Node == null) return;

        var node = Node;
        // The context, and with it the shared configuration, is used as given; the snapshot only
        // feeds the EditContext below.
        var ctx = Context;
        // Create a local EditContext: prefer the consumer-provided EditContext, otherwise
        // create one for the node's runtime snapshot or model.
        var editContext = EditContext ?? CreateEditContext(NodeModelSnapshot ?? node.Model);

        // If an EditContext exists, wrap the node rendering with a CascadingValue so
        // nested components receive it.
        if (editContext is not null)
        {
            // Sequence numbers here are fixed literals so the diff algorithm sees the same frame
            // positions on every render.
            builder.OpenComponent<CascadingValue<EditContext>>(0);
            // Not fixed, so a new EditContext created on a later render is pushed to descendants
            // instead of being ignored.
            builder.AddAttribute(1, "IsFixed", false);
            builder.AddAttribute(2, "Value", editContext);
            // The subtree is rendered inside the cascading value's child content, so all nested
            // forms share one EditContext.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => RenderNodeWithChildren(content, node, ctx, 0)));
            builder.CloseComponent();
            return;
        }

        // Reached only when neither a consumer EditContext nor a model or snapshot exists to build
        // one from.
        RenderNodeWithChildren(builder, node, ctx, 0);
    }

    // Build a new EditContext from the node model.
    // Accept nullable model and return nullable EditContext to preserve semantics
    public static EditContext? CreateEditContext(object? model)
    {
        // Returning null lets the caller skip the cascading wrapper rather than construct an
        // EditContext over nothing.
        if (model == null)
        {
            return null;
        }

        // Use the framework-provided EditContext implementation.
        return new EditContext(model);
    }

    /// <summary>
    /// Entry point: renders the node tree starting at the given node.
    /// </summary>
    public static void RenderNode(RenderTreeBuilder builder, FormNode node, RenderContext ctx)
    {
        RenderNodeWithChildren(builder, node, ctx, 0);
    }

    /// <summary>
    /// Public wrapper that mainly exists to preserve the original signature and perform argument checks.
    /// </summary>
    public static void RenderNode(RenderTreeBuilder builder, FormNode node, ref int seq, RenderContext ctx)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(node);

        RenderNodeWithChildren(builder, node, ctx, 0);
    }

    /// <summary>
    /// Map heading depth to Typo for a node. Clamps at h6.
    /// </summary>
    private static Typo GetTypo(Typo baseHeadingTypo, int depth)
    {
        // Depth shifts down from the base heading: base h3 at depth 2 gives h5, and depth 5 clamps
        // to h6.
        var headings = new[] { Typo.h1, Typo.h2, Typo.h3, Typo.h4, Typo.h5, Typo.h6 };
        var startIndex = Array.IndexOf(headings, baseHeadingTypo);
        // A base Typo that is not a heading (body1, say) falls back to starting at h3.
        if (startIndex < 0) startIndex = 2; // fallback to h3
        // Negative depths are treated as 0, so a heading is never larger than the base.
        var idx = Math.Min(headings.Length - 1, startIndex + Math.Max(0, depth));
        return headings[idx];
    }

    /// <summary>
    /// Consistent conversion from FormNode.Level to visible rendering depth.
    /// </summary>
    private static int ComputeRenderDepth(FormNode node, int baseLevel) => node == null ? 0 : Math.Max(0, node.Level - baseLevel);

        /// <summary>
        /// Render a single node without recursing into its Children.
        /// Use this when a caller needs to place a node inside a different container
        /// (for example Sections) while still rendering its subtree separately.
        /// </summary>
    public static void RenderNodeOnly(RenderTreeBuilder builder, FormNode node, RenderContext ctx, int renderDepth)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(node);

        // A node with no fields and no children produces no output at all.
        if (!node.HasFields && (node.Children == null || node.Children.Count == 0))
        {
            return;
        }

        // Suppress header rendering for the synthetic root node so the root's heading
        // does not receive styling.
        var suppressHeaderForRoot = node.IsRoot;
        if (!suppressHeaderForRoot)
        {
            RenderNodeHeader(builder, node, ctx.baseHeadingTypo, renderDepth);
        }

        // Unlike RenderNodeWithChildren, a field-less node with children still gets its header
        // here but its children are left to the caller.
        if (!suppressHeaderForRoot && node.HasFields)
        {
            RenderNodeForm(builder, node, ctx.sharedConfiguration, ctx.showSubmitButton, ctx.submitButtonText, ctx.submitButtonClass, ctx.submittingText, ctx.isSubmitting, ctx.createOnValidSubmitAttribute, ctx.registerComponentReference, ctx.injectedConfigurationProvider, ctx.formContainerClass, ctx.logger);
        }
    }

        /// <summary>
        /// Render a node header (title/description) without rendering the
        /// node's form fields. Callers that need to reposition form fields can use this
        /// together with <see cref="RenderNodeForm"/> to control placement precisely.
        /// </summary>
        internal static void RenderNodeHeader(RenderTreeBuilder builder, FormNode node, Typo baseHeadingTypo, int renderDepth)
        {
            // Using a counter here for sequential attributes in THIS scope.
            var localSeq = 0;

            // Sequence numbers restart at 0 in each helper, so the same numbers repeat across
            // calls made on one builder.
            builder.OpenElement(localSeq++, "div");
            builder.AddAttribute(localSeq++, "class", "form-node mb-5");

            builder.OpenComponent<MudText>(localSeq++);
            builder.AddAttribute(localSeq++, "Typo", GetTypo(baseHeadingTypo, renderDepth));
            builder.AddAttribute(localSeq++, "Class", "form-node-title");
            builder.AddAttribute(localSeq++, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(0, node.Title);
            }));
            builder.CloseComponent();

            // The description block is emitted only when text is present, so sequence numbers
            // after it shift depending on whether a description exists.
            if (!string.IsNullOrEmpty(node.Description))
            {
                builder.OpenComponent<MudText>(localSeq++);
                builder.AddAttribute(localSeq++, "Typo", Typo.body1);
                builder.AddAttribute(localSeq++, "Class", "form-node-description");
                RenderFragment descContent = (RenderTreeBuilder content) => { content.AddContent(0, node.Description); };
                builder.AddAttribute(localSeq++, "ChildContent", descContent);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Render a node's form fields (FormCraft component) without the
        /// node header, preserving field configuration and behavior.
        /// </summary>
        private static void RenderNodeForm(
            RenderTreeBuilder builder,
            FormNode node,
            object? sharedConfiguration,
            bool showSubmitButton,
            string? submitButtonText,
            string? submitButtonClass,
            string? submittingText,
            bool isSubmitting,
            Func<Type, FormNode, object?>? createOnValidSubmitAttribute = null,
            Action<FormNode, object?>? registerComponentReference = null,
            IFormConfigurationProvider? injectedConfigurationProvider = null,
            string formContainerClass = "mb-8",
            ILogger? logger = null)
        {
            var localSeq = 0;

            // A node without a model has no type to build a form for, so nothing at all is
            // rendered for it, not even the container div.
            var modelType = node.Model?.GetType();
            if (modelType is null)
            {
                return;
            }

            object? config = null;
            // An injected provider wins over the shared configuration; the shared value is only
            // used as a provider when it implements IFormConfigurationProvider, otherwise no
            // lookup happens.
            var provider = injectedConfigurationProvider ?? (sharedConfiguration as IFormConfigurationProvider);
            if (provider is not null)
            {
                try
                {
                    config = provider.GetConfiguration(modelType);
                }
                catch (Exception ex)
                {
                    // Logging failures are swallowed so a faulty logger cannot stop the form from
                    // rendering; the same pattern guards every log call below.
                    try
                    {
                        logger?.LogWarning(ex, "Failed to resolve configuration for node {NodeKey} (type={ModelType})", node.NodeKey, modelType);
                    }
                    catch { }
                }
            }

            // This warning fires both when no provider exists and when the provider returned null
            // or threw, before the empty fallback is tried.
            if (config is null)
            {
                try { logger?.LogWarning("Config is NULL for {Type}", modelType); } catch {}
            }

            // If configuration is still null, synthesize an empty per-type configuration so FormCraftComponent can render
            if (config is null)
            {
                try
                {
                    // Builds FormBuilder<T>.Create().Build() by reflection because the model type
                    // is only known at run time; if Create or Build is absent or throws, config
                    // stays null and the component is still rendered with a null Configuration.
                    var gtype = typeof(FormCraft.FormBuilder<>).MakeGenericType(modelType);
                    var createMi = gtype.GetMethod("Create", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                    if (createMi != null)
                    {
                        var builderObj = createMi.Invoke(null, null);
                        if (builderObj != null)
                        {
                            var buildMi = builderObj.GetType().GetMethod("Build", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                            if (buildMi != null)
                            {
                                config = buildMi.Invoke(builderObj, null);
                                try { logger?.LogWarning("Configuration for node {NodeKey} (type={ModelType}) was null; using empty per-type configuration", node.NodeKey, modelType); } catch { }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    try { logger?.LogError(ex, "Failed to synthesize empty configuration for node {NodeKey} (type={ModelType})", node.NodeKey, modelType); } catch { }
                }
            }

            // FormCraftComponent<T> is closed over the runtime model type, so each node gets a
            // form typed to its own model rather than to object.
            var componentType = typeof(FormCraftComponent<>).MakeGenericType(modelType);

            builder.OpenElement(localSeq++, "div");
            builder.AddAttribute(localSeq++, "class", formContainerClass ?? "mb-8");
            builder.OpenComponent(localSeq++, componentType);
            // The key ties the FormCraft component instance to the node, so reordering siblings by
            // Order/Title moves the component and its state instead of reusing it for a different
            // node.
            builder.SetKey(node.NodeKey);
            builder.AddAttribute(localSeq++, "Configuration", config);
            builder.AddAttribute(localSeq++, "Model", node.Model);
            builder.AddAttribute(localSeq++, "ShowSubmitButton", showSubmitButton);
            // Optional text attributes are passed only when set, leaving the component's own
            // defaults in force otherwise.
            if (submitButtonClass != null) builder.AddAttribute(localSeq++, "SubmitButtonClass", submitButtonClass);
            if (submitButtonText != null) builder.AddAttribute(localSeq++, "SubmitButtonText", submitButtonText);
            if (submittingText != null) builder.AddAttribute(localSeq++, "SubmittingText", submittingText);
            builder.AddAttribute(localSeq++, "IsSubmitting", isSubmitting);

            // The callback factory receives the model type so it can produce a correctly typed
            // handler for the generic component.
            var onValid = createOnValidSubmitAttribute?.Invoke(modelType, node);
            if (onValid != null)
            {
                builder.AddAttribute(localSeq++, "OnValidSubmit", onValid);
            }

            if (registerComponentReference != null)
            {
                // The capture hands the created component instance to the caller along with its
                // node.
                builder.AddComponentReferenceCapture(localSeq++, inst => registerComponentReference(node, inst));
            }

            builder.CloseComponent();
            builder.CloseElement();
        }

    /// <summary>
    /// Render a node and then render each child recursively. The visible depth increases
    /// by one for children of nodes that were rendered with a header.
    /// </summary>
    public static void RenderNodeWithChildren(RenderTreeBuilder builder, FormNode node, RenderContext ctx, int visibleDepth)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(node);

        // Suppress header rendering for the synthetic root node to avoid the redundant
        // top-level heading.
        var suppressHeaderForRoot = node.IsRoot;
        // The root is skipped and so are empty leaf nodes; any other node gets a header even when
        // it has no fields.
        if (!suppressHeaderForRoot && (node.HasFields || (node.Children != null && node.Children.Count > 0)))
        {
            RenderNodeHeader(builder, node, ctx.baseHeadingTypo, visibleDepth);
        }

        if (!suppressHeaderForRoot && node.HasFields)
        {
            RenderNodeForm(builder, node, ctx.sharedConfiguration, ctx.showSubmitButton, ctx.submitButtonText, ctx.submitButtonClass, ctx.submittingText, ctx.isSubmitting, ctx.createOnValidSubmitAttribute, ctx.registerComponentReference, ctx.injectedConfigurationProvider, ctx.formContainerClass, ctx.logger);
        }

        // Children are sorted by Order, ties broken by Title using ordinal comparison, so sibling
        // order does not depend on culture or insertion order. A null Children list is a leaf.
        var ordered = (node.Children ?? [])
            .OrderBy(c => c.Order)
            .ThenBy(c => c.Title, StringComparer.Ordinal)
            .ToList();

        foreach (var child in ordered)
        {
            // Pass along the visible depth which increments only when a node is rendered with
            // a header/plate. Do not use node.Level here; Level reflects raw tree position.
            var childBase = visibleDepth;
            // Children of the suppressed root stay at the root's depth; under any headed node they
            // move one level down, e.g. root 0, section 0, subsection 1.
            if (!suppressHeaderForRoot && (node.HasFields || (node.Children != null && node.Children.Count > 0)))
            {
                // This node was rendered with a plate/header, so its direct children should
                // receive a visible base depth incremented by one.
                childBase = visibleDepth + 1;
            }

            RenderNodeWithChildren(builder, child, ctx, childBase);
        }
    }

    /// <summary>
    /// Render a subtree of nodes (n and its children recursively) using the canonical
    /// node renderer. This thin wrapper exists to provide a clearer, more descriptive
    /// layout renderer API without changing behavior.
    /// </summary>
    public static void RenderSubtree(RenderTreeBuilder builder, FormNode node, RenderContext ctx, int visibleDepth = 0)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(node);

        RenderNodeWithChildren(builder, node, ctx, visibleDepth);
    }

    /// <summary>
    /// Return a flattened, ordered enumeration of a node and its descendants.
    /// Order is preserved using Node.Order then Title similar to RenderNodeWithChildren.
    /// This helps callers enumerate the tree without needing to implement renderer internals.
    /// </summary>
    public static IEnumerable<FormNode> GetSubtree(FormNode node)
    {
        ArgumentNullException.ThrowIfNull(node);

        // Pre-order: the node comes before its descendants, and siblings follow the same Order
        // then Title sort used for rendering.
        yield return node;

        var orderedChildren = (node.Children ?? [])
            .OrderBy(c => c.Order)
            .ThenBy(c => c.Title, StringComparer.Ordinal)
            .ToList();

        foreach (var child in orderedChildren)
        {
            foreach (var desc in GetSubtree(child))
            {
                yield return desc;
            }
        }
    }

    /// <summary>
    /// Public layout renderer: "none" — render the root's fields node and each direct child as
    /// independent subtrees mounted at the same host level.
    /// </summary>
    public static void RenderNoneLayout(RenderTreeBuilder builder, FormNode root, RenderContext ctx)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(root);

        if (root is null) return;

        int childBase;

        if (root.HasFields)
        {
            // Compute child base using the same normalization approach as default rendering
            if (root.RootFieldsNode is not null)
            {
                // baseLevel is set on the context, but rendering here goes through RenderSubtree,
                // which always starts at visible depth 0, so every subtree gets the base heading.
                var rctxRoot = ctx with { baseLevel = root.RootFieldsNode.Level };
                RenderSubtree(builder, root.RootFieldsNode, rctxRoot);
            }

            int childLevel;
            if (root.RootFieldsNode is not null)
            {
                childLevel = root.RootFieldsNode.Level;
            }
            else if (root.Children is not null && root.Children.Count > 0)
            {
                // With no fields node, the base level is taken from the first child in the sorted
                // order.
                var firstChild = root.Children.OrderBy(c => c.Order).ThenBy(c => c.Title, StringComparer.Ordinal).First();
                childLevel = firstChild.Level;
            }
            else
            {
                childLevel = root.Level;
            }

            if (root.Children is not null)
            {
                var orderedChildren = root.Children
                    .OrderBy(c => c.Order)
                    .ThenBy(c => c.Title, StringComparer.Ordinal)
                    .ToList();

                foreach (var child in orderedChildren)
                {
                    // Each direct child becomes its own subtree starting at visible depth 0, so
                    // siblings all share the top heading size.
                    var rctxChild = ctx with { baseLevel = childLevel };
                    RenderSubtree(builder, child, rctxChild);
                }
            }
        }
        else
        {
            if (root.RootFieldsNode is not null)
            {
                childBase = root.RootFieldsNode.Level;

                var rctxRoot = ctx with { baseLevel = childBase };
                RenderSubtree(builder, root.RootFieldsNode, rctxRoot);
            }
            else if (root.Children is not null && root.Children.Count > 0)
            {
                var firstChild = root.Children.OrderBy(c => c.Order).ThenBy(c => c.Title, StringComparer.Ordinal).First();
                childBase = firstChild.Level;
            }
            else
            {
                childBase = root.Level;
            }

            if (root.Children is not null)
            {
                var orderedChildren = root.Children
                    .OrderBy(c => c.Order)
                    .ThenBy(c => c.Title, StringComparer.Ordinal)
                    .ToList();

                foreach (var child in orderedChildren)
                {
                    var rctxChild = ctx with { baseLevel = childBase };
                    RenderSubtree(builder, child, rctxChild);
                }
            }
        }
    }

    /// <summary>
    /// Render sections layout: renders the whole subtree of the root starting at visible depth 0.
    /// </summary>
    public static void RenderSections(RenderTreeBuilder builder, FormNode root, RenderContext ctx)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(root);

        // Renderer is responsible for choosing per-node rendering/styling.
        // Callers should prefer RenderSubtree or GetSubtree for new code.
        RenderSubtree(builder, root, ctx, visibleDepth: 0);
    }

    internal sealed record RenderContext(
        object? sharedConfiguration,
        bool showSubmitButton,
        string? submitButtonText,
        string? submitButtonClass,
        string? submittingText,
        bool isSubmitting,
        Typo baseHeadingTypo,
        int baseLevel,
        Func<Type, FormNode, object?>? createOnValidSubmitAttribute = null,
        Action<FormNode, object?>? registerComponentReference = null,
        IFormConfigurationProvider? injectedConfigurationProvider = null,
        Microsoft.Extensions.Logging.ILogger? logger = null,
        string formContainerClass = "mb-8");

    /// <summary>
    /// Orchestration helper: renders a whole tree using the existing public `RenderSubtree`.
    /// </summary>
    public static void RenderTree(RenderTreeBuilder builder, FormNode root, GroupLayout layout, object? sharedConfiguration, bool showSubmitButton, string? submitButtonText, string? submitButtonClass, string? submittingText, bool isSubmitting)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(root);

        // Headings start at h3 and baseLevel is 0; the layout argument does not alter which
        // renderer runs.
        var ctx = new RenderContext(sharedConfiguration, showSubmitButton, submitButtonText, submitButtonClass, submittingText, isSubmitting, Typo.h3, 0);
        RenderSubtree(builder, root, ctx, visibleDepth: 0);
    }
} // end NestedFormRenderer class

} // end namespace Jalnovik.Blazor.DynamicForm
