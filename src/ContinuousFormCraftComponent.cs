/*
 * Shows a MudBlazor grid with a navigation tree of the model's nested class-typed sections on the
 * left and an inner form for the same model on the right. On initialization, BuildNodes walks the
 * model type by reflection into NodeInfo records. A "General" node is put first when the root type
 * has simple fields, and BuildFragment turns the list into tree items cached in NodesFragment.
 * Choosing an item in the tree writes its key through SelectedNodeKey, which stores it and
 * re-renders. BuildRenderTree passes this component's parameters and callbacks to the inner form.
 */
namespace Jalnovik.Blazor.DynamicForm;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FormCraft.ForMudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;


/// <summary>
/// A <see cref="FormCraftComponent{TModel}"/> that shows the form beside a navigation tree
/// built from the model's nested sections, named by <see cref="DisplayAttribute.Name"/> or the property name.
/// </summary>
/// <typeparam name="TModel">The type of the model.</typeparam>
public class ContinuousFormCraftComponent<TModel> : FormCraftComponent<TModel> where TModel : new()
{
    ////////////////////////////////////////////////////////////////////////

    private List<NodeInfo> Nodes { get; } = new();
    /// <summary>
    /// Assigned once in OnInitialized and only read by BuildRenderTree, so the tree never changes
    /// after initialization.
    /// </summary>
    private RenderFragment NodesFragment { get; set; } = null!;

    ////////////////////////////////////////////////////////////////////////

    protected override void OnInitialized()
    {
        base.OnInitialized();

        Type ModelType = typeof(TModel);
        // A fresh default instance, not the bound Model, is walked, so the tree shows TModel's
        // structure with default values.
        TModel Instance = new();

        // The stack starts with the root type, so a property typed as TModel itself gets no node.
        BuildNodes(ModelType, Instance, Nodes, new Stack<Type>([ModelType]));

        /////

        List<PropertyInfo> SimpleProperties = ModelType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(p => !p.PropertyType.IsClass || p.PropertyType == typeof(string))
            .Where(p => p.GetCustomAttribute<DisplayAttribute>()?.GetAutoGenerateField() != false)
            .ToList();

        // Simple means a value type or a string that DisplayAttribute does not hide.
        // GetAutoGenerateField returns null when the attribute leaves it unset, so "!= false"
        // keeps the field. For example, int Age and string Name are enough to add the General
        // node.
        if (SimpleProperties.Count > 0)
        {
            // General has no instance and no children, and its key is a fresh Guid like every
            // other node's.
            Nodes.Insert(0, new NodeInfo("General", Guid.NewGuid().ToString(), null, null, null, false));
        }

        NodesFragment = BuildFragment(Nodes);

        if (Nodes.Count > 0)
        {
            // Going through the property setter runs OnSelectedKeyChangedAsync, which already
            // calls StateHasChanged during initialization.
            SelectedNodeKey = this.Nodes[0].Key;
        }
    }

    ////////////////////////////////////////////////////////////////////////

    private string? selectedNodeKey;
    private string? SelectedNodeKey
    {
        get => selectedNodeKey;
        set
        {
            // Keys are compared ignoring case. Setting the current key again does nothing. The
            // returned Task is discarded, which works because the handler completes synchronously.
            if (!string.Equals(selectedNodeKey, value, StringComparison.OrdinalIgnoreCase))
            {
                selectedNodeKey = value;
                OnSelectedKeyChangedAsync(value);
            }
        }
    }

    /// <summary>
    /// Searches the tree depth-first for the node with this key, keeps the match in the local
    /// found, then asks for a re-render.
    /// </summary>
    private Task OnSelectedKeyChangedAsync(string? key)
    {
        selectedNodeKey = key;

        NodeInfo? found = null;

        if (!string.IsNullOrEmpty(key))
        {
            // A null or empty key skips the search, but the component still re-renders.
            FindByKey(Nodes, key);
        }

        StateHasChanged();

        return Task.CompletedTask;

        //////////////

        void FindByKey(IEnumerable<NodeInfo>? list, string key)
        {
            if (list == null) return;
            foreach (NodeInfo n in list)
            {
                // Keys are compared ordinally here, unlike the case-insensitive check in the
                // setter.
                if (n.Key == key)
                {
                    found = n;
                    return;
                }
                if (n.Children != null)
                {
                    FindByKey(n.Children, key);
                    // Once a descendant matches, the sibling scan stops, so the first match in
                    // pre-order wins.
                    if (found != null) return;
                }
            }
        }
    }

    ////////////////////////////////////////////////////////////////////////

