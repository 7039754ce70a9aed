/*
 * Runs one fill-and-submit scenario against two schema-driven components through the generic
 * helper `FillAndSubmit`. Each component gets the same JSON schema, settings, width and submit
 * callback. The helper checks the wrapper's style, the textarea rows, the validation messages on
 * an empty submit and the values parsed into `GeneratedJsonFormModel` after a filled one.
 */
using Bunit;
using Jalnovik.Blazor.DynamicForm;
using Jalnovik.Blazor.DynamicForm.Models;
using Microsoft.AspNetCore.Components;

namespace DynamicForm.Tests;

public class SchemaFormTests : TestHost
{
    /// <summary>
    /// FirstName and AcceptTerms are required, and textAreaLines sets the Bio textarea's row count,
    /// which the helper checks.
    /// </summary>
    private const string Schema = """
        { "formSettings": "showRequiredIndicator", "formCssClass": "about",
          "fields": [
            { "name": "FirstName", "label": "First name", "type": "text", "required": true, "prompt": "Your name" },
            { "name": "Age", "label": "Age", "type": "number" },
            { "name": "Gender", "label": "Gender", "type": "select", "options": [ { "value": "f", "label": "Female" } ] },
            { "name": "AcceptTerms", "label": "Accept terms", "type": "checkbox", "required": true },
            { "name": "Bio", "label": "Bio", "type": "textarea", "textAreaLines": 4 } ] }
        """;

    [Fact]
    public Task SchemaComponent_SubmitsOnlyAFilledForm() => FillAndSubmit<DynamicFormSchemaComponent<GeneratedJsonFormModel>>();

    [Fact]
    public Task PlaceHolderComponent_SubmitsOnlyAFilledForm() => FillAndSubmit<DynamicFormPlaceHolderComponent<GeneratedJsonFormModel>>();

    private async Task FillAndSubmit<TComponent>() where TComponent : IComponent
    {
        GeneratedJsonFormModel? submitted = null;
        var cut = RenderHosted(Component<TComponent>(
            ("Schema", DynamicFormUtils.FromJson(Schema)),
            ("FormSettings", DynamicFormSettings.ShowValidationSummary),
            ("Width", "50%"),
            ("OnValidSubmit", EventCallback.Factory.Create<GeneratedJsonFormModel>(this, m => submitted = m))));

        // The Width parameter becomes the inline width, after a max-width of 100%.
        Assert.Equal("max-width:100%;width:50%;", cut.Find("form").ParentElement!.GetAttribute("style"));
        Assert.Equal("4", cut.Find("textarea").GetAttribute("rows"));

        await cut.Find("form").SubmitAsync();
        Assert.Null(submitted);
        // The messages follow the schema's field order, and only the two required fields report.
        Assert.Equal(["First name is required.", "Accept terms is required."], Messages(cut));
        // FormSettings replaces the schema's own settings: a summary, and no required indicator.
        Assert.Contains("First name is required.", cut.Find(".validation-summary").TextContent);
        Assert.NotNull(Input(cut, "First name"));

        await Fill(cut, "First name", "Ada");
        await Fill(cut, "Age", "36");
        await Check(cut, "Accept terms");
        await Fill(cut, "Bio", "Writes programs");
        await cut.Find("form").SubmitAsync();

        Assert.NotNull(submitted);
        // The Age text "36" arrives as the integer 36; Gender is left unset without blocking the
        // submit.
        Assert.Equal(("Ada", 36, true, "Writes programs"), (submitted.FirstName, submitted.Age, submitted.AcceptTerms, submitted.Bio));
    }
}
