/*
 * Renders a model as nested form sections. Each parameter set resolves a configuration once,
 * rebuilds a FormNode tree from the model, applies title and description overrides to the
 * root-fields node, then reconciles which section is selected. BuildRenderTree either renders
 * subtrees directly through NestedFormRenderer (Layout None, or any value without its own branch)
 * or hands the tree to a Tabs, Stepper or Sidebar layout component. Selection state is split
 * across the SelectedNodeKey parameter, the currentSelectedNodeKey field and the selectionVersion
 * counter. Child submits and section picks come back through typed EventCallbacks built by
 * reflection and through HandleSelectedNodeKeyChangedAsync.
 */
using FormCraft;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalnovik.Blazor.DynamicForm;

using Microsoft.Extensions.Logging;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;

public class NestedFormCraftComponent<TModel> : ComponentBase
{
	/// <summary>
	/// Last fallback in the provider chain. Each component instance creates its own, so its
	/// per-type cache is not shared between instances.
	/// </summary>
	private readonly IFormConfigurationProvider defaultProvider = new DefaultFormConfigurationProvider();

	[Parameter]
	public TModel Model { get; set; }

	[Parameter]
	public int MaxDepth { get; set; } = 3;

	[Parameter]
	public GroupLayout Layout { get; set; } = GroupLayout.None;

	[Parameter]
	public string SelectedNodeKey { get; set; }

	/// <summary>
	/// Recomputed on every read: a valid parameter key wins, then a valid internal key, then the
	/// first ordered top-level section.
	/// </summary>
	protected string EffectiveSelectedNodeKey => ResolveEffectiveSelectedNodeKey();

	[Parameter]
	public IFormConfigurationProvider ConfigurationProvider { get; set; }

	/// <summary>
	/// Injected configuration provider resolved by DI (Blazor WebAssembly / DI host).
	/// </summary>
	[Inject]
	public IFormConfigurationProvider InjectedConfigurationProvider { get; set; }

	/// <summary>
	/// Optional direct configuration object.
	/// </summary>
	[Parameter]
	public object Configuration { get; set; }

	/// <summary>
	/// Optional top-level title for the implicit root-level fields section.
	/// </summary>
	[Parameter]
	public string TopLevelGroupTitle { get; set; }

	/// <summary>
	/// Optional top-level description for the implicit root-level fields section.
	/// </summary>
	[Parameter]
	public string TopLevelGroupDescription { get; set; }

	[Parameter]
	public EventCallback<string> SelectedNodeKeyChanged { get; set; }

    [Parameter] public bool ShowSubmitButton { get; set; } = false;
    [Parameter] public string SubmitButtonText { get; set; }
    [Parameter] public string SubmitButtonClass { get; set; }
    [Parameter] public string SubmittingText { get; set; }

	/// <summary>
	/// Invoked with the root model when a child form (FormCraftComponent) validates and submits.
	/// </summary>
	[Parameter]
	public EventCallback<TModel> OnValidSubmit { get; set; }
    /// <summary>
    /// Used without null checks in OnParametersSet and the selection handlers, so a logger must be
    /// injectable.
    /// </summary>
    [Inject] private Microsoft.Extensions.Logging.ILogger<NestedFormCraftComponent<TModel>> Logger { get; set; }

	[Parameter]
	public MudBlazor.Typo HeadingTypo { get; set; } = MudBlazor.Typo.h3;
	/// <summary>
	/// Replaced on every parameter set, so node objects from an earlier render are not the current
	/// tree.
	/// </summary>
	private FormNode rootNode;
	/// <summary>
	/// Compared by reference only. For a value-type TModel, ReferenceEquals boxes both sides into
	/// separate objects, so every parameter set counts as a model change.
	/// </summary>
	private TModel lastModel;

	/// <summary>
	/// Holds per-node child component references (e.g. FormCraftComponent instances).
	/// </summary>
	private readonly Dictionary<string, object> nodeComponentRefs = new(StringComparer.OrdinalIgnoreCase);

	// Track current selected node key internally. This mirrors the external `SelectedNodeKey` parameter
	// when provided and is updated when a nested child invokes SelectedNodeKeyChanged.
	private string currentSelectedNodeKey;

	/// <summary>
	/// Bumped on each accepted selection and folded into the wrapper key in RenderLayoutComponent,
	/// so node content is recreated rather than diffed.
	/// </summary>
	private int selectionVersion;