    private static void BuildNodes(Type type, object instance, List<NodeInfo> nodes, Stack<Type> ancestry)
    {
        // Recurses through every class-typed public property. A property whose type is already on
        // the path (the type itself, or a cycle) is skipped, as are indexers, which need an index.
        foreach (PropertyInfo ThePropertyInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            if (ThePropertyInfo.GetIndexParameters().Length > 0 || ancestry.Contains(ThePropertyInfo.PropertyType)) continue;

            DisplayAttribute? TheDisplayAttribute = ThePropertyInfo.GetCustomAttribute<DisplayAttribute>();

            // Without an attribute, or with AutoGenerateField unset, the property is kept.
            bool AutoGenerateField = TheDisplayAttribute?.GetAutoGenerateField() != false;
            if (!AutoGenerateField) continue;

            // For example, [Display(Name = "Home address")] on Address gives the title "Home
            // address". A blank or missing name falls back to "Address".
            string Name = string.IsNullOrWhiteSpace(TheDisplayAttribute?.Name)
                ? ThePropertyInfo.Name
                : TheDisplayAttribute.Name;

            // Only class-typed, non-string properties become tree nodes. Value types and strings
            // are left to the form itself.
            if (ThePropertyInfo.PropertyType.IsClass &&
                ThePropertyInfo.PropertyType != typeof(string))
            {
                // When the property is null, a default instance is created so its sub-sections can
                // still be listed. A type with no parameterless constructor, such as an array, stays null.
                object? nestedInstance = ThePropertyInfo.GetValue(instance)
                    ?? (ThePropertyInfo.PropertyType.GetConstructor(Type.EmptyTypes) is null ? null : Activator.CreateInstance(ThePropertyInfo.PropertyType));
                // Keys are new Guids on each initialization, so they cannot be stored and compared
                // across component instances.
                string Key = Guid.NewGuid().ToString();

                NodeInfo TheNodeInfo = new(Name, Key, null, nestedInstance, null, false);

                List<NodeInfo> ChildList = new();

                if (nestedInstance != null)
                {
                    // Pushing and popping keeps the stack equal to the current path. Two sibling
                    // properties of the same type both get nodes, and only a type that repeats an
                    // ancestor is skipped.
                    ancestry.Push(ThePropertyInfo.PropertyType);
                    BuildNodes(ThePropertyInfo.PropertyType, nestedInstance, ChildList, ancestry);
                    ancestry.Pop();
                }

                // Any public property that is not hidden counts, class-typed ones included. A type
                // with no such property adds no node, and its children are dropped with it.
                bool HasSimpleProps = ThePropertyInfo.PropertyType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Any(p => p.GetCustomAttribute<DisplayAttribute>()?.GetAutoGenerateField() != false);

                if (HasSimpleProps)
                {
                    if (ChildList.Count > 0)
                    {
                        // Children stays null when there are none, and BuildFragment checks for
                        // that before nesting.
                        TheNodeInfo = TheNodeInfo with { Children = ChildList };
                    }
                    nodes.Add(TheNodeInfo);
                }
            }
        }
    }

    ////////////////////////////////////////////////////////////////////////

    private static RenderFragment BuildFragment(List<NodeInfo> nodes) => builder =>
    {
        if (nodes == null) return;

        // Sequence numbers restart at zero inside each fragment and keep rising across items, so
        // every frame in this builder gets a distinct number.
        int SeqNumber = 0;
        foreach (NodeInfo node in nodes)
        {
            // Items are typed by string because their Value is the node key that the tree's
            // SelectedValue binds to.
            Type ItemType = typeof(MudTreeViewItem<>).MakeGenericType(typeof(string));

            builder.OpenComponent(SeqNumber++, ItemType);
            builder.AddAttribute(SeqNumber++, "Text", node.Title);
            builder.AddAttribute(SeqNumber++, "Value", node.Key);
            builder.AddAttribute(SeqNumber++, "Expanded", true);

            if (node.Children != null && node.Children.Count > 0)
            {
                List<NodeInfo>? childList = node.Children?.ToList();

                // When every child is marked RenderAsLabel, the children are shown as a flat list
                // with no recursion, so grandchildren are not listed.
                bool AllChildrenAreLabels = childList != null && childList.TrueForAll(c => c.RenderAsLabel);

                if (childList != null && AllChildrenAreLabels)
                {
                    Type childItemType = typeof(MudTreeViewItem<>).MakeGenericType(typeof(string));

                    RenderFragment ChildContentFragment = lb =>
                    {
                        int SeqNumber = 0;
                        foreach (NodeInfo child in childList)
                        {
                            lb.OpenComponent(SeqNumber++, childItemType);
                            lb.AddAttribute(SeqNumber++, "Text", child.Title);
                            lb.AddAttribute(SeqNumber++, "Value", child.Key);
                            // Label items are disabled so they cannot become the selected key.
                            lb.AddAttribute(SeqNumber++, "Disabled", true);
                            lb.CloseComponent();
                        }
                    };

                    builder.AddAttribute(SeqNumber++, "ChildContent", ChildContentFragment);
                }
                else
                {
                    // Entries are replaced in a copy, so the node's own Children list stays as
                    // BuildNodes left it.
                    List<NodeInfo> childNodes = childList!.ToList();
                    for (int index = 0; index < childNodes.Count; index++)
                    {
                        NodeInfo child = childNodes[index];
                        if (child.Instance == null)
                        {
                            try
                            {
                                // If creation throws, the exception is swallowed and the entry
                                // keeps its null instance.
                                childNodes[index] = child with { Instance = Activator.CreateInstance<TModel>() };
                            }
                            catch
                            {
                            }
                        }
                    }

                    // Recurses with the same builder logic, nesting each child's items inside this
                    // item's ChildContent.
                    builder.AddAttribute(SeqNumber++, "ChildContent", BuildFragment(childNodes));
                }
            }

            builder.CloseComponent();
        }
    };

