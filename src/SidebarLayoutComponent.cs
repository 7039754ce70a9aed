/*
 * Renders a two-column MudBlazor grid. The navigation column shows the root's ordered top-level
 * sections as a tree, or, on extra-small screens, a button that opens a full-screen tree dialog.
 * The content column renders the selected section through NestedFormRenderer. Every selection path
 * funnels into OnNodeSelectedAsync, which bumps a version counter and raises
 * SelectedNodeKeyChanged. The parent owns the key and passes it back in. The content pane resolves
 * the key again on each render, falls back to the first section when the key is stale, and renders
 * a keyed clone so each selection rebuilds the nested form.
 */
namespace Jalnovik.Blazor.DynamicForm;

using FormCraft.ForMudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Rendering-only Sidebar layout. Uses this.RootNode.TopLevelSections as the single source for sections.
/// </summary>
internal sealed class SidebarLayoutComponent : GroupLayoutComponentBase
{
    private int selectionVersion;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Hides the inherited Logger with `new`, so references inside this class resolve to this
    /// SidebarLayoutComponent-typed logger.
    /// </summary>
    [Inject]
    private new ILogger<SidebarLayoutComponent> Logger { get; set; } = null!;

    /// <summary>
    /// Shared handler for the tree, tree items and the mobile dialog. The lookup searches only
    /// OrderedSections and their descendants and is used only for logging, so an unknown key is
    /// still forwarded to the parent. Logging exceptions are swallowed so they cannot block a
    /// selection.
    /// </summary>
    private async Task OnNodeSelectedAsync(string key)
    {
        FormNode? selected = FindNodeByKey(OrderedSections, key);

        if (selected != null)
        {
            try
            {
                Logger.LogDebug("Sidebar selection: {Title}", selected?.Title);
            }
            catch
            {
                /* ignore logging errors */
            }
        }
        else
        {
            try
            {
                Logger.LogWarning("Sidebar selection key not found: {Key}", key);
            }
            catch
            {
                /* ignore logging errors */
            }
        }

        // Increment selection version so nested renderer subtree is replaced when selection changes.
        selectionVersion++;

        // EventCallback re-renders the receiving parent, which is expected to feed the key back as
        // SelectedNodeKey.
        await SelectedNodeKeyChanged.InvokeAsync(key)
            .ConfigureAwait(false);

        // Re-renders this component so the bumped selectionVersion reaches the content key even if
        // the parent passes no new parameters.
        await InvokeAsync(StateHasChanged)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The tree and dialog read OrderedSections, which the base class fills from
    /// RootNode.TopLevelSections in OnParametersSetAsync, so a null RootNode is rejected up front.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(RootNode, nameof(RootNode));

        int seq = 0;

        // Force a constant top margin class on the grid.
        builder.OpenComponent<MudGrid>(seq++);
        builder.AddAttribute(seq++, "Class", "mt-0");
        // Each fragment numbers its frames from a local counter incremented in a fixed order, so
        // every call site gets the same sequence number on every render, which Blazor's diff
        // depends on.
        builder.AddAttribute(seq++, "ChildContent", (RenderFragment)(grid =>
        {
            int gseq = 0;

            // Tree grid item - mobile dropdown + desktop vertical menu
            grid.OpenComponent<MudItem>(gseq++);
            // Widths pair with the content item below so each row adds up to 12: xxl and xl 2 +
            // 10, lg 3 + 9, md and sm 4 + 8, and xs 12 + 12, which stacks both columns.
            grid.AddAttribute(gseq++, "xxl", 2);
            grid.AddAttribute(gseq++, "xl", 2);
            grid.AddAttribute(gseq++, "lg", 3);
            grid.AddAttribute(gseq++, "md", 4);
            grid.AddAttribute(gseq++, "sm", 4);
            grid.AddAttribute(gseq++, "xs", 12);
            grid.AddAttribute(gseq++, "ChildContent", (RenderFragment)(nav =>
                {
                    // Desktop vertical menu (hidden on mobile)
                    nav.OpenComponent<MudHidden>(0);
                    // Hidden at Xs, while the dropdown below is hidden at SmAndUp, so the two
                    // navigation forms divide the screen widths between them.
                    nav.AddAttribute(1, "Breakpoint", Breakpoint.Xs);
                    nav.AddAttribute(2, "ChildContent", (RenderFragment)(hidden => { BuildSectionTree()(hidden); }));
                    nav.CloseComponent();

                    // Mobile dropdown (hidden on desktop)
                    nav.OpenComponent<MudHidden>(10);
                    nav.AddAttribute(11, "Breakpoint", Breakpoint.SmAndUp);
                    nav.AddAttribute(12, "ChildContent", (RenderFragment)(hidden =>
                    {
                        int hseq = 0;
                        hidden.OpenComponent<MudButton>(hseq++);
                        hidden.AddAttribute(hseq++, "Color", Color.Primary);
                        hidden.AddAttribute(hseq++, "Variant", Variant.Outlined);
                        hidden.AddAttribute(hseq++, "FullWidth", true);
                        // Opens TreeDialog full-screen with the ordered sections and the current
                        // key. Any exception from showing or awaiting the dialog, or from the
                        // selection itself, is swallowed and leaves the selection as it was.
                        hidden.AddAttribute(hseq++, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                        {
                            string? selectedKey = null;
                            try
                            {
                                DialogParameters parameters = new()
                                {
                                    { "Nodes", this.OrderedSections ?? Enumerable.Empty<FormNode>() },
                                    { "SelectedNodeKey", this.SelectedNodeKey }
                                };

                                var options = new DialogOptions { MaxWidth = MaxWidth.False, FullWidth = true, FullScreen = true, CloseButton = true, CloseOnEscapeKey = true };
                                // Both awaits resume on the renderer's dispatcher: the selection below
                                // re-renders components, which is refused from any other thread.
                                IDialogReference? dialogRef = await DialogService.ShowAsync(typeof(TreeDialog), "", parameters, options)
                                    .ConfigureAwait(true);
                                DialogResult result = await dialogRef.Result.ConfigureAwait(true);

                                // Cancelling, or a result whose Data is not a string, leaves
                                // selectedKey null, so nothing is selected.
                                if (!result.Canceled && result.Data is string key)
                                {
                                    selectedKey = key;
                                }

                                if (selectedKey != null)
                                {
                                    await OnNodeSelectedAsync(selectedKey)
                                        .ConfigureAwait(false);
                                }
                            }
                            catch
                            {
                                /* ignore dialog errors */
                            }
                        }));

                        // Display selected node title
                        FormNode? top = FindNodeByKey(this.OrderedSections, this.SelectedNodeKey);

                        // The label falls back to the first section's title when the key is blank
                        // or not found among the sections, matching the content pane's fallback.
                        if (top == null && this.OrderedSections?.Count > 0)
                        {
                            top = this.OrderedSections.FirstOrDefault();
                        }

                        // Captured once per render, and empty when there are no sections.
                        string title = top?.Title ?? string.Empty;
                        RenderFragment label = content =>
                        {
                            int lseq = 0;
                            content.OpenElement(lseq++, "span");
                            // The outer flex row pushes the dropdown icon to the right edge, while
                            // the inner span truncates long titles with an ellipsis instead of
                            // wrapping.
                            content.AddAttribute(lseq++, "style", "display:flex; justify-content:space-between; align-items:center; width:100%; text-transform:none;");
                            content.OpenElement(lseq++, "span");
                            content.AddAttribute(lseq++, "style", "text-align:left; overflow:hidden; text-overflow:ellipsis; white-space:nowrap;");
                            content.AddContent(lseq++, title);
                            content.CloseElement();
                            content.OpenComponent<MudIcon>(lseq++);
                            content.AddAttribute(lseq++, "Icon", Icons.Material.Filled.ArrowDropDown);
                            content.CloseComponent();
                            content.CloseElement();
                        };

                        hidden.AddAttribute(hseq++, "ChildContent", label);
                        hidden.CloseComponent();
                    }));
                    nav.CloseComponent();
                }));

            grid.CloseComponent();

            // Content area grid item
            grid.OpenComponent<MudItem>(gseq++);
            grid.AddAttribute(gseq++, "xxl", 10);
            grid.AddAttribute(gseq++, "xl", 10);
            grid.AddAttribute(gseq++, "lg", 9);
            grid.AddAttribute(gseq++, "md", 8);
            grid.AddAttribute(gseq++, "sm", 8);
            grid.AddAttribute(gseq++, "xs", 12);
            grid.AddAttribute(gseq++, "ChildContent", (RenderFragment)(content =>
            {
                // Render the selected node content (clone model to prevent EditContext resets).
                // If the selected key is stale, fall back to the first ordered section so we don't render an empty pane.
                string? selKey = this.SelectedNodeKey;
                // Looks up from RootNode, which also matches the root itself and its
                // RootFieldsNode, unlike the navigation lookups over OrderedSections.
                FormNode? selected = CloneNodeForRender(FindNodeByKey(this.RootNode, selKey));

                if (selected == null && this.OrderedSections != null && this.OrderedSections.Count > 0)
                {
                    selected = CloneNodeForRender(this.OrderedSections.FirstOrDefault());
                }

                // With no match and no sections, the content column renders empty.
                if (selected != null)
                {
                    try
                    {
                        Logger.LogDebug("Sidebar content selection: SelectedNodeKey={SelectedNodeKey}, Title={Title}", selKey, selected?.Title);
                    }
                    catch
                    {
                        /* ignore */
                    }

                    // Ensure a full subtree replacement when selection changes.
                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "class", "w-100");
                    // The div and the NestedFormRenderer carry the same key, for example
                    // "address:2". A change in either the node key or the version discards both
                    // and builds a new form.
                    content.SetKey($"{selected!.NodeKey}:{selectionVersion}");

                    // Create wrapped ctx/context exactly like the nested path
                    var ctx = new NestedFormRenderer.RenderContext(
                        sharedConfiguration: SharedConfiguration,
                        showSubmitButton: ShowSubmitButton,
                        submitButtonText: SubmitButtonText,
                        submitButtonClass: SubmitButtonClass,
                        submittingText: SubmittingText,
                        isSubmitting: IsSubmitting,
                        baseHeadingTypo: HeadingTypo,
                        baseLevel: selected!.Level,
                        createOnValidSubmitAttribute: CreateOnValidSubmitAttribute,
                        registerComponentReference: RegisterComponentReference,
                        injectedConfigurationProvider: SharedConfiguration as IFormConfigurationProvider,
                        logger: Logger,
                        "mb-8");

                    // The clone shares Model with the original node, because CloneNodeForRender
                    // copies the reference. This EditContext therefore wraps the live model, while
                    // NodeModelSnapshot below gets a separate copy.
                    EditContext? editContext = NestedFormRenderer.CreateEditContext(selected!.Model);
                    content.OpenComponent<NestedFormRenderer>(2);
                    // Force Blazor to replace subtree when selection changes.
                    content.SetKey($"{selected!.NodeKey}:{selectionVersion}");

                    content.AddAttribute(3, "Node", selected!);
                    content.AddAttribute(4, "Context", ctx);
                    // The copy is shallow: nested reference-typed properties stay shared with the
                    // live model.
                    content.AddAttribute(5, "NodeModelSnapshot", CloneModelForRender(selected!.Model));
                    content.AddAttribute(6, "EditContext", editContext);

                    content.CloseComponent();
                    content.CloseElement();
                }
            }));

            grid.CloseComponent();
        }));

        builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender)
            .ConfigureAwait(false);

        // Here a whitespace-only key also counts as no selection, whereas the base class's
        // OnParametersSetAsync check uses IsNullOrEmpty.
        if (firstRender)
        {
            // Ensure initial selection if none was chosen
            FormNode? first = this.OrderedSections?.FirstOrDefault();

            if (string.IsNullOrWhiteSpace(this.SelectedNodeKey) && first != null)
            {
                await SelectedNodeKeyChanged.InvokeAsync(first.NodeKey)
                    .ConfigureAwait(false);
            }

            await InvokeAsync(StateHasChanged)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Locate a node within the provided nodes by NodeKey (depth-first search, case-insensitive).
    /// Returns null when not found.
    /// </summary>
    private static FormNode? FindNodeByKey(IEnumerable<FormNode>? nodes, string key)
    {
        // Blank or whitespace keys never match. The walk is pre-order and depth-first, so when
        // keys collide case-insensitively, such as "Address" and "address", the first one in
        // section order wins.
        if (nodes is null || string.IsNullOrWhiteSpace(key))
        {
            return null;
        }

        foreach (FormNode? n in nodes)
        {
            if (n == null)
            {
                continue;
            }

            if (string.Equals(n.NodeKey, key, StringComparison.OrdinalIgnoreCase))
            {
                return n;
            }

            // A null Children list is handled by the null check at the top of the recursive call.
            if (FindNodeByKey(n.Children, key) is { } found)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Locate a node within the provided root by NodeKey (depth-first search, case-insensitive).
    /// Also accounts for the root's RootFieldsNode.
    /// Returns null when not found.
    /// </summary>
    private static FormNode? FindNodeByKey(FormNode? root, string key)
    {
        // Unlike the list overload, this checks the root itself and its RootFieldsNode before
        // descending. Only RootFieldsNode's own key is compared, not its children.
        if (root is null || string.IsNullOrWhiteSpace(key))
        {
            return null;
        }

        if (string.Equals(root.NodeKey, key, StringComparison.OrdinalIgnoreCase))
        {
            return root;
        }

        if (root.RootFieldsNode != null && string.Equals(root.RootFieldsNode.NodeKey, key, StringComparison.OrdinalIgnoreCase))
        {
            return root.RootFieldsNode;
        }

        // A null or empty Children list ends the search with null.
        return root.Children is { Count: > 0 }
            ? FindNodeByKey(root.Children, key)
            : null;
    }

    /// <summary>
    /// Builds the desktop navigation as a MudTreeView whose selected value is a section key, with
    /// every section and descendant rendered as a tree item by RenderTreeNode.
    /// </summary>
    private RenderFragment BuildSectionTree()
    {
        return treeBuilder =>
        {
            int seq = 0;
            treeBuilder.OpenComponent<MudTreeView<string>>(seq++);
            // Keying the tree by the selected key makes Blazor rebuild it whenever the selection
            // changes, so its internal state follows the parent's key. A null key maps to the
            // empty key.
            treeBuilder.SetKey(SelectedNodeKey ?? string.Empty);
            treeBuilder.AddAttribute(seq++, "ExpandOnDoubleClick", true);
            treeBuilder.AddAttribute(seq++, "SelectedValue", SelectedNodeKey);
            // Both this callback and each item's OnClick route to OnNodeSelectedAsync.
            treeBuilder.AddAttribute(seq++, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, async val =>
            {
                await OnNodeSelectedAsync(val)
                    .ConfigureAwait(false);
            }));

            treeBuilder.AddAttribute(seq++, "ChildContent", (RenderFragment)(tree =>
            {
                int tseq = 0;

                // The ref counter is shared across the recursive calls, so every item in this
                // fragment gets a distinct sequence number. Each nested ChildContent fragment
                // starts its own counter at zero.
                foreach (FormNode root in this.OrderedSections ?? Enumerable.Empty<FormNode>())
                {
                    RenderTreeNode(tree, root, ref tseq);
                }
            }));

            treeBuilder.CloseComponent();
        };
    }

    /// <summary>
    /// Recursively renders a <see cref="FormNode"/> as a node in the MudTreeView.
    /// </summary>
    private void RenderTreeNode(RenderTreeBuilder builder, FormNode node, ref int seq)
    {
        if (node is null)
        {
            return;
        }

        builder.OpenComponent<MudTreeViewItem<string>>(seq++);
        // Items are keyed by NodeKey, so NodeKey must be unique among siblings for Blazor's keyed
        // diff.
        builder.SetKey(node.NodeKey);
        builder.AddAttribute(seq++, "Value", node.NodeKey);
        builder.AddAttribute(seq++, "Text", node.Title);
        builder.AddAttribute(seq++, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async e =>
        {
            await OnNodeSelectedAsync(node!.NodeKey)
                .ConfigureAwait(false);
        }));

        if (node.Children != null && node.Children.Count > 0)
        {
            // Nodes with children always render expanded. Leaf nodes get neither Expanded nor
            // ChildContent.
            builder.AddAttribute(seq++, "Expanded", true);

            RenderFragment childContent = item =>
            {
                int iseq = 0;

                foreach (FormNode child in node.Children)
                {
                    RenderTreeNode(item, child, ref iseq);
                }
            };

            builder.AddAttribute(seq++, "ChildContent", childContent);
        }

        builder.CloseComponent();
    }

    /// <summary>
    /// Copies the node structure but not its data. Children are cloned recursively and re-parented
    /// to the clone, while Model, RootFieldsNode, TopLevelSections, FlattenedNodes and the top
    /// clone's Parent stay shared references. The result is detached from the original's Children
    /// list, but edits through its Model reach the original.
    /// </summary>
    private static FormNode? CloneNodeForRender(FormNode? node)
    {
        if (node == null)
        {
            return null;
        }

        FormNode clone = new(node.NodeKey, node.Title, node.Model, node.Level, node.Order)
        {
            Description = node.Description,
            HasFields = node.HasFields,
            HasChildren = node.HasChildren,
            IsRoot = node.IsRoot,
            IsRenderable = node.IsRenderable,
            RootFieldsNode = node.RootFieldsNode,
            TopLevelSections = node.TopLevelSections,
            FlattenedNodes = node.FlattenedNodes,
            Parent = node.Parent
        };

        if (node.Children != null && node.Children.Count > 0)
        {
            foreach (FormNode ch in node.Children)
            {
                FormNode? childClone = CloneNodeForRender(ch);

                if (childClone != null)
                {
                    // A parent walk from a cloned child reaches the clone first, then continues up
                    // the original's Parent chain.
                    childClone.Parent = clone;
                    clone.Children.Add(childClone);
                }
            }
        }

        return clone;
    }

    /// <summary>
    /// Makes a best-effort copy. Value types and strings are returned as they are, and ICloneable
    /// models are copied through Clone. Any other model gets a new instance from a public
    /// parameterless constructor, with every public property that can be read and written copied by
    /// reference.
    /// </summary>
    private static object? CloneModelForRender(object? model)
    {
        if (model == null)
        {
            return null;
        }

        Type t = model.GetType();

        if (t.IsValueType || t == typeof(string))
        {
            return model;
        }

        if (model is ICloneable cl)
        {
            return cl.Clone();
        }

        try
        {
            System.Reflection.ConstructorInfo? ctor = t.GetConstructor(Type.EmptyTypes);

            if (ctor != null)
            {
                object inst = ctor.Invoke(null);

                foreach (System.Reflection.PropertyInfo p in t.GetProperties().Where(p => p.CanRead && p.CanWrite))
                {
                    object? v = p.GetValue(model);
                    p.SetValue(inst, v);
                }

                return inst;
            }
        }
        catch
        {
            /* ignore cloning errors */
        }

        // Reached when there is no parameterless constructor, or when the constructor or a
        // property get or set threw, for example on an indexer. The original model is then
        // returned uncloned.
        return model;
    }
}
