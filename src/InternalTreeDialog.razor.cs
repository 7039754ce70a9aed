/*
 * Shows form nodes in a MudBlazor dialog as a flat list of clickable items, each followed by a
 * divider. Clicking an item first awaits OnSelected with the node's key, then closes the cascaded
 * dialog with that key as an OK result. Entries in Nodes that are not FormNode are ignored. Nodes
 * above level 1 are skipped along with all of their descendants.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;

namespace Jalnovik.Blazor.DynamicForm;

public class InternalTreeDialog : ComponentBase
{
    [Inject]
    private ILogger<InternalTreeDialog>? Logger { get; set; }

    [Parameter]
    public IEnumerable<object>? Nodes { get; set; }

    [Parameter]
    public string? SelectedNodeKey { get; set; }

    [Parameter]
    public EventCallback<string> OnSelected { get; set; }

    [CascadingParameter]
    public IMudDialogInstance? MudDialogInstance { get; set; }

    /// <summary>
    /// The method recurses through Children, nesting each child's fragment inside its parent's. For
    /// a level-0 root with a level-1 child and a level-2 grandchild, two items render and the
    /// grandchild returns at once.
    /// </summary>
    internal RenderFragment RenderListNode(FormNode node) => builder =>
    {
        if (node is null)
        {
            return;
        }

        if (node.Level > 1)
        {
            return; // skip nodes deeper than 1 in flattened view
        }

        var i = 0;
        builder.OpenComponent<MudListItem<string>>(i++);
        // Keying by NodeKey lets the diff match items across renders; Blazor throws when sibling
        // keys repeat.
        builder.SetKey(node.NodeKey);
        builder.AddAttribute(i++, "Class", "px-6");
        // The lambda captures this node, so each item reports its own key.
        builder.AddAttribute(i++, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => Select(node.NodeKey)));
        builder.AddAttribute(i++, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, node.Title)));
        builder.CloseComponent();

        builder.OpenComponent<MudDivider>(i++);
        builder.CloseComponent();

        // Recurse into children
        if (node.Children != null && node.Children.Count > 0)
        {
            foreach (var child in node.Children)
            {
                builder.AddContent(i++, RenderListNode(child));
            }
        }
    };

    public async Task Select(string nodeKey)
    {
        await OnSelectedInternalAsync(nodeKey).ConfigureAwait(false);
    }

    protected async Task OnSelectedInternalAsync(string key)
    {
        // The callback runs before the dialog closes, so a failing handler leaves the dialog open.
        // Resumes on the renderer's dispatcher, which closing the dialog needs.
        await OnSelected.InvokeAsync(key).ConfigureAwait(true);
        // Outside a dialog, a click still raises OnSelected but can only log a warning.
        if (MudDialogInstance is not null)
        {
            MudDialogInstance.Close(DialogResult.Ok(key));
        }
        else
        {
            Logger?.LogWarning("MudDialogInstance is null; cannot close dialog for key=" + key);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "ContentClass", "pa-0 ma-0");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<MudList<string>>(3);
            dialogBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(listBuilder =>
            {
                if (Nodes != null)
                {
                    // OfType also drops null entries, so RenderListNode's null check only matters
                    // for other callers.
                    var formNodes = Nodes.OfType<FormNode>().ToList();
                    foreach (var node in formNodes)
                    {
                        // Every top-level node uses sequence 5, and each node's fragment forms its
                        // own region in the tree.
                        listBuilder.AddContent(5, RenderListNode(node));
                    }
                }
            }));
            dialogBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