    ////////////////////////////////////////////////////////////////////////

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Replaces the base rendering entirely. Sequence numbers here are fixed literals, so the
        // layout diffs as one stable structure.
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 3);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)((grid) =>
        {
            grid.OpenComponent<MudItem>(3);
            grid.AddComponentParameter(4, "xs", 12);
            // The tree column takes the full width on xs, which stacks the two columns. It takes 4
            // of 12 on sm and md, 3 on lg, and 2 on xl and xxl, and the form column takes the rest
            // at each breakpoint.
            grid.AddComponentParameter(5, "xxl", 2);
            grid.AddComponentParameter(6, "xl", 2);
            grid.AddComponentParameter(7, "lg", 3);
            grid.AddComponentParameter(8, "md", 4);
            grid.AddComponentParameter(9, "sm", 4);
            grid.AddAttribute(10, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudTreeView<string>>(11);
                item.AddComponentParameter(12, "SelectionMode", SelectionMode.SingleSelection);
                item.AddComponentParameter(13, "ExpandOnDoubleClick", true);
                item.AddComponentParameter(14, "AutoSelectParent", true);
                item.AddComponentParameter(15, "Hover", true);
                item.AddComponentParameter(16, "SelectedValue", SelectedNodeKey);
                // The callback uses this component as its receiver, so Blazor re-renders it after
                // the selection setter runs.
                item.AddComponentParameter(17, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedNodeKey = value));
                item.AddAttribute(18, "ChildContent", (RenderFragment)((tree) =>
                {
                    // The cached fragment is inserted as is, so re-renders reuse the items built
                    // at initialization.
                    tree.AddContent(19, NodesFragment);
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
            grid.AddMarkupContent(20, "\n    ");
            grid.OpenComponent<MudItem>(21);
            grid.AddComponentParameter(22, "xs", 12);
            grid.AddComponentParameter(23, "xxl", 10);
            grid.AddComponentParameter(24, "xl", 10);
            grid.AddComponentParameter(25, "lg", 9);
            grid.AddComponentParameter(26, "md", 8);
            grid.AddComponentParameter(27, "sm", 8);
            grid.AddAttribute(28, "ChildContent", (RenderFragment)((item) =>
            {
                // The base FormCraftComponent is nested here rather than this type, so the tree
                // layout is not repeated inside itself.
                item.OpenComponent<FormCraftComponent<TModel>>(29);
                item.AddComponentParameter(30, "AfterForm", AfterForm);
                item.AddComponentParameter(31, "BeforeForm", BeforeForm);
                item.AddComponentParameter(32, "Configuration", Configuration);
                item.AddComponentParameter(33, "IsSubmitting", IsSubmitting);
                item.AddComponentParameter(34, "Model", Model);
                // Events from the inner form are routed back through this component's own
                // parameters, so consumers bind to the outer component as usual.
                item.AddComponentParameter(35, "OnEditContextCreated", EventCallback.Factory.Create<EditContext>(this, OnEditContextCreated));
                item.AddComponentParameter(36, "OnFieldChanged", EventCallback.Factory.Create<(string FieldPath, object? Value)>(this, OnFieldChanged));
                item.AddComponentParameter(37, "OnValidSubmit", EventCallback.Factory.Create<TModel>(this, OnValidSubmit));
                item.AddComponentParameter(38, "ShowSubmitButton", ShowSubmitButton);
                item.AddComponentParameter(39, "SubmitButtonClass", SubmitButtonClass);
                item.AddComponentParameter(40, "SubmitButtonText", SubmitButtonText);
                item.AddComponentParameter(41, "SubmittingText", SubmittingText);
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
