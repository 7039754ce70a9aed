/*
 * Drives each form component of the library through bUnit, rendering it with the TestHost helpers
 * and then clicking, filling and submitting its markup. The tests then assert on both the markup
 * and what reaches the bound model. The `person` fixture is the model every render edits. The
 * `OnValidSubmit` callback writes the `submitted` field, and the `SelectedNodeKeyChanged` callback
 * writes `pickedOnDispatcher`, so a test reads both fields after its interactions to see what the
 * component reported. `Household` covers the tree builder's edge cases: a collection, a null array
 * and a self-reference.
 */
using System.ComponentModel.DataAnnotations;
using Bunit;
using FormCraft;
using Jalnovik.Blazor.DynamicForm;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace DynamicForm.Tests;

public class ComponentTests : TestHost
{
    /// <summary>
    /// The same instance is passed as Model to every render in a test, so asserting
    /// `Assert.Same(person, submitted)` shows that the component hands back the bound object
    /// itself, not a copy.
    /// </summary>
    private readonly Person person = new();
    /// <summary>
    /// This stays null until a valid submit fires, so `Assert.Null(submitted)` is the test's proof
    /// that an invalid form did not submit.
    /// </summary>
    private Person? submitted;
    /// <summary>
    /// This holds the picked key only if the callback ran on the renderer's dispatcher; a pick
    /// raised on another thread leaves it null and fails the Sidebar test's key check.
    /// </summary>
    private string? pickedOnDispatcher;

