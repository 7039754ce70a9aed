/*
 * Builds a tree of FormNode sections from a model type by reflection, for rendering a form as
 * groups. Build clamps the depth, creates the root, and asks BuildChildrenForType to walk public
 * properties recursively. Each node whose type has displayable scalar properties becomes a field
 * section. Non-scalar properties become child sections, while a stack of ancestor types stops
 * cycles. Build then attaches three derived views to the root: an optional "General" node for the
 * model's own scalars, the ordered top-level sections, and a depth-first list of every node that
 * has fields.
 */
using MudBlazor;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Jalnovik.Blazor.DynamicForm;

internal sealed class NestedFormTreeBuilder
{
    private const int MinDepth = 0;
    private const int MaxAllowedDepth = 3;

    public FormNode Build(object model, Type modelType, int maxDepth)
    {
        ArgumentNullException.ThrowIfNull(modelType);

        // Depth is limited to 0..3. For example, a requested depth of 5 becomes 3. A depth of -1
        // becomes 0, so level 1 already exceeds it and the root gets no children.
        var effectiveDepth = Math.Clamp(maxDepth, MinDepth, MaxAllowedDepth);
        var disp = modelType.GetCustomAttribute<DisplayAttribute>();
        var rootTitle = disp?.GetName();

        var path = "Root";
        var title = string.IsNullOrWhiteSpace(rootTitle) ? modelType.Name : rootTitle!;
        // The root carries int.MaxValue as its order and level 0. It is not itself added to
        // TopLevelSections or FlattenedNodes.
        var root = new FormNode(path, title, model, level: 0, order: int.MaxValue)
        {
            IsRoot = true
        };

        // track visited types to prevent cycles
        var ancestry = new Stack<Type>();
        // The model type is on the stack before recursion starts, so a property typed as the model
        // itself never becomes a child section.
        ancestry.Push(modelType);

        // children at level 1
        var childrenAll = BuildChildrenForType(modelType, model, path, 1, effectiveDepth, ancestry, parent: root);

        root.Children = childrenAll;
        root.HasChildren = childrenAll.Count > 0;

        // root fields (level 1 primitives/enums)
        var rootFields = HasPrimitiveFields(modelType);
        root.HasFields = rootFields;
        root.IsRenderable = root.HasFields;

        FormNode? rootFieldsNode = null;
        if (rootFields)
        {
            // The model's own scalar properties get a synthetic level-1 node with path
            // "Root.Fields".
            rootFieldsNode = new FormNode(path + ".Fields", "General", model, level: 1, order: int.MaxValue)
            {
                HasFields = true,
                IsRenderable = true
            };
        }

        if (rootFieldsNode != null)
        {
            rootFieldsNode.Parent = root;
        }

        // Only include top-level sections that are renderable or contain renderable descendants
        var childrenOrdered = childrenAll
            .OrderBy(c => c.Order)
            .ThenBy(c => c.Title, StringComparer.Ordinal)
            .ToList();
        // Sections with neither fields nor a renderable descendant are dropped here. The General
        // node is then inserted at index 0, ahead of all of them.
        var topLevelSections = childrenOrdered
            .Where(IsRenderableOrHasRenderableDescendant)
            .ToList();

        if (rootFieldsNode != null)
        {
            topLevelSections.Insert(0, rootFieldsNode);
        }

        // precompute flattened renderable nodes (depth-first)
        var flattened = new List<FormNode>();
        if (rootFieldsNode != null)
        {
            flattened.Add(rootFieldsNode);
        }
        // Each ordered top-level child is walked in pre-order after the General node, so
        // FlattenedNodes lists sections in the order they appear in the tree.
        childrenOrdered.ForEach(n => DepthFirstRenderable(n, flattened));

        root.RootFieldsNode = rootFieldsNode;
        root.TopLevelSections = topLevelSections;
        root.FlattenedNodes = flattened;

        return root;
    }

    /// <summary>
    /// Visits a node before its children, adding only nodes with fields. At every level, children
    /// are sorted by Order, then by Title ordinally.
    /// </summary>
    private static void DepthFirstRenderable(FormNode node, List<FormNode> acc)
    {
        if (node.HasFields)
        {
            acc.Add(node);
        }

        var ordered = node.Children
            .OrderBy(c => c.Order)
            .ThenBy(c => c.Title, StringComparer.Ordinal)
            .ToList();
        foreach (var child in ordered)
        {
            DepthFirstRenderable(child, acc);
        }
    }