	/// <summary>
	/// The order matters: the tree must exist before UpdateSelectionState, because selection checks
	/// keys against the new rootNode.
	/// </summary>
	protected override void OnParametersSet()
	{
		// Resolve configuration for the root model at runtime if not provided explicitly.
		if (Configuration == null)
		{
			// Resolution runs only while Configuration is null; once a provider returns a value,
			// later parameter sets skip this block. Failures are logged and not rethrown.
			try
			{
				// The parameter wins over the injected provider, as in the render paths.
				var provider = ConfigurationProvider ?? InjectedConfigurationProvider ?? this.defaultProvider;
				if (provider != null)
				{
					var cfg = provider.GetConfiguration(typeof(TModel));
					if (cfg != null)
					{
						Configuration = cfg;
						this.Logger.LogInformation("Configuration resolved for {ModelType}", typeof(TModel));
					}
				}
			}
			catch (Exception ex)
			{
				this.Logger.LogError(ex, "Failed to resolve configuration for {ModelType}", typeof(TModel));
			}
		}
		this.BuildTreeAndApplyPresentationOverrides();
		// On the first call lastModel is default. With a null reference-type Model both sides are
		// null, so this gives false and the first-section default is not applied.
		var modelChanged = !ReferenceEquals(lastModel, Model);
		this.UpdateSelectionState(modelChanged);
		lastModel = Model;
	}

	private void BuildTreeAndApplyPresentationOverrides()
	{
		var builder = new NestedFormTreeBuilder();
		// A fresh builder each time; MaxDepth limits how deep the tree goes.
		this.rootNode = builder.Build(this.Model, typeof(TModel), this.MaxDepth);

		if (this.rootNode?.RootFieldsNode != null)
		{
			// Null or empty overrides leave the builder's title and description untouched.
			if (!string.IsNullOrEmpty(this.TopLevelGroupTitle))
			{
				this.rootNode.RootFieldsNode.Title = this.TopLevelGroupTitle;
			}

			if (!string.IsNullOrEmpty(this.TopLevelGroupDescription))
			{
				this.rootNode.RootFieldsNode.Description = this.TopLevelGroupDescription;
			}
		}
	}

	/// <summary>
	/// Example: if SelectedNodeKey is "Foo" and no node has that key, a warning is logged and the
	/// internal key is tried. If that is also empty or unknown, the first section from
	/// OrderTopLevelSections is used, and null if there are no sections.
	/// </summary>
	private string ResolveEffectiveSelectedNodeKey()
	{
		var orderedSections = this.rootNode == null ? new List<FormNode>() : GroupLayoutComponentBase.OrderTopLevelSections(this.rootNode);

		var candidateExternal = this.ResolveCandidateSelectedNodeKey(this.SelectedNodeKey);
		if (!string.IsNullOrEmpty(candidateExternal))
		{
			return candidateExternal;
		}

		var candidateInternal = this.ResolveCandidateSelectedNodeKey(this.currentSelectedNodeKey);
		if (!string.IsNullOrEmpty(candidateInternal))
		{
			return candidateInternal;
		}

		var first = orderedSections.FirstOrDefault();
		return first?.NodeKey;
	}

	/// <summary>
	/// Returns the caller's string, not the node's own key. Because matching ignores case,
	/// "address" is accepted for a node keyed "Address" and comes back lowercase.
	/// </summary>
	private string ResolveCandidateSelectedNodeKey(string key)
	{
		if (string.IsNullOrWhiteSpace(key))
		{
			return null;
		}

		var found = FindNodeByKey(this.rootNode, key);
		if (found != null)
		{
			return key;
		}

		// A failing logger must not break the render path that calls this.
		try
		{
			this.Logger.LogWarning("Ignoring invalid selected node key: {Key}", key);
		}
		catch
		{
		}

		return null;
	}

	/// <summary>
	/// Passes the root Model to OnValidSubmit, not the child's typed value. StateHasChanged then
	/// goes through InvokeAsync, because ConfigureAwait(false) may resume off the renderer's
	/// dispatcher.
	/// </summary>
	private async Task HandleChildValidSubmitAsync(FormNode node)
	{
		// Invoke the component's OnValidSubmit callback with the root model.
		if (this.OnValidSubmit.HasDelegate)
		{
			await this.OnValidSubmit.InvokeAsync(Model).ConfigureAwait(false);
		}
		// Ensure any state changes are applied on the component (thread)
		await InvokeAsync(StateHasChanged).ConfigureAwait(false);
	}