    /// <summary>A list, whose indexer needs an index; a null array, which has no parameterless constructor; a self-reference.</summary>
    public class Household
    {
        /// <summary>
        /// `Name` is the only plain field here, so the General section is built from it alone.
        /// </summary>
        [Display(Name = "Name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// This has no `Display` attribute, so its tree item takes the property name `Addresses` as
        /// its title.
        /// </summary>
        public List<Address> Addresses { get; set; } = [];

        /// <summary>
        /// The continuous component still lists this as a section, while the null value leaves
        /// nothing to read from it.
        /// </summary>
        [Display(Name = "Previous")]
        public Address[]? Previous { get; set; }

        /// <summary>
        /// This self-reference never appears in the tree: the expected section list has no `Parent`
        /// entry.
        /// </summary>
        public Household? Parent { get; set; }
    }

    /// <summary>
    /// This resolves the `DefaultFormConfigurationProvider` that TestHost registers; the `!`
    /// accepts a non-null configuration for `Person`.
    /// </summary>
    private IFormConfiguration<Person> Configuration => Services.GetRequiredService<IFormConfigurationProvider>().GetConfiguration<Person>()!;

    private EventCallback<Person> OnValidSubmit => EventCallback.Factory.Create<Person>(this, m => submitted = m);

    /// <summary>
    /// Text is trimmed and kept in document order, so tests compare exact ordered lists of tab,
    /// tree or title captions.
    /// </summary>
    private static List<string> Texts(IRenderedComponent<IComponent> cut, string selector) => [.. cut.FindAll(selector).Select(e => e.TextContent.Trim())];

    /// <summary>
    /// `selectedNodeKey` defaults to null, which leaves the component to choose its first section.
    /// </summary>
    private IRenderedComponent<IComponent> RenderNested(GroupLayout layout, string? selectedNodeKey = null) => RenderHosted(Component<NestedFormCraftComponent<Person>>(
        ("Model", person), ("Layout", layout), ("ShowSubmitButton", true), ("SelectedNodeKey", selectedNodeKey), ("OnValidSubmit", OnValidSubmit),
        // A host re-renders when it hears of a pick, which only the renderer's dispatcher allows.
        ("SelectedNodeKeyChanged", EventCallback.Factory.Create<string>(this, key => pickedOnDispatcher = Renderer.Dispatcher.CheckAccess() ? key : null))));

    [Fact]
    public async Task TabComponent_SubmitsOnceEveryTabIsValid()
    {
        var submittedTabs = false;
        // Each tab gets the configuration filtered to one `GroupName`: Personal holds Full name
        // and Age, and Preferences holds Contact.
        var tabs = new[] { "Personal", "Preferences" }
            .Select(group => new FormCraftTabComponent<Person>.FormCraftTabConfig { Title = group, Config = Configuration.FilterByGroup(group) })
            .ToList();
        var cut = RenderHosted(Component<FormCraftTabComponent<Person>>(
            ("Model", person), ("Tabs", tabs), ("OnSubmit", EventCallback.Factory.Create(this, () => submittedTabs = true))));
        // The component appends a third tab, Review & Submit, after the configured ones.
        Assert.Equal(["Personal", "Preferences", "Review & Submit"], Texts(cut, ".mud-tab"));

        await Click(cut, ".mud-tab", "Preferences");
        // Full name is still empty and `[Required]`, so the review tab refuses to submit and shows
        // no completion badge.
        await Click(cut, ".mud-tab", "Review & Submit");
        Assert.Contains("Please complete all required fields in previous tabs.", cut.Markup);
        Assert.Empty(cut.FindAll(".mud-tab .mud-badge"));

        await Click(cut, ".mud-tab", "Personal");
        await Fill(cut, "Full name", "Ada");
        // This opens the review tab, which is the last `.mud-tab`.
        await cut.FindAll(".mud-tab").Last().ClickAsync(new());
        // Once every tab is complete, the Review tab carries a check-mark badge, not its SVG as text.
        Assert.Equal("Review & Submit", Texts(cut, ".mud-tab").Last());
        Assert.Single(cut.FindAll(".mud-tab .mud-badge svg"));
        // The Submit button only exists on the review tab once every tab is valid.
        await Click(cut, "button", "Submit");

        Assert.True(submittedTabs);
        Assert.Contains("Form submitted successfully!", cut.Markup);
        Assert.Equal("Ada", person.Name);
    }

    [Fact]
    public async Task ContinuousComponent_ShowsSectionTreeBesideTheWholeForm()
    {
        var cut = RenderHosted(Component<ContinuousFormCraftComponent<Person>>(("Model", person), ("Configuration", Configuration), ("OnValidSubmit", OnValidSubmit)));
        // The tree shows the root's own fields as General, then one item per complex property, in
        // declaration order.
        Assert.Equal(["General", "Address", "Company"], Texts(cut, ".mud-treeview-item-content"));

        await cut.Find("form").SubmitAsync();
        // Only the root's Full name is reported; the nested Address's required Street adds no
        // message to this whole-form submit.
        Assert.Equal(["Full name is required."], Messages(cut));
        Assert.Null(submitted);

        await Fill(cut, "Full name", "Ada");
        await cut.Find("form").SubmitAsync();
        Assert.Same(person, submitted);
    }

    [Fact]
    public async Task ContinuousComponent2_ShowsThePickedSection()
    {
        // This variant renders one section at a time, starting with General, so Full name is
        // present before any pick.
        var cut = RenderHosted(Component<ContinuousFormCraftComponent2<Person>>(("Model", person), ("Configuration", Configuration)));
        Assert.Equal(["General", "Address", "Company"], Texts(cut, ".mud-treeview-item-content"));
        Assert.NotNull(Input(cut, "Full name"));

        await Click(cut, ".mud-treeview-item-content", "Address");

        // The heading and the text after it come from the `Address` property's `Display` Name and
        // Description.
        Assert.Equal("Address", cut.Find("h3").TextContent);
        Assert.Equal("Where letters go", cut.Find("h3 + p").TextContent);
        Assert.NotNull(Input(cut, "Street"));
        // Full name is no longer rendered, so the predicate form of `Last` inside `Input` finds no
        // match and throws.
        Assert.Throws<InvalidOperationException>(() => Input(cut, "Full name"));

        // The section's form edits the bound model's own Address.
        await Fill(cut, "Street", "Elm 2");
        Assert.Equal("Elm 2", person.Address.Street);
    }

    [Fact]
    public void ContinuousComponents_BuildTheTreeOverCollectionsArraysAndSelfReferences()
    {
        // Only `Name` feeds General; Addresses and Previous are listed, and the self-referencing
        // `Parent` is not.
        var cut = RenderHosted(Component<ContinuousFormCraftComponent<Household>>(("Model", new Household())));
        Assert.Equal(["General", "Addresses", "Previous"], Texts(cut, ".mud-treeview-item-content"));

        var cut2 = Render(Component<ContinuousFormCraftComponent2<Household>>(("Model", new Household())));
        // Here the collection and array properties give no section, leaving General only.
        Assert.Equal(["General"], Texts(cut2, ".mud-treeview-item-content"));
    }

    [Fact]
    public async Task NestedForm_Plain_SubmitsASectionWithTheRootModel()
    {
        var cut = RenderNested(GroupLayout.None);
        Assert.Equal(["General", "Address", "Company"], Texts(cut, ".form-node-title"));
        // With no layout, each section renders its own form: the General, Address and Company
        // nodes give three forms.
        Assert.Equal(3, cut.FindAll("form").Count);

        // Form index 1 is the Address section, so only its required Street is validated.
        await cut.FindAll("form")[1].SubmitAsync();
        Assert.Equal(["Street is required."], Messages(cut));
        Assert.Null(submitted);

        await Fill(cut, "Street", "Elm 2");
        await cut.FindAll("form")[1].SubmitAsync();
        // The section form submits the root `Person`, not the Address it edits.
        Assert.Same(person, submitted);
    }

    [Fact]
    public async Task NestedForm_Tabs_OneTabPerSection()
    {
        var cut = RenderNested(GroupLayout.Tabs);
        Assert.Equal(["General", "Address", "Company"], Texts(cut, ".mud-tab"));
        // Tabs render only the selected section's node, and the first section is selected by
        // default.
        Assert.Equal(["General"], Texts(cut, ".form-node-title"));

        await Click(cut, ".mud-tab", "Company");
        Assert.Equal(["Company"], Texts(cut, ".form-node-title"));
    }

    [Fact]
    public void NestedForm_Stepper_OneStepPerSection()
    {
        var cut = RenderNested(GroupLayout.Stepper);
        Assert.Equal(["General", "Address", "Company"], Texts(cut, ".mud-step-label-content"));
        // The stepper, like the tabs, shows only the first section's node until another step is
        // chosen.
        Assert.Equal(["General"], Texts(cut, ".form-node-title"));
    }

    [Fact]
    public async Task NestedForm_Sidebar_PicksASectionInTheDialogAtPhoneWidth()
    {
        // Without a browser the viewport reads as phone width: the section button replaces the tree.
        var cut = RenderNested(GroupLayout.Sidebar);
        Assert.Equal(["General"], Texts(cut, ".form-node-title"));

        // The section button's handler awaits the dialog's result, so only the dialog's list is waited for.
        _ = Click(cut, "button", "General");
        cut.WaitForElement(".mud-list-item");
        await Click(cut, ".mud-list-item", "Company");

        // The picked key reaches the layout after the dialog has closed.
        cut.WaitForAssertion(() => Assert.Equal(["Company"], Texts(cut, ".form-node-title")));
        // Node keys join `Root` with property names, so picking Company reports `Root.Company`.
        Assert.Equal("Root.Company", pickedOnDispatcher);
        await Fill(cut, "Company name", "Acme");
        await cut.Find("form").SubmitAsync();
        // The submit hands over the root model, whose Company now carries the filled name.
        Assert.Equal("Acme", submitted!.Company.CompanyName);
    }

    [Fact]
    public void NestedForm_SelectsAKnownKeyAndIgnoresAnUnknownOne()
    {
        var cut = RenderNested(GroupLayout.Tabs, "Root.Nowhere");
        // An unknown key selects nothing new, so the first section, General, stays shown.
        Assert.Equal(["General"], Texts(cut, ".form-node-title"));

        // Setting a known key as a new parameter switches the shown section to Company.
        cut.FindComponent<NestedFormCraftComponent<Person>>().Render(p => p.Add(c => c.SelectedNodeKey, "Root.Company"));
        Assert.Equal(["Company"], Texts(cut, ".form-node-title"));
    }

    [Fact]
    public void Renderer_RendersALeafWithoutChildrenThroughTheContextsProvider()
    {
        // Children null is a leaf; the snapshot feeds the EditContext and leaves the provider in place.
        var node = new FormNode("Root.Address", "Address", person.Address, 1, 0) { HasFields = true, Children = null };
        var context = new NestedFormRenderer.RenderContext(Services.GetRequiredService<IFormConfigurationProvider>(), false, null, null, null, false, Typo.h3, 0);
        var cut = RenderHosted(Component<NestedFormRenderer>(("Node", node), ("Context", context), ("NodeModelSnapshot", new Address())));

        Assert.Equal(["Address"], Texts(cut, ".form-node-title"));
        Assert.NotNull(Input(cut, "Street"));
        // `GetSubtree` of a leaf yields just the node itself.
        Assert.Equal([node], NestedFormRenderer.GetSubtree(node));
    }

    [Theory]
    [InlineData(typeof(TreeDialog))]
    [InlineData(typeof(InternalTreeDialog))]
    public async Task Dialog_ListsTopNodesAndClosesWithThePickedKey(Type dialogType)
    {
        string? picked = null;
        // The depth of 3 covers all three top-level sections of `Root`.
        var root = new NestedFormTreeBuilder().Build(new TreeBuilderTests.Root(), typeof(TreeBuilderTests.Root), 3);
        // The empty content renders only the providers, so the dialog shown below has a place in
        // the markup.
        var cut = RenderHosted(_ => { });
        // The handler's task completes on a pool thread; the dialog must still close on the renderer's dispatcher.
        var parameters = new DialogParameters { { "Nodes", root.TopLevelSections }, { "OnSelected", EventCallback.Factory.Create<string>(this, key => Task.Run(() => picked = key)) } };
        // The dialog is opened through `InvokeAsync`, so `ShowAsync` runs on the renderer's
        // dispatcher.
        var dialog = await cut.InvokeAsync(() => Services.GetRequiredService<IDialogService>().ShowAsync(dialogType, string.Empty, parameters, new DialogOptions()));

        // Level 2 sections under Zeta are not listed.
        Assert.Equal(["General", "Zeta", "Alpha"], Texts(cut, ".mud-list-item"));
        await Click(cut, ".mud-list-item", "Alpha");

        // Alpha is the `Display` name of the `Address` property, while the key uses the property
        // name.
        Assert.Equal("Root.Address", picked);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-list-item")));
        // The dialog's result data carries the same key the callback received.
        Assert.Equal("Root.Address", (await dialog.Result)!.Data);
    }
}
