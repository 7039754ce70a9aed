/*
 * Reads a JSON schema with a select field bound to the enum property of `BuilderTests.Order`, then
 * opens the select with a mouse-down on its control. It picks an option from the popover list and
 * checks the enum member that reaches `OnValidSubmit`.
 */
using Bunit;
using Jalnovik.Blazor.DynamicForm;
using Microsoft.AspNetCore.Components;

namespace DynamicForm.Tests;

public class EnumSelectTests : TestHost
{
    [Fact]
    public async Task SchemaSelect_OnAnEnumProperty_SetsThePickedMember()
    {
        BuilderTests.Order? submitted = null;
        var schema = DynamicFormUtils.FromJson("""
            { "fields": [ { "name": "Contact", "label": "Contact", "type": "select",
              "options": [ { "value": "phone", "label": "By phone" }, { "value": "post", "label": "By post" } ] } ] }
            """);
        var cut = RenderHosted(Component<DynamicFormSchemaComponent<BuilderTests.Order>>(
            ("Schema", schema), ("OnValidSubmit", EventCallback.Factory.Create<BuilderTests.Order>(this, m => submitted = m))));

        await cut.Find("div.mud-input-control.mud-select").MouseDownAsync(new());
        // The list items are listed in the schema's option order with their labels, not their
        // values.
        Assert.Equal(["By phone", "By post"], cut.FindAll("div.mud-list-item").Select(e => e.TextContent.Trim()));
        await Click(cut, "div.mud-list-item", "By post");
        await cut.Find("form").SubmitAsync();

        // The option value "post" names the member in another case.
        Assert.Equal(Contact.Post, submitted!.Contact);
    }
}
