using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalnovik.Blazor.DynamicForm;

/// <summary>
/// Dialog listing top-level form sections; picking one reports its key and closes the dialog.
/// </summary>
public class TreeDialog : ComponentBase
{
	[Parameter]
	public IEnumerable<object> Nodes { get; set; }

	[Inject]
	private ILogger<TreeDialog> Logger { get; set; }

	[Parameter]
	public string SelectedNodeKey { get; set; }

	[Parameter]
	public EventCallback<string> OnSelected { get; set; }

	[CascadingParameter]
	public IMudDialogInstance MudDialogInstance { get; set; }

	// Debug info reporting the number of nodes passed in.
	public string DebugNodeCount => this.Nodes == null ? "Nodes: null" : $"Nodes: {System.Linq.Enumerable.Count(this.Nodes)}";

	internal RenderFragment RenderListNode(FormNode node) => builder =>
	{
		if (node == null)
		{
			return;
		}

		// Only top-level entries (Level <= 1) are listed; deeper nodes are skipped.
		if (node.Level > 1)
		{
			return;
		}

		var seq = 0;

		// Render a MudListItem for the node
		builder.OpenComponent<MudBlazor.MudListItem<string>>(seq++);
		// Keyed by NodeKey so list items keep their identity when the list re-renders; duplicate
		// keys among siblings would clash.
		builder.SetKey(node.NodeKey);

		builder.AddAttribute(seq++, "Class", "px-6");
		builder.AddAttribute(seq++, nameof(MudBlazor.MudListItem<string>.OnClick), EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => this.Select(node.NodeKey)));

		// ChildContent: the title
		builder.AddAttribute(seq++, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, node.Title)));
		builder.CloseComponent();

		// Add divider after each list item
		builder.OpenComponent<MudBlazor.MudDivider>(seq++);
		builder.CloseComponent();

		// Recurse into children
		if (node.Children != null && node.Children.Count > 0)
		{
			foreach (var child in node.Children)
			{
				builder.AddContent(seq++, this.RenderListNode(child));
			}
		}
	};

	public async Task Select(string nodeKey)
	{
		await this.OnSelectedInternalAsync(nodeKey).ConfigureAwait(false);
	}

	protected async Task OnSelectedInternalAsync(string key)
	{
		// Always notify the caller first so diagnostics are visible even if closing fails. Resumes
		// on the renderer's dispatcher, which closing the dialog needs.
		await this.OnSelected.InvokeAsync(key).ConfigureAwait(true);

		try
		{
			if (this.MudDialogInstance is not null)
			{
				// Close the dialog and signal success with the selected key
				this.MudDialogInstance.Close(DialogResult.Ok(key));
			}
			else
			{
				this.Logger?.LogWarning("MudDialogInstance is null; cannot close dialog for key={Key}", key);
			}
		}
		catch (Exception ex)
		{
			this.Logger?.LogError(ex, "Error while closing MudDialogInstance for key={Key}", key);
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudBlazor.MudDialog>(0);
		builder.AddComponentParameter(1, "ContentClass", "pa-0 ma-0");
		builder.AddAttribute(2, "DialogContent", (RenderFragment)(dialogBuilder =>
		{
			dialogBuilder.OpenComponent<MudBlazor.MudList<string>>(3);
			dialogBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(listBuilder =>
			{
				if (this.Nodes != null)
				{
					// Entries that are not FormNode are silently skipped.
					var nodes = this.Nodes.OfType<FormNode>().ToList();
					foreach (var node in nodes)
					{
						listBuilder.AddContent(5, this.RenderListNode(node));
					}
				}
			}));
			dialogBuilder.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
