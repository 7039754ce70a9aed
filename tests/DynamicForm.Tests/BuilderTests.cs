/*
 * Checks that DynamicFormBuilder turns a JSON schema, parsed by DynamicFormUtils.FromJson, into a
 * FormCraft configuration over Order. Schema wraps a field list and a group list in fixed form
 * settings, and Build runs the builder with an optional ListLogger. The tests cover three cases.
 * Each known schema name becomes one field with its label, input type, options and enum renderer.
 * Unknown names are skipped with a warning, and mismatched types fall back to generic fields.
 * Field groups are copied into the configuration.
 */
using FormCraft;
using Jalnovik.Blazor.DynamicForm;

namespace DynamicForm.Tests;

public class BuilderTests
{
    public class Order
    {
        public string Email { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
        public int Count { get; set; }
        public bool Agree { get; set; }
        public string Colour { get; set; } = string.Empty;
        public Contact Contact { get; set; }
        public int Total { get; set; }
        public int? Guests { get; set; }
    }

    /// <summary>
    /// With the $$ raw string, single braces stay literal JSON and only {{fields}} and {{groups}}
    /// are interpolated.
    /// </summary>
    private static DynamicFormSchema Schema(string fields, string groups = "[]")
        => DynamicFormUtils.FromJson($$"""{ "formSettings": 3, "formCssClass": "order", "fields": {{fields}}, "fieldGroups": {{groups}} }""")!;

    /// <summary>
    /// The logger defaults to null, so most tests also show that the builder runs without one.
    /// </summary>
    private static IFormConfiguration<Order> Build(DynamicFormSchema schema, ListLogger? logger = null)
        => new DynamicFormBuilder().Build<Order>(schema, logger);

    [Fact]
    public void Build_BindsOneFieldPerSchemaField()
    {
        var config = Build(Schema("""
            [ { "name": "Email", "type": "email", "required": true }, { "name": "notes", "label": "Remarks", "type": "textarea", "textAreaLines": 5 },
              { "name": "Count", "type": "number" }, { "name": "Agree", "type": "checkbox" },
              { "name": "Colour", "type": "select", "options": [ { "value": "r", "label": "Red" } ] },
              { "name": "Contact", "type": "select", "options": [ { "value": "post", "label": "By post" } ] }, { "name": "Guests", "type": "number" } ]
            """));

        // The schema name "notes" binds to Notes, because FieldName comes from the model property,
        // not from the schema text.
        Assert.Equal(["Email", "Notes", "Count", "Agree", "Colour", "Contact", "Guests"], config.Fields.Select(f => f.FieldName));
        Assert.Equal(["Email", "Remarks", "Count", "Agree", "Colour", "Contact", "Guests"], config.Fields.Select(f => f.Label));
        // "select" leaves InputType null. Colour then carries Options and Contact carries an enum
        // renderer, while the int? Guests keeps "number".
        Assert.Equal(["email", "textarea", "number", "checkbox", null, null, "number"], config.Fields.Select(f => f.InputType));
        Assert.True(config.Fields[0].IsRequired);
        // textAreaLines is stored as the "rows" field attribute.
        Assert.Equal(5, config.Fields[1].AdditionalAttributes["rows"]);
        Assert.Equal([new SelectOption<string>("r", "Red")], config.Fields[4].Options!);
        Assert.IsType<EnumSelectFieldRenderer<Contact>>(config.Fields[5].CustomRenderer);
        // An enum select stores its options in the "EnumOptions" attribute instead of in Options.
        Assert.Equal([new SelectOption<string>("post", "By post")], (IEnumerable<SelectOption<string>>)config.Fields[5].AdditionalAttributes["EnumOptions"]);
        Assert.Equal(("order", true, true), (config.CssClass, config.ShowValidationSummary, config.ShowRequiredIndicator));
        // Without fieldGroups, Build does not produce the grouped configuration type.
        Assert.IsNotType<DynamicFormBuilder.CustomGroupedFormConfiguration<Order>>(config);
    }

    [Fact]
    public void Build_SkipsUnknownNamesAndFallsBackOnMismatches()
    {
        var logger = new ListLogger();
        // Missing is not an Order property. Total (int) is given "text" and Notes (string) is
        // given "number", and Colour is a select with no options.
        var config = Build(Schema("""
            [ { "name": "Missing", "type": "text" }, { "name": "Total", "type": "text" }, { "name": "Notes", "type": "number" },
              { "name": "Colour", "type": "select" },
              { "name": "Contact", "type": "select", "options": [ { "value": "Email", "label": "Mail" }, { "value": "email", "label": "Again" }, { "label": "Post" } ] } ]
            """), logger);

        Assert.Equal(["Total", "Notes", "Colour", "Contact"], config.Fields.Select(f => f.FieldName));
        Assert.Contains(logger.Messages, m => m.StartsWith("Warning") && m.Contains("Missing"));
        // Mismatched types and a select without options become generic fields: no input type, no options.
        Assert.All(config.Fields.Take(3), f => Assert.Equal((null, null, null), (f.InputType, f.Options, f.CustomRenderer)));
        // The case-insensitive repeat of "Email" is dropped, while the option that has only a
        // label is kept.
        Assert.Equal(["Mail", "Post"], ((IEnumerable<SelectOption<string>>)config.Fields[3].AdditionalAttributes["EnumOptions"]).Select(o => o.Label));
    }

    [Fact]
    public void Build_CopiesFieldGroupsOnce()
    {
        // The group lists a blank field name, which is left out of FieldNames.
        var schema = Schema("""[ { "name": "Email" }, { "name": "Count", "type": "number" } ]""", """[ { "groupLabel": "Contact", "fields": [ "Email", " " ] } ]""");
        var config = Assert.IsAssignableFrom<IGroupedFormConfiguration<Order>>(Build(schema));
        // Clearing the schema's list after Build leaves the configuration's group in place, so
        // Build copies the groups rather than sharing the list.
        schema.FieldGroups.Clear();

        var group = Assert.Single(config.FieldGroups);
        Assert.Equal("Contact", group.Name);
        Assert.Equal(["Email"], group.FieldNames);
        Assert.True(config.UseFieldGroups);
        Assert.Equal(2, config.Fields.Count);
        Assert.Equal("order", config.CssClass);
    }
}