    private bool IsRenderableOrHasRenderableDescendant(FormNode node)
    {
        if (node.HasFields)
        {
            return true;
        }

        foreach (var child in node.Children)
        {
            if (IsRenderableOrHasRenderableDescendant(child))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the section nodes for the non-scalar properties of type at the given level, or an
    /// empty list once level exceeds maxDepth. Paths accumulate property names, for example
    /// "Root.Address.Street". A child is created from the property type even when instance is null,
    /// so the tree shape depends on types rather than values.
    /// </summary>
    private static List<FormNode> BuildChildrenForType(Type type, object? instance, string path, int level, int maxDepth,
        Stack<Type> ancestry, FormNode? parent = null)
    {
        var list = new List<FormNode>();
        if (level > maxDepth)
        {
            return list;
        }

        // properties with AutoGenerateField == false are skipped entirely, and so are indexers
        // (a list's Item), which cannot be read without an index
        var propMeta = type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => new
            {
                Prop = p,
                Disp = p.GetCustomAttribute<DisplayAttribute>()
            })
            .Where(x => x.Disp?.GetAutoGenerateField() != false && x.Prop.GetIndexParameters().Length == 0)
            .ToList();
        // A property without a Display order gets int.MaxValue and sorts after ordered ones. Ties
        // are broken by property name using ordinal comparison.
        var gated = propMeta
            .Select(x => new
            {
                x.Prop,
                x.Disp,
                Order = GetOrderValue(x.Disp)
            })
            .OrderBy(x => x.Order)
            .ThenBy(x => x.Prop.Name, StringComparer.Ordinal)
            .ToList();
        foreach (var pm in gated)
        {
            var prop = pm.Prop;
            var disp = pm.Disp;
            var pType = prop.PropertyType;

            var label = disp?.GetName();
            var title = string.IsNullOrWhiteSpace(label) ? prop.Name : label!;
            var desc = string.IsNullOrWhiteSpace(disp?.GetDescription()) ? null : disp.GetDescription();
            var order = pm.Order;

            // Strings, enums and every value type, nullable ones included, count as fields of the
            // enclosing node and never become sections.
            if (IsDisplayablePrimitive(pType))
            {
                // primitives handled at parent; skip here
                continue;
            }

            // ignore delegates
            if (typeof(Delegate).IsAssignableFrom(pType))
            {
                continue;
            }

            // unwrap Nullable<T>
            var candidateType = pType;
            if (candidateType.IsGenericType && candidateType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                candidateType = Nullable.GetUnderlyingType(candidateType)!;
            }

            // cycle guard on type basis
            if (ancestry.Contains(candidateType))
            {
                // Only the current chain of ancestors is checked. A type already used in a sibling
                // branch still gets its own node.
                continue;
            }

            // get value (avoid TargetInvocationException)
            object? nested = null;
            // A getter that throws, or a null instance, leaves nested as null. Building still
            // continues from the property type.
            try
            {
                if (instance is not null)
                {
                    nested = prop.GetValue(instance);
                }
            }
            catch (TargetInvocationException)
            {
                nested = null;
            }
            catch (TargetException)
            {
                nested = null;
            }
            catch (MethodAccessException)
            {
                nested = null;
            }

            var childPath = $"{path}.{prop.Name}";

            var hasPrims = HasPrimitiveFields(candidateType);
            var node = new FormNode(childPath, title, nested, level, order)
            {
                Description = desc,
                HasFields = hasPrims,
                IsRenderable = hasPrims,
                Parent = parent
            };

            // recurse
            ancestry.Push(candidateType);
            // The push before recursion and the pop after it keep the stack equal to the ancestors
            // of the node being built.
            var grand = BuildChildrenForType(candidateType, nested, childPath, level + 1, maxDepth, ancestry, node);
            ancestry.Pop();

            node.Children = grand;
            node.HasChildren = grand.Count > 0;

            // A child is kept only if its type has scalar fields or it produced at least one kept
            // child. Empty branches are pruned bottom-up.
            if (node.HasFields || node.HasChildren)
            {
                list.Add(node);
            }
        }

        return list;
    }

    /// <summary>
    /// Returns true as soon as one public instance property is a displayable scalar that is not a
    /// delegate and not excluded with AutoGenerateField false.
    /// </summary>
    private static bool HasPrimitiveFields(Type type)
    {
        foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var d = p.GetCustomAttribute<DisplayAttribute>();
            if (d?.GetAutoGenerateField() == false)
            {
                continue;
            }

            var t = p.PropertyType;
            // ignore delegates
            if (typeof(Delegate).IsAssignableFrom(t))
            {
                continue;
            }

            if (d?.GetAutoGenerateField() != false && IsDisplayablePrimitive(t))
            {
                return true;
            }
        }

        return false;
    }

    internal static bool IsDisplayablePrimitive(Type t)
    {
        if (t == typeof(string))
        {
            return true;
        }

        if (t.IsPrimitive)
        {
            return true;
        } // bool, int, etc.

        if (t.IsEnum)
        {
            return true;
        }

        if (t.IsValueType)
        {
            return true;
        } // structs like DateTime, decimal

        var underlying = Nullable.GetUnderlyingType(t);
        return underlying != null && IsDisplayablePrimitive(underlying);
    }

    /// <summary>
    /// Falls back to int.MaxValue when no order is set or reading it throws, so such entries sort
    /// last.
    /// </summary>
    private static int GetOrderValue(DisplayAttribute? disp)
    {
        try
        {
            var raw = disp?.GetOrder();
            if (raw.HasValue)
            {
                return raw.Value;
            }
        }
        catch (InvalidOperationException)
        {
            // swallow and use max value
        }
        catch (TargetInvocationException)
        {
            // swallow and use max value
        }

        return int.MaxValue;
    }
}
