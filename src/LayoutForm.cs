/*
 * Renders a group of form nodes in one of three layouts: a sidebar tree beside a content pane, a
 * stepper, or a tab strip, and defines a node record with a title, key and optional children. All
 * three layouts get `Nodes`, `SelectedNodeKey`, `SelectedNodeKeyChanged` and `ContentRenderer`
 * from their shared base class. Each layout shows which node is selected from `SelectedNodeKey`,
 * and when the user picks a node it raises `SelectedNodeKeyChanged` with that node's key. The
 * layout then waits for the parent to pass the new key back before the selection changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalnovik.Blazor.DynamicForm
{
	/// <summary>
	/// Renders descendant subforms as a sidebar tree navigation.
	/// </summary>
	internal class SidebarForm : GroupLayoutComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			ArgumentNullException.ThrowIfNull(builder);

			int b = 0;
			builder.OpenComponent<MudGrid>(b++);
			// The two columns' widths add up to 12 at each breakpoint (2+10, 3+9, 4+8). At xs both
			// columns take 12, so the tree sits above the content.
			builder.AddAttribute(b++, nameof(MudGrid.ChildContent), (RenderFragment)(grid =>
			{
				// Nav column
				int g = 0;
				grid.OpenComponent<MudItem>(g++);
				grid.AddAttribute(g++, nameof(MudItem.xxl), 2);
				grid.AddAttribute(g++, nameof(MudItem.xl), 2);
				grid.AddAttribute(g++, nameof(MudItem.lg), 3);
				grid.AddAttribute(g++, nameof(MudItem.md), 4);
				grid.AddAttribute(g++, nameof(MudItem.sm), 4);
				grid.AddAttribute(g++, nameof(MudItem.xs), 12);
				grid.AddAttribute(g++, nameof(MudItem.ChildContent), (RenderFragment)(nav =>
				{
					int n = 0;
					nav.OpenComponent<MudTreeView<string>>(n++);
					nav.AddAttribute(n++, nameof(MudTreeView<string>.SelectionMode), SelectionMode.SingleSelection);
					nav.AddAttribute(n++, nameof(MudTreeView<string>.SelectedValue), SelectedNodeKey);
					// Selecting a tree item only forwards the key through the callback. The
					// highlighted item and the content pane change once the new `SelectedNodeKey`
					// comes back in.
					nav.AddAttribute(n++, nameof(MudTreeView<string>.SelectedValueChanged), EventCallback.Factory.Create<string>(this, async k =>
						await SelectedNodeKeyChanged.InvokeAsync(k).ConfigureAwait(false)));
					nav.AddAttribute(n++, nameof(MudTreeView<string>.ExpandOnDoubleClick), true);
					nav.AddAttribute(n++, nameof(MudTreeView<string>.AutoSelectParent), true);
					nav.AddAttribute(n++, nameof(MudTreeView<string>.Hover), true);
					nav.AddAttribute(n++, nameof(MudTreeView<string>.ChildContent), (RenderFragment)(tb =>
					{
						// Starts the recursion at the top-level nodes; nested items are written
						// inside their parent's child content.
						RenderNavTree(tb, Nodes);
					}));
					nav.CloseComponent();
				}));
				grid.CloseComponent();

				// Content column
				grid.OpenComponent<MudItem>(g++);
				grid.AddAttribute(g++, nameof(MudItem.xxl), 10);
				grid.AddAttribute(g++, nameof(MudItem.xl), 10);
				grid.AddAttribute(g++, nameof(MudItem.lg), 9);
				grid.AddAttribute(g++, nameof(MudItem.md), 8);
				grid.AddAttribute(g++, nameof(MudItem.sm), 8);
				grid.AddAttribute(g++, nameof(MudItem.xs), 12);
				// The content column keeps counting from `g` after the nav column, so the two
				// `MudItem` components get different sequence numbers.
				grid.AddAttribute(g++, nameof(MudItem.ChildContent), (RenderFragment)(content =>
				{
					var selectedNode = GetSelectedNode();
					// If no node is selected, the content pane is left empty rather than falling
					// back to a default node.
					if (selectedNode != null) content.AddContent(0, ContentRenderer(selectedNode));
				}));
				grid.CloseComponent();
			}));

			builder.CloseComponent();
		}

		/// <summary>
		/// Writes one tree item per node, with its value set to the node key, so a selection in the
		/// tree gives the key back. It calls itself for each node's children, so the tree can be
		/// any depth.
		/// </summary>
		internal static void RenderNavTree(RenderTreeBuilder rb, IEnumerable<FormNode> list)
		{
			if (list is null) return;

			// The counter goes up across loop turns, so sibling items and their attributes each
			// get their own sequence number in this fragment.
			int i = 0;
			foreach (FormNode n in list)
			{
				rb.OpenComponent<MudTreeViewItem<string>>(i++);
				rb.AddAttribute(i++, nameof(MudTreeViewItem<string>.Text), n.Title);
				rb.AddAttribute(i++, nameof(MudTreeViewItem<string>.Value), n.NodeKey);
				rb.AddAttribute(i++, nameof(MudTreeViewItem<string>.Expanded), true);
				// A null `Children` makes the comparison false, so leaf nodes get no child content
				// and show no expander.
				if (n.Children?.Count > 0)
					rb.AddAttribute(i++, nameof(MudTreeViewItem<string>.ChildContent), (RenderFragment)(cc => RenderNavTree(cc, n.Children)));
				rb.CloseComponent();
			}
		}
	}

	/// <summary>
	/// Renders descendant subforms as a MudStepper.
	/// </summary>
	internal class StepperForm : GroupLayoutComponentBase
	{
		/// <summary>
		/// Gives -1 only when `Nodes` is null. The key match ignores case: for keys "a", "b", "c"
		/// and a selected key "B", the result is 1. If no key matches, `FirstOrDefault` returns the
		/// default tuple, whose `i` is 0, so the first step is active.
		/// </summary>
		private int ActiveIndex =>
			Nodes == null
				? -1
				: Nodes.Select((n, i) => (n, i)).FirstOrDefault(p => string.Equals(p.n.NodeKey, SelectedNodeKey, StringComparison.OrdinalIgnoreCase)).i;

		private async Task OnIndexChangedAsync(int index)
		{
			if (index < 0) return;
			// An index past the end gives null from `ElementAtOrDefault`, so no change is raised.
			FormNode node = Nodes.ElementAtOrDefault(index);
			if (node != null)
				await SelectedNodeKeyChanged.InvokeAsync(node.NodeKey).ConfigureAwait(false);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			ArgumentNullException.ThrowIfNull(builder);

			int b = 0;
			builder.OpenComponent<MudStepper>(b++);
			builder.AddAttribute(b++, nameof(MudStepper.ActiveIndex), ActiveIndex);
			builder.AddAttribute(b++, nameof(MudStepper.ActiveIndexChanged), EventCallback.Factory.Create<int>(this, OnIndexChangedAsync));
			builder.AddAttribute(b++, nameof(MudStepper.ChildContent), (RenderFragment)(childBuilder =>
			{
				// Child content builds its own fragment, so the step sequence numbers start again
				// at 0 here.
				int b = 0;
				foreach (FormNode node in Nodes!)
				{
					childBuilder.OpenComponent<MudStep>(b++);
					childBuilder.AddAttribute(b++, nameof(MudStep.Title), node.Title);
					childBuilder.AddAttribute(b++, nameof(MudStep.ChildContent), ContentRenderer(node));
					childBuilder.CloseComponent();
				}
			}));
			builder.CloseComponent();
		}
	}

	/// <summary>
	/// Renders descendant subforms as a tab strip.
	/// </summary>
	internal class TabsForm : GroupLayoutComponentBase
	{
		/// <summary>
		/// Same lookup as the stepper: -1 for null `Nodes`, 0 when no key matches, and a
		/// case-insensitive key match otherwise.
		/// </summary>
		private int ActiveIndex =>
			Nodes == null
				? -1
				: Nodes.Select((n, i) => (n, i)).FirstOrDefault(p => string.Equals(p.n.NodeKey, SelectedNodeKey, StringComparison.OrdinalIgnoreCase)).i;

		private async Task OnIndexChangedAsync(int index)
		{
			if (index < 0) return;
			FormNode node = Nodes.ElementAtOrDefault(index);
			if (node != null)
				await SelectedNodeKeyChanged.InvokeAsync(node.NodeKey).ConfigureAwait(false);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			ArgumentNullException.ThrowIfNull(builder);

			int b = 0;
			builder.OpenComponent<MudTabs>(b++);
			builder.AddAttribute(b++, nameof(MudTabs.Border), true);
			// A tab click only raises the key through the callback. The active panel changes when
			// the parent sends back a new `SelectedNodeKey`, which changes the index computed
			// here.
			builder.AddAttribute(b++, nameof(MudTabs.ActivePanelIndex), ActiveIndex);
			builder.AddAttribute(b++, nameof(MudTabs.ActivePanelIndexChanged), EventCallback.Factory.Create<int>(this, OnIndexChangedAsync));
			builder.AddAttribute(b++, nameof(MudTabs.ChildContent), (RenderFragment)(childBuilder =>
			{
				int b = 0;
				foreach (FormNode node in Nodes!)
				{
					childBuilder.OpenComponent<MudTabPanel>(b++);
					childBuilder.AddAttribute(b++, nameof(MudTabPanel.Text), node.Title);
					childBuilder.AddAttribute(b++, nameof(MudTabPanel.ChildContent), ContentRenderer(node));
					childBuilder.CloseComponent();
				}
			}));
			builder.CloseComponent();
		}
	}

	/// <summary>
	/// Represents a selectable descendant for a group-layout form.
	/// </summary>
	internal sealed record NodeInfo
	{
		public string Title { get; init; }
		public string Key { get; init; }
		public string? Description { get; init; }
		public object? Instance { get; init; }
		public IReadOnlyList<NodeInfo>? Children { get; init; }
		public bool RenderAsLabel { get; init; }

		/// <summary>
		/// Title and key are required; the other values are optional. `Children` holds nested
		/// entries of the same type, so one instance can describe a whole tree.
		/// </summary>
		public NodeInfo(
			string title,
			string key,
			string? description = null,
			object? instance = null,
			IReadOnlyList<NodeInfo>? children = null,
			bool renderAsLabel = false
		)
		{
			Title = title;
			Key = key;
			Description = description;
			Instance = instance;
			Children = children;
			RenderAsLabel = renderAsLabel;
		}
	}
}
