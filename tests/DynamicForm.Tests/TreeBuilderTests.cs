/*
 * Builds node trees from `Root` and `Household` with `NestedFormTreeBuilder` and checks the
 * results. The checks cover section titles and order, node keys, model references, the flattened
 * node order and how the depth argument limits or clamps the tree. `Root` mixes a plain field, a
 * self-reference, a property with no usable fields, a four-level chain and two sections ordered by
 * `Display` Order.
 */
using System.ComponentModel.DataAnnotations;
using Jalnovik.Blazor.DynamicForm;

namespace DynamicForm.Tests;

public class TreeBuilderTests
{
    public class Root
    {
        public string Name { get; set; } = string.Empty;
        public Root? Self { get; set; }
        public Empty Empty { get; set; } = new();
        [Display(Name = "Zeta", Order = 1)]
        public Level1 Deep { get; set; } = new();
        [Display(Name = "Alpha", Order = 2)]
        public Address Address { get; set; } = new();
    }

    public class Empty
    {
        /// <summary>
        /// A delegate property is the only member, so `Empty` gives no section.
        /// </summary>
        public Action? Callback { get; set; }
    }

    /// <summary>
    /// `Level1` through `Level1Again` form a chain four levels deep under `Deep`.
    /// </summary>
    public class Level1
    {
        public int One { get; set; }
        public Level2 Next { get; set; } = new();
    }

    public class Level2
    {
        public int Two { get; set; }
        public Level3 Next { get; set; } = new();
    }

    public class Level3
    {
        public int Three { get; set; }
        public Level1Again Next { get; set; } = new();
    }

    public class Level1Again
    {
        public int Four { get; set; }
    }

    [Fact]
    public void Build_OrdersSectionsAndKeepsGeneralFirst()
    {
        var model = new Root();
        // Even with a depth of 10, the chain below `Deep` ends at `Root.Deep.Next.Next`.
        var root = new NestedFormTreeBuilder().Build(model, typeof(Root), 10);

        Assert.True(root.IsRoot);
        Assert.Equal(["General", "Zeta", "Alpha"], root.TopLevelSections.Select(s => s.Title));
        Assert.Same(model, root.RootFieldsNode.Model);
        // Index 2 is Alpha, because General takes index 0 and Zeta's Order 1 precedes Alpha's
        // Order 2.
        Assert.Same(model.Address, root.TopLevelSections[2].Model);
        // Self-references and sections without fields are left out; depth stops at three levels.
        Assert.Equal(["Root.Deep", "Root.Address"], root.Children.Select(c => c.NodeKey));
        // The root's own fields form the `Root.Fields` node, and the nodes are flattened parent
        // before child.
        Assert.Equal(["Root.Fields", "Root.Deep", "Root.Deep.Next", "Root.Deep.Next.Next", "Root.Address"], root.FlattenedNodes.Select(n => n.NodeKey));
        Assert.Equal(3, root.FlattenedNodes.Max(n => n.Level));
    }

    [Fact]
    public void Build_ListsACollectionWithoutReadingItsIndexer()
    {
        var root = new NestedFormTreeBuilder().Build(new ComponentTests.Household(), typeof(ComponentTests.Household), 3);
        Assert.Equal(["Root.Fields", "Root.Addresses", "Root.Previous"], root.FlattenedNodes.Select(n => n.NodeKey));
    }

    [Fact]
    public void Build_ClampsDepth()
    {
        // A negative depth clamps so that no sections are built.
        Assert.Empty(new NestedFormTreeBuilder().Build(new Root(), typeof(Root), -1).Children);
        var one = new NestedFormTreeBuilder().Build(new Root(), typeof(Root), 1);
        Assert.All(one.Children, c => Assert.Empty(c.Children));
        // At depth 1 the two top sections, Deep and Address, remain, each without children.
        Assert.Equal(2, one.Children.Count);
    }
}
