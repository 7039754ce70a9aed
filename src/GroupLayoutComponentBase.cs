namespace Jalnovik.Blazor.DynamicForm;

using FormCraft;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;

/// <summary>
/// Base component for group layouts that consume a prepared root <see cref="FormNode"/>.
/// </summary>
internal abstract class GroupLayoutComponentBase : ComponentBase
{
    /// <summary>
    /// Index of the selected section within <see cref="OrderedSections"/>, or -1 when none is selected.
    /// </summary>
    protected int ActiveIndex
    {
        get
        {
            // With no sections or no key, nothing can be selected, so the lookup and cache are
            // skipped.
            if (OrderedSectionsInternal.Count == 0 || string.IsNullOrEmpty(SelectedNodeKey))
            {
                return -1;
            }

            // The cache is valid only while the key is unchanged; a new root clears
            // lastSelectedKey so the search runs again.
            if (string.Equals(this.lastSelectedKey, SelectedNodeKey, StringComparison.Ordinal))
            {
                return activeIndexCache;
            }

            // A linear ordinal (case-sensitive) search; the index found, or -1 on a miss, is
            // cached so later reads with the same key skip the scan.
            for (int i = 0; i < OrderedSectionsInternal.Count; i++)
            {
                FormNode? n = OrderedSectionsInternal[i];

                if (n != null && string.Equals(n.NodeKey, SelectedNodeKey, StringComparison.Ordinal))
                {
                    this.lastSelectedKey = SelectedNodeKey;
                    activeIndexCache = i;
                    return i;
                }
            }

            // A miss is cached as -1 too, so an unknown key is not searched on every read.
            this.lastSelectedKey = SelectedNodeKey;
            activeIndexCache = -1;
            return -1;
        }
        // Writes only the cache; lastSelectedKey must also be reset or a stale index could be
        // returned.
        private set => activeIndexCache = value;
    }

    private int activeIndexCache = -1;

    [Parameter]
    public Func<FormNode, RenderFragment> ContentRenderer { get; set; } = _ =>
        builder => { };

    private string? lastSelectedKey;
    private FormNode? lastRootNode;

    [Parameter]
    public FormNode? Node { get; set; } = null;

    [Parameter]
    public FormNode? RootNode { get; set; }

    [Parameter]
    public IEnumerable<FormNode> Nodes { get; set; } = [];

    /// <summary>
    /// Configuration options to be applied when rendering groups.
    /// </summary>
    [Parameter]
    public object? SharedConfiguration { get; set; }

    /// <summary>
    /// Whether to render a submit button for each displayed group.
    /// </summary>
    [Parameter]
    public bool ShowSubmitButton { get; set; }

    /// <summary>
    /// Submit button text.
    /// </summary>
    [Parameter]
    public string SubmitButtonText { get; set; } = string.Empty;

    /// <summary>
    /// Optional CSS class appended to submit buttons.
    /// </summary>
    [Parameter]
    public string SubmitButtonClass { get; set; } = string.Empty;

    /// <summary>
    /// The text to display when the form is submitting.
    /// </summary>
    [Parameter]
    public string SubmittingText { get; set; } = string.Empty;

    /// <summary>
    /// Indicates whether the form is currently submitting.
    /// </summary>
    [Parameter]
    public bool IsSubmitting { get; set; }

    /// <summary>
    /// The typography level to use for form headings.
    /// </summary>
    [Parameter]
    public Typo HeadingTypo { get; set; } = Typo.h3;

    /// <summary>
    /// The currently selected node key (owned by parent shell).
    /// </summary>
    [Parameter]
    public string SelectedNodeKey { get; set; } = null!;

    /// <summary>
    /// Event callback invoked when the selected node key changes in the layout.
    /// </summary>
    [Parameter]
    public EventCallback<string> SelectedNodeKeyChanged { get; set; }

    /// <summary>
    /// An optional render fragment to display additional content for a given node (for example: errors UI).
    /// The parameter receives the <see cref="FormNode"/> being rendered.
    /// </summary>
    [Parameter]
    public RenderFragment<FormNode>? NodeContent { get; set; }

    /// <summary>
    /// Callback to create an <c>OnValidSubmit</c> attribute given the submitted model type and runtime model instance.
    /// </summary>
    [Parameter]
    public Func<Type, FormNode, object>? CreateOnValidSubmitAttribute { get; set; }

    /// <summary>
    /// Callback to register/capture a component reference by a logical key.
    /// </summary>
    [Parameter]
    public Action<FormNode, object>? RegisterComponentReference { get; set; }

    /// <summary>
    /// Logger instance for diagnostics.
    /// </summary>
    [Inject]
    protected ILogger<GroupLayoutComponentBase>? Logger { get; set; } = null!;

    /// <summary>
    /// When root parameters change, recompute ordered cache and autopick first section if none is selected.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync()
            .ConfigureAwait(false);

        // The cache is rebuilt only when a different root instance arrives; changing sections
        // inside the same root object is not picked up.
        if (!ReferenceEquals(this.lastRootNode, RootNode))
        {
            this.lastRootNode = RootNode;
            // Sections are taken as given here, without the ordering done by
            // OrderTopLevelSections.
            OrderedSectionsInternal = RootNode == null
                ? []
                : (RootNode.TopLevelSections ?? []);
            this.lastSelectedKey = null;
            ActiveIndex = -1;
        }

        // Auto-selects the first section when the parent has no key, by asking the parent to set
        // it; the key arrives on a later parameter pass.
        if (OrderedSectionsInternal.Count > 0 && string.IsNullOrEmpty(SelectedNodeKey))
        {
            await SelectedNodeKeyChanged.InvokeAsync(OrderedSectionsInternal[0].NodeKey)
                .ConfigureAwait(false);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender)
            .ConfigureAwait(false);

