using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using FormCraft;
using FormCraft.ForMudBlazor;
using MudBlazor;

namespace Jalnovik.Blazor.DynamicForm
{
    /// <summary>
    /// A FormCraftComponent variant that accepts a top-level model type whose complex
    /// sub-properties are marked with DisplayAttribute. Each such sub-property is treated as a
    /// selectable node in a sidebar tree. The model's own simple fields are shown under a
    /// top-level group.
    /// </summary>
    /// <typeparam name="TModel">The type of the form model.</typeparam>
    public class ContinuousFormCraftComponent2<TModel> : FormCraftComponent<TModel> where TModel : new()
    {
        /// <summary>
        /// Gets or sets the title used for the top-level group of the model root.
        /// Default is "General".
        /// </summary>
        [Parameter] public string TopLevelGroupTitle { get; set; } = "General";

        /// <summary>
        /// Gets or sets the description shown for the top-level group (if any).
        /// </summary>
        [Parameter] public string TopLevelGroupDescription { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the description shown for group/node descriptions.
        /// </summary>
        [Parameter] public string DefaultSectionDescription { get; set; } = string.Empty;

        /// <summary>
        /// Typo passed to headings rendered in the right-hand pane.
        /// </summary>
        [Parameter] public Typo HeadingTypo { get; set; } = Typo.h3;

        /// <summary>
        /// Maximum depth level for navigating nested ViewModel structures.
        /// Default is 2 (top-level properties and immediate sub-properties).
        /// </summary>
        [Parameter] public int DepthLevel { get; set; } = 2;

        /// <summary>
        /// When true the sidebar tree is hidden and only the currently selected section is shown.
        /// </summary>
        [Parameter] public bool DisabledSidebar { get; set; } = false;

        /// <summary>
        /// Controls how FormCraft should lay out each group. Defaults to <see cref="GroupLayout.None"/>.
        /// </summary>
        [Parameter] public GroupLayout GroupLayout { get; set; } = GroupLayout.None;

        // Rendering nodes for the sidebar (flattened tree with parents)
        private List<NodeInfo> Nodes { get; } = new();
        private RenderFragment NodesFragment { get; set; } = null;

        /// <summary>
        /// Currently selected node key (Guid string). Sidebar binds to this.
        /// When it changes we notify right-hand side to show the corresponding child form.
        /// </summary>
        private string SelectedNodeKey { get => _selectedNodeKey; set { if (!string.Equals(_selectedNodeKey, value, StringComparison.OrdinalIgnoreCase)) { _selectedNodeKey = value; OnSelectedKeyChangedAsync(value); } } }

        /// <summary>
        /// Nodes must be built before the synthetic root node is inserted at index 0, and
        /// SelectedNodeKey is assigned last because its setter calls StateHasChanged, which needs
        /// NodesFragment to exist already.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            var type = typeof(TModel);

            // Determine whether there are any sub nodes.
            TModel rootInstance = Model;
            // The bound Model is walked, so each node's Instance is that model's own section
            // object, and edits made in a section's form reach the Model.
            BuildNodes(type, rootInstance, Nodes, DepthLevel);

            // Collect the displayed simple (non-complex) top-level properties.
            var topLevelPropsAll = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => !p.PropertyType.IsClass || p.PropertyType == typeof(string))
                .Where(p => p.GetCustomAttribute<DisplayAttribute>() is { } display && display.GetAutoGenerateField() != false)
                .ToList();

            // If the model root has displayed fields, insert a synthetic top-level group for it.
            if (topLevelPropsAll.Count > 0)
            {
                // The root node has a null Instance, so the right pane renders the full TModel
                // form for it. Its key is a new Guid on every initialization, so a selection does
                // not survive a re-created component.
                Nodes.Insert(0, new NodeInfo(TopLevelGroupTitle, Guid.NewGuid().ToString(), TopLevelGroupDescription, null, null, false));
            }

            // Build sidebar fragment including parents
            NodesFragment = BuildFragment(Nodes);

