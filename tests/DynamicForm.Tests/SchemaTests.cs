/*
 * Checks that `FromJson` accepts keys in any case and field types given by name in any case or by
 * number. It also checks that it reads the field groups, and that a numeric formSettings of 3
 * gives `ShowValidationSummary` plus `ShowRequiredIndicator`. Text that is only whitespace gives
 * null.
 */
using Jalnovik.Blazor.DynamicForm;

namespace DynamicForm.Tests;

public class SchemaTests
{
    [Fact]
    public void FromJson_ReadsFieldsGroupsAndSettings()
    {
        var schema = DynamicFormUtils.FromJson("""
            { "FORMSETTINGS": 3, "fields": [ { "name": "Bio", "type": "TEXTAREA", "textAreaLines": 4 }, { "name": "Age", "type": 3 } ],
              "fieldGroups": [ { "groupLabel": "About", "fields": [ "Bio" ] } ] }
            """)!;

        Assert.Equal(DynamicFormSettings.ShowValidationSummary | DynamicFormSettings.ShowRequiredIndicator, schema.FormSettings);
        Assert.Equal([FormFieldType.Textarea, FormFieldType.Number], schema.Fields.Select(f => f.Type));
        Assert.Equal(4, schema.Fields.First().TextAreaLines);
        Assert.Equal("About", Assert.Single(schema.FieldGroups).GroupLabel);
        Assert.Null(DynamicFormUtils.FromJson("  "));
    }
}