	private void RegisterNodeComponentRef(FormNode node, object instance)
	{
		// Nodes without a key cannot be stored, because the dictionary is keyed by NodeKey.
		if (node == null || string.IsNullOrEmpty(node.NodeKey))
		{
			return;
		}
 		this.nodeComponentRefs[node.NodeKey] = instance;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Before OnParametersSet has built a tree, or if the builder returned null, nothing is
		// rendered.
		if (this.rootNode == null)
		{
			return;
		}

		// Only the layout-component branches advance this counter.
		var seq = 0;

		if (this.Layout == GroupLayout.None)
		{

			// No layout: primitive delegate-based renderer (no FragmentFactories).
			var provider = this.ConfigurationProvider ?? this.InjectedConfigurationProvider ?? defaultProvider;

			// The None branch passes a null logger to the renderer, while RenderLayoutComponent
			// passes this.Logger.
			var sharedCtx = new NestedFormRenderer.RenderContext(
				sharedConfiguration: provider,
				showSubmitButton: this.ShowSubmitButton,
				submitButtonText: this.SubmitButtonText,
				submitButtonClass: this.SubmitButtonClass,
				submittingText: this.SubmittingText,
				isSubmitting: false,
				baseHeadingTypo: this.HeadingTypo,
				baseLevel: 0,
				createOnValidSubmitAttribute: (t, n) => this.CreateTypedOnValidSubmit(t, n),
				registerComponentReference: (n, inst) => this.RegisterNodeComponentRef(n, inst),
				injectedConfigurationProvider: this.InjectedConfigurationProvider,
				logger: null,
				"mb-8");

			// First render any flattened root-field groups. These are children of RootFieldsNode
			// and should be rendered as separate group panels at top-level.
			if (this.rootNode.RootFieldsNode != null)
			{
				// RenderContext supports with-expressions, so each subtree gets a copy that
				// differs only in baseLevel.
				var ctxForRoot = sharedCtx with { baseLevel = this.rootNode.RootFieldsNode.Level };
				NestedFormRenderer.RenderSubtree(builder, this.rootNode.RootFieldsNode, ctxForRoot, visibleDepth: 0);
			}

			// Then render the regular top-level groups as before.
			if (this.rootNode.Children != null)
			{
				// Ties on Order are broken by ordinal Title comparison, so equal orders give a
				// stable, case-sensitive sequence.
				var topSections = this.rootNode.Children.OrderBy(c => c.Order).ThenBy(c => c.Title, StringComparer.Ordinal).ToList();
				foreach (var node in topSections)
				{
					// When a root-fields node exists, every top-level section uses its level, so
					// both share one heading scale; otherwise each section uses its own Level.
					var ctx = sharedCtx with { baseLevel = this.rootNode.RootFieldsNode != null ? this.rootNode.RootFieldsNode.Level : node.Level };
					NestedFormRenderer.RenderSubtree(builder, node, ctx, visibleDepth: 0);
				}
			}

			return;
		}

		if (this.Layout == GroupLayout.Tabs)
		{
			this.RenderLayoutComponent(builder, typeof(TabsLayoutComponent), ref seq);
			return;
		}

		if (this.Layout == GroupLayout.Stepper)
		{
			this.RenderLayoutComponent(builder, typeof(StepperLayoutComponent), ref seq);
			return;
		}

		if (this.Layout == GroupLayout.Sidebar)
		{
			this.RenderLayoutComponent(builder, typeof(SidebarLayoutComponent), ref seq);
			return;
		}

        // Fallback: delegate-based renderer
		var prov = this.ConfigurationProvider ?? this.InjectedConfigurationProvider ?? defaultProvider;
		var ctxFallback = new NestedFormRenderer.RenderContext(
			sharedConfiguration: prov,
			showSubmitButton: this.ShowSubmitButton,
			submitButtonText: this.SubmitButtonText,
			submitButtonClass: this.SubmitButtonClass,
			submittingText: this.SubmittingText,
			isSubmitting: false,
			baseHeadingTypo: this.HeadingTypo,
			baseLevel: 0,
			createOnValidSubmitAttribute: (t, n) => this.CreateTypedOnValidSubmit(t, n),
			registerComponentReference: (n, inst) => this.RegisterNodeComponentRef(n, inst),
			injectedConfigurationProvider: this.InjectedConfigurationProvider,
            logger: null,
			"mb-8");

        NestedFormRenderer.RenderNoneLayout(builder, this.rootNode, ctxFallback);
	}