            // Select the first top-level node if present so the right-hand pane shows it by default.
            if (Nodes.Count > 0)
            {
                // With no displayed fields and no nodes, SelectedNodeKey stays null and the right
                // pane falls back to the "Form" heading and a TModel form.
                SelectedNodeKey = Nodes[0].Key;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            ArgumentNullException.ThrowIfNull(builder);
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "Spacing", 3);
            builder.AddAttribute(2, "Class", "mt-3");
            builder.AddAttribute(3, "ChildContent",
                (RenderFragment)([RequiresDynamicCode("Calls RightColumn(RenderTreeBuilder)")] (grid) =>
                {
                    grid.OpenComponent<MudItem>(0);
                    grid.AddAttribute(1, "xxl", 2);
                    grid.AddAttribute(2, "xl", 2);
                    grid.AddAttribute(3, "lg", 3);
                    grid.AddAttribute(4, "md", 4);
                    grid.AddAttribute(5, "sm", 4);
                    grid.AddAttribute(6, "xs", 12);
                    RenderFragment nav = item =>
                    {
                        item.OpenComponent<MudTreeView<string>>(0);
                        item.AddAttribute(1, "SelectionMode", SelectionMode.SingleSelection);
                        item.AddAttribute(2, "SelectedValue", SelectedNodeKey);
                        item.AddAttribute(3, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, v => SelectedNodeKey = v));
                        item.AddAttribute(4, "ExpandOnDoubleClick", true);
                        item.AddAttribute(5, "AutoSelectParent", true);
                        item.AddAttribute(6, "Hover", true);
                        item.AddAttribute(7, "ChildContent", NodesFragment);
                        item.CloseComponent();
                    };
                    grid.AddAttribute(7, "ChildContent", nav);
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(8);
                    grid.AddAttribute(9, "xxl", 10);
                    grid.AddAttribute(10, "xl", 10);
                    grid.AddAttribute(11, "lg", 9);
                    grid.AddAttribute(12, "md", 8);
                    grid.AddAttribute(13, "sm", 8);
                    grid.AddAttribute(14, "xs", 12);
                    grid.AddAttribute(15, "ChildContent",
                        (RenderFragment)([RequiresDynamicCode("Calls System.Type.MakeGenericType(params Type[])")] (item) =>
                        {
                            // A key that no longer matches any node falls back to the first node,
                            // so the pane never renders without a selection while Nodes is
                            // non-empty.
                            var selected = FindNodeByKey(SelectedNodeKey) ?? Nodes.FirstOrDefault();

                            // Heading - use rich markup for large typography
                            item.OpenComponent<MudText>(0);
                            item.AddAttribute(1, "Typo", HeadingTypo);
                            var heading = selected?.Title ?? "Form";
                            item.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, heading)));
                            item.CloseComponent();

                            // Description - use standard typography for secondary text
                            item.OpenComponent<MudText>(3);
                            item.AddAttribute(4, "Typo", Typo.body1);
                            item.AddAttribute(5, "Class", "mb-5");
                            string desc;
                            // The root node is recognised by title. A nested section whose Display
                            // name equals TopLevelGroupTitle takes this branch too, but both
                            // branches read selected.Description first, so only the fallback text
                            // differs.
                            if (selected != null && string.Equals(selected.Title, TopLevelGroupTitle, StringComparison.Ordinal))
                            {
                                // For model root always prefer explicit group description attribute (default empty)
                                desc = (selected.Description ?? TopLevelGroupDescription);
                            }
                            else
                            {
                                // For leaf/complex nodes, prefer existing node description; fall back to group description
                                desc = (selected?.Description ?? DefaultSectionDescription);
                            }
                            item.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(0, desc)));
                        item.CloseComponent();