        // On first render with a key already set, a second render is queued so content that
        // depends on the selection is drawn.
        if (firstRender && !string.IsNullOrEmpty(SelectedNodeKey))
        {
            await InvokeAsync(StateHasChanged)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Top-level sections of the current root node.
    /// </summary>
    private List<FormNode> OrderedSectionsInternal { get; set; } = [];

    /// <summary>
    /// Read-only view of the top-level sections of the current root node.
    /// </summary>
    protected IReadOnlyList<FormNode> OrderedSections => OrderedSectionsInternal;

    /// <summary>
    /// Selects the section node at the specified zero-based index.
    /// </summary>
    /// <param name="index">The index of the section to select. Must be within the range of available sections;
    /// otherwise, the selection is not changed.</param>
    protected async Task SelectIndexAsync(int index)
    {
        // Out-of-range indexes, including -1 from ActiveIndex, leave the selection unchanged.
        if (index < 0 || index >= OrderedSectionsInternal.Count)
        {
            return;
        }

        FormNode? node = OrderedSectionsInternal[index];

        if (node == null)
        {
            return;
        }

        await SelectedNodeKeyChanged.InvokeAsync(node.NodeKey)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Locate a node within the provided nodes by NodeKey (depth-first search, case-insensitive).
    /// Also matches each node's RootFieldsNode.
    /// Returns null when not found.
    /// </summary>
    protected static FormNode? FindNode(
        IEnumerable<FormNode>? nodes,
        string key)
    {
        // Null or blank keys never match, so GetSelectedNode then falls back to the first node.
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

            // Unlike ActiveIndex, this lookup ignores case; keys differing only in case resolve to
            // the first one met.
            if (string.Equals(n.NodeKey, key, StringComparison.OrdinalIgnoreCase))
            {
                return n;
            }

            // RootFieldsNode is checked before Children, so it wins over a deeper node with the
            // same key.
            if (n.RootFieldsNode != null
                && string.Equals(n.RootFieldsNode.NodeKey, key, StringComparison.OrdinalIgnoreCase))
            {
                return n.RootFieldsNode;
            }

            if (FindNode(n.Children, key) is { } found)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the currently selected <see cref="FormNode"/> or a fallback node when none is selected/found.
    /// </summary>
    /// <remarks>
    /// Resolution order:
    /// 1) Attempts a pre-order DFS lookup via <see cref="FindNode(IEnumerable{FormNode}, string)"/> using SelectedNodeKey.
    /// 2) Falls back to the first node in the Nodes collection.
    /// Returns null if nothing can be resolved.
    /// </remarks>
    protected FormNode? GetSelectedNode()
    {
        // Falls back to the first node when the key is stale or empty; null only when Nodes is
        // empty.
        return FindNode(Nodes, SelectedNodeKey) ?? Nodes?.FirstOrDefault();
    }

    /// <summary>
    /// Order top-level sections for presentation.
    /// Uses the root's <see cref="FormNode.TopLevelSections"/>, ordered by
    /// <see cref="FormNode.Order"/> then title (ordinal), with the primary "General" section kept first when
    /// present. Returns an empty list when the root has no sections.
    /// </summary>
    /// <param name="root">Root node.</param>
    public static List<FormNode> OrderTopLevelSections(FormNode root)
    {
        ArgumentNullException.ThrowIfNull(root);

        // A root with no sections yields an empty list.
        var sections = root.TopLevelSections ?? [];

        // Order by explicit Order then title (ordinal) for stability.
        var orderedSections = sections.OrderBy(s => s.Order)
            .ThenBy(s => s.Title, StringComparer.Ordinal)
            .ToList();

        // Always present the primary section first: the "General" (root fields) section when present,
        // otherwise the node titled "General".
        var rootFields = root.RootFieldsNode;

        // The root-fields section is matched by reference or by ordinal key, since the list may
        // hold a separate instance with the same key.
        var general = rootFields is null
            ? null
            : orderedSections.FirstOrDefault(s => ReferenceEquals(s, rootFields)
                    || string.Equals(s.NodeKey, rootFields.NodeKey, StringComparison.Ordinal));

        // Used only when no root-fields section was found; matches key or title "General" exactly,
        // case-sensitive.
        general ??= orderedSections.FirstOrDefault(s => string.Equals(s.NodeKey, "General", StringComparison.Ordinal)
                || string.Equals(s.Title, "General", StringComparison.Ordinal));

        if (general is not null)
        {
            // Moves the primary section to index 0 and keeps the relative order of the rest.
            _ = orderedSections.Remove(general);
            orderedSections.Insert(0, general);
        }

        return orderedSections;
    }

    /// <summary>
    /// Returns a flat ordered list from root → ... → node.
    /// </summary>
    /// <param name="node">Node to start from.</param>
    protected static List<FormNode> GetNodePath(FormNode node)
    {
        // Walking Parent links gives node → root; a stack reverses it to root → node.
        Stack<FormNode> stack = [];
        FormNode? cur = node;

        while (cur != null)
        {
            stack.Push(cur);
            cur = cur.Parent;
        }

        int n = stack.Count;
        List<FormNode> path = new(capacity: n);
        // SetCount sizes the list to n without adding items; every slot is then filled through the
        // span, so none stays null.
        CollectionsMarshal.SetCount(path, n);

        Span<FormNode> dst = CollectionsMarshal.AsSpan(path); // length == n
        int i = 0;

        // Stack enumeration yields the last pushed item first, i.e. the root, which gives
        // root-first order.
        foreach (FormNode pathNode in stack)
        {
            dst[i] = pathNode;
            i++;
        }

        return path; // root ... node, preallocated exactly
    }
}