	/// <summary>
	/// Returns a boxed EventCallback&lt;T&gt; for the child form's model type, or null when the
	/// type or node is missing. Example: for Address it builds EventCallback&lt;Address&gt;, whose
	/// Address argument is dropped and which calls HandleChildValidSubmitAsync(node).
	/// </summary>
	private object CreateTypedOnValidSubmit(System.Type targetModelType, FormNode node)
	{
		if (targetModelType == null || node == null)
		{
			return null;
		}

		// Use reflection to create a typed EventCallback<TTarget> via EventCallback.Factory.Create<TTarget>(this, delegate)
		var generic = this.GetType().GetMethod(nameof(this.CreateTypedCallback), BindingFlags.NonPublic | BindingFlags.Instance);
		if (generic == null)
		{
			return null;
		}
		var m = generic.MakeGenericMethod(targetModelType);
		return m.Invoke(this, new object[] { node });
	}

	private object CreateTypedCallback<TNode>(FormNode node)
	{
		return EventCallback.Factory.Create<TNode>(this, _ => this.HandleChildValidSubmitAsync(node));
	}

	/// <summary>
	/// Depth-first and case-insensitive. A node's RootFieldsNode key is matched, but that node's
	/// own children are not searched.
	/// </summary>
	private static FormNode FindNodeByKey(FormNode root, string key)
	{
		if (root == null || string.IsNullOrWhiteSpace(key)) return null;
		if (string.Equals(root.NodeKey, key, StringComparison.OrdinalIgnoreCase)) return root;
		if (root.RootFieldsNode != null && string.Equals(root.RootFieldsNode.NodeKey, key, StringComparison.OrdinalIgnoreCase)) return root.RootFieldsNode;
		foreach (var child in root.Children)
		{
			var found = FindNodeByKey(child, key);
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>
	/// Empty or unknown keys are logged and dropped without notifying the parent. Otherwise the key
	/// is stored, the version bumped, the parent notified and a re-render queued on the dispatcher.
	/// </summary>
	private async Task HandleSelectedNodeKeyChangedAsync(string key)
	{
		// Forward the selection change to the optional external callback
		if (string.IsNullOrWhiteSpace(key))
		{
			this.Logger.LogWarning("Received empty SelectedNodeKey");
			return;
		}

		// validate the node exists
		var found = FindNodeByKey(this.rootNode, key);
		if (found == null)
		{
			this.Logger.LogWarning("Selected node key not found in tree: {Key}", key);
			return;
		}

		// persist in component state so an empty external selection doesn't remove user selection
		this.currentSelectedNodeKey = key;
		this.selectionVersion++;

		try { this.Logger.LogDebug("Selected node: {Title}", found.Title); } catch { }

		if (this.SelectedNodeKeyChanged.HasDelegate)
		{
			await this.SelectedNodeKeyChanged.InvokeAsync(key).ConfigureAwait(false);
		}

		// ensure re-render
		await InvokeAsync(StateHasChanged).ConfigureAwait(false);
	}

	/// <summary>
	/// On a model change, a valid parameter key is adopted, an unknown one clears the selection,
	/// and an empty one resets to the first section. Without a change, only a valid parameter key
	/// replaces the current selection, so a pick made inside the layout survives re-renders.
	/// </summary>
	private void UpdateSelectionState(bool modelChanged)
	{
		if (modelChanged)
		{
			if (!string.IsNullOrEmpty(this.SelectedNodeKey))
			{
				var found = FindNodeByKey(this.rootNode, this.SelectedNodeKey);
				if (found != null)
				{
					this.currentSelectedNodeKey = this.SelectedNodeKey;
				}
				else
				{
					this.Logger.LogWarning("Ignored external SelectedNodeKey because it was not found in the tree: {Key}", this.SelectedNodeKey);
					this.currentSelectedNodeKey = null;
				}
			}
			else
			{
				var orderedSections = this.rootNode == null ? new List<FormNode>() : GroupLayoutComponentBase.OrderTopLevelSections(this.rootNode);
				var first = orderedSections.FirstOrDefault();
				this.currentSelectedNodeKey = first?.NodeKey;
			}
		}
		else
		{
			if (!string.IsNullOrEmpty(this.SelectedNodeKey))
			{
				var found = FindNodeByKey(this.rootNode, this.SelectedNodeKey);
				if (found != null)
				{
					this.currentSelectedNodeKey = this.SelectedNodeKey;
				}
				else
				{
					this.Logger.LogWarning("Ignored external SelectedNodeKey on re-render because it was not found in the tree: {Key}", this.SelectedNodeKey);
				}
			}
		}
	}

	/// <summary>
	/// Passes tree, callbacks and selection to the layout component as parameters, plus a
	/// NodeContent fragment that renders any node through NestedFormRenderer.
	/// </summary>
	private void RenderLayoutComponent(RenderTreeBuilder builder, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type componentType, ref int seq)
	{
		var effectiveSelectedNodeKey = this.EffectiveSelectedNodeKey;
		this.Logger.LogDebug(
			"NestedFormCraftComponent selection state: SelectedNodeKey={SelectedNodeKey}, CurrentSelectedNodeKey={CurrentSelectedNodeKey}, EffectiveSelectedNodeKey={EffectiveSelectedNodeKey}",
			this.SelectedNodeKey,
			currentSelectedNodeKey,
			effectiveSelectedNodeKey);

		builder.OpenComponent(seq++, componentType);
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.RootNode), this.rootNode);
		// Unlike the RenderContext below, this attribute skips InjectedConfigurationProvider and
		// falls back straight to defaultProvider.
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.SharedConfiguration), this.ConfigurationProvider ?? defaultProvider);
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.ShowSubmitButton), this.ShowSubmitButton);
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.SubmitButtonText), this.SubmitButtonText);
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.SubmitButtonClass), this.SubmitButtonClass);
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.SubmittingText), this.SubmittingText);
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.IsSubmitting), false);
		// The casts give each lambda a concrete delegate type, matching the types of the layout's
		// parameters.
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.CreateOnValidSubmitAttribute), (System.Func<System.Type, FormNode, object>)((t, node) => this.CreateTypedOnValidSubmit(t, node)));
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.RegisterComponentReference), (System.Action<FormNode, object>)((node, inst) => RegisterNodeComponentRef(node, inst)));
		builder.AddAttribute(
			seq++,
			nameof(GroupLayoutComponentBase.SelectedNodeKey),
		effectiveSelectedNodeKey);
		// Section picks made in the layout are routed through HandleSelectedNodeKeyChangedAsync,
		// which validates them before storing.
		builder.AddAttribute<string>(seq++, nameof(GroupLayoutComponentBase.SelectedNodeKeyChanged), EventCallback.Factory.Create<string>(this, this.HandleSelectedNodeKeyChangedAsync));
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.HeadingTypo), this.HeadingTypo);
		var provider = this.ConfigurationProvider ?? this.InjectedConfigurationProvider ?? this.defaultProvider;
		var ctx = new NestedFormRenderer.RenderContext(
			sharedConfiguration: provider,
			showSubmitButton: this.ShowSubmitButton,
			submitButtonText: this.SubmitButtonText,
			submitButtonClass: this.SubmitButtonClass,
			submittingText: this.SubmittingText,
			isSubmitting: false,
			baseHeadingTypo: this.HeadingTypo,
			baseLevel: 0,
			createOnValidSubmitAttribute: (t, n) => this.CreateTypedOnValidSubmit(t, n),
			registerComponentReference: (n, inst) => this.RegisterNodeComponentRef(n, inst),
			injectedConfigurationProvider: this.InjectedConfigurationProvider,
			logger: this.Logger,
			"mb-8");

		// One fragment is shared by all nodes; a null node renders nothing.
		RenderFragment<FormNode> frag = (FormNode currentNode) => contentBuilder =>
		{
			if (currentNode == null)
			{
				return;
			}

			// The key goes on a wrapping element: the fragment's own builder has no frame that can
			// take one.
			contentBuilder.OpenElement(0, "div");
			try
			{
				// Example: with selection "Address" and version 2 the key is "Address::2". Each
				// new selection changes the version, so Blazor drops the old div subtree and
				// builds a new one. With no stored selection the node's own key is used.
				var seqKey = $"{this.currentSelectedNodeKey ?? currentNode.NodeKey}::{this.selectionVersion.ToString()}";
				contentBuilder.SetKey(seqKey);
			}
			catch
			{
			}
			NestedFormRenderer.RenderSubtree(contentBuilder, currentNode, ctx, visibleDepth: 0);
			contentBuilder.CloseElement();
		};
		builder.AddAttribute(seq++, nameof(GroupLayoutComponentBase.NodeContent), frag);
		builder.CloseComponent();
	}
}