                        // FormCraftComponent for the currently selected model instance
                        var instanceType = selected?.Instance?.GetType() ?? typeof(TModel);
                        // A null Instance, as on the root node, resolves to TModel. The
                        // whole-model form then gets every parameter of this component, including
                        // Configuration and callbacks, while nested forms get only submit
                        // settings.
                        if (instanceType == typeof(TModel))
                        {
                            var specificComponent = typeof(FormCraftComponent<>).MakeGenericType(typeof(TModel));

                            item.OpenComponent(7, specificComponent);
                            item.AddAttribute(8, "AfterForm", AfterForm);
                            item.AddAttribute(9, "BeforeForm", BeforeForm);
                            item.AddAttribute(10, "Configuration", Configuration);
                            item.AddAttribute(11, "IsSubmitting", IsSubmitting);
                            item.AddAttribute(12, "Model", Model);
                            item.AddAttribute(13, "OnEditContextCreated", OnEditContextCreated);
                            item.AddAttribute(14, "OnFieldChanged", OnFieldChanged);
                            item.AddAttribute(15, "OnValidSubmit", OnValidSubmit);
                            item.AddAttribute(16, "ShowSubmitButton", ShowSubmitButton);
                            item.AddAttribute(17, "SubmitButtonClass", SubmitButtonClass);
                            item.AddAttribute(18, "SubmitButtonText", SubmitButtonText);
                            item.AddAttribute(19, "SubmittingText", SubmittingText);
                            item.CloseComponent();
                        }
                        else
                        {
                            // Build a FormConfiguration for the node instance type using FormBuilder<T>.AddFieldsFromAttributesAndDisplayAttribute
                            object configObj = null;
                            // The builder is found by name across loaded assemblies and invoked
                            // through reflection, because instanceType is known only at run time.
                            try
                            {
                                var builderType = AppDomain.CurrentDomain.GetAssemblies()
                                    .Select(a => a.GetType("FormCraft.FormBuilder`1"))
                                    .FirstOrDefault(t => t != null);

                                object builderInstance = null;
                                if (builderType != null)
                                {
                                    var genericBuilder = builderType.MakeGenericType(instanceType);
                                    var createMethod = genericBuilder.GetMethod("Create", BindingFlags.Public | BindingFlags.Static);
                                    builderInstance = createMethod?.Invoke(null, null);
                                }

                                if (builderInstance != null)
                                {
                                    var extType = typeof(AttributeFormBuilderExtensions);
                                    var extMethod = extType.GetMethod("AddFieldsFromAttributesAndDisplayAttribute", BindingFlags.Public | BindingFlags.Static);
                                    var generic = extMethod?.MakeGenericMethod(instanceType);
                                    var builderWithNode = generic?.Invoke(null, [builderInstance]);

                                    var buildMethod = builderWithNode?.GetType().GetMethod("Build", BindingFlags.Public | BindingFlags.Instance);
                                    configObj = buildMethod?.Invoke(builderWithNode, null);
                                }
                            }
                            catch
                            {
                                // Any reflection failure leaves the nested form without a
                                // Configuration parameter rather than failing the render.
                                configObj = null;
                            }

                            // Render FormCraftComponent for the nested model instance
                            var specificComponent = typeof(FormCraftComponent<>).MakeGenericType(instanceType);

                            item.OpenComponent(7, specificComponent);

                            if (configObj != null)
                            {
                                item.AddAttribute(8, "Configuration", configObj);
                            }

                            // Bind other specific component parameters directly
                            item.AddAttribute(9, "Model", selected?.Instance);
                            item.AddAttribute(10, "ShowSubmitButton", ShowSubmitButton);
                            item.AddAttribute(11, "SubmitButtonClass", SubmitButtonClass);
                            item.AddAttribute(12, "SubmitButtonText", SubmitButtonText);
                            item.AddAttribute(13, "SubmittingText", SubmittingText);
                            item.AddAttribute(14, "IsSubmitting", IsSubmitting);
                            item.CloseComponent();
                        }
                    }));
                    grid.CloseComponent();
                }));
                builder.CloseComponent();
        }

        #region Helpers

        /// <summary>
        /// Keys are compared case-insensitively, matching the SelectedNodeKey setter. The search is
        /// depth-first and stops at the first match.
        /// </summary>
        private NodeInfo FindNodeByKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            NodeInfo found = null;
            void search(IEnumerable<NodeInfo> list)
            {
                if (list == null || found != null) return;
                foreach (var x in list)
                {
                    if (string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)) { found = x; return; }
                    if (x.Children != null) { search(x.Children); if (found != null) return; }
                }
            }

            search(Nodes);
            return found;
        }

        #endregion

        #region Navigation tree

        private System.Threading.Tasks.Task OnSelectedKeyChangedAsync(string key)
        {
            // Selection changes only trigger a re-render. The pane reads SelectedNodeKey at render
            // time, so no other state needs updating.
            StateHasChanged();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private string _selectedNodeKey = null;

        /// <summary>
        /// Recursively builds navigation nodes from the specified type using reflection.
        /// Complex properties marked with DisplayAttribute are treated as sub-model groups.
        /// </summary>
        /// <param name="type">The type to analyze for complex properties.</param>
        /// <param name="instance">The current instance being analyzed (used to get sub-instances).</param>
        /// <param name="nodes">The list to populate with navigation nodes.</param>
        /// <param name="remainingDepth">Maximum depth to traverse. When 1 or less, stops recursion.</param>
        private static void BuildNodes(Type type, object instance, List<NodeInfo> nodes, int remainingDepth)
        {
            // Iterate properties of the type and inspect the DisplayAttribute on each property
            foreach (var prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var displayAttr = prop.GetCustomAttribute<DisplayAttribute>();
                // A property without DisplayAttribute, or with AutoGenerateField set to false, is
                // never a node, even if it is complex.
                if (displayAttr is not null && displayAttr.GetAutoGenerateField() != false)
                {
                    // Use Name from DisplayAttribute for title if available, otherwise use property name
                    string title = string.IsNullOrWhiteSpace(displayAttr.Name) ? prop.Name : displayAttr.Name;

                    // Check if this is a complex type (class) or collection that should be treated as a node
                    if (prop.PropertyType.IsClass && prop.PropertyType != typeof(string))
                    {
                        // Get the property value if it exists, otherwise create a new instance
                        // where the type has a parameterless constructor (an array has none)
                        var propValue = prop.GetValue(instance)
                            ?? (prop.PropertyType.GetConstructor(Type.EmptyTypes) is null ? null : Activator.CreateInstance(prop.PropertyType));

                        var node = new NodeInfo(title, Guid.NewGuid().ToString(), displayAttr.Description, propValue, null);

                        // Recursively build children using the property value instance
                        var children = new List<NodeInfo>();
                        // With DepthLevel 2, top-level sections are listed and their own complex
                        // children are listed one level below. With 1, only top-level sections
                        // appear.
                        if (propValue is not null && remainingDepth > 1)
                        {
                            BuildNodes(prop.PropertyType, propValue, children, remainingDepth - 1);
                        }

                        // Add this node (if it has children, include them)
                        if (prop.PropertyType
                            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                            .Any(p => p.GetCustomAttribute<DisplayAttribute>() is { } display && display.GetAutoGenerateField() != false))
                        {
                            // NodeInfo is a record, so `with` copies the node and sets Children,
                            // leaving the original unchanged.
                            nodes.Add(children.Count > 0 ? node with { Children = children } : node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds sidebar tree fragment. No hover popups now; description is shown on the right.
        /// </summary>
        /// <param name="nodes">The nodes to render in the tree.</param>
        /// <returns>A RenderFragment containing the rendered tree nodes.</returns>
        private static RenderFragment BuildFragment(List<NodeInfo> nodes)
        {
            return builder =>
            {
                if (nodes is null) return;

                // Sequence numbers come from one counter across all items of this level, so every
                // attribute gets a unique, increasing sequence within the fragment.
                var nodeIndex = 0;
                foreach (var node in nodes)
                {
                    var treeItemType = typeof(MudTreeViewItem<string>);
                    builder.OpenComponent(nodeIndex++, treeItemType);
                    builder.AddAttribute(nodeIndex++, "Text", node.Title);
                    builder.AddAttribute(nodeIndex++, "Value", node.Key);
                    builder.AddAttribute(nodeIndex++, "Expanded", true);

                    if (node.Children is not null && node.Children.Count > 0)
                    {
                        // Children get their own fragment with its own sequence numbering,
                        // starting again at zero inside the ChildContent.
                        builder.AddAttribute(nodeIndex++, "ChildContent", BuildFragment([.. node.Children]));
                    }

                    builder.CloseComponent();
                }
            };
        }
        #endregion Navigation tree
    }
}
