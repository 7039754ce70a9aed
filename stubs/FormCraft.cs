// Stand-in for the FormCraft package, which no registry here serves. Only the members this
// project calls, written from those callers: a fluent builder that records field settings into a
// form configuration, read back by the FormCraftComponent stand-in in FormCraft.ForMudBlazor.cs.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;

namespace FormCraft;

/// <summary>How fields are laid out; nothing here reads it.</summary>
public enum FormLayout
{
    Vertical,
}

/// <summary>A dependency between fields; carried along, never evaluated here.</summary>
public interface IFieldDependency<TModel>;

/// <summary>Form security settings; carried along, never evaluated here.</summary>
public interface IFormSecurity;

/// <summary>An option of a select: the value stored in the model and the label shown.</summary>
public sealed record SelectOption<T>(T Value, string Label);

/// <summary>One configured field, bound to a model property.</summary>
public interface IFieldConfiguration<TModel, out TValue> : IFieldConfiguration;

/// <summary>A configured field's settings, whatever its model.</summary>
public interface IFieldConfiguration
{
    string FieldName { get; }
    PropertyInfo Property { get; }
    string? Label { get; }
    string? Placeholder { get; }
    string? HelpText { get; }
    string? InputType { get; }
    bool IsRequired { get; }
    bool IsDisabled { get; }
    bool IsReadOnly { get; }
    IReadOnlyList<SelectOption<string>>? Options { get; }
    ICustomFieldRenderer? CustomRenderer { get; }
    Dictionary<string, object> AdditionalAttributes { get; }
}

/// <summary>The whole form: its fields and form-level settings.</summary>
public interface IFormConfiguration<TModel>
{
    List<IFieldConfiguration<TModel, object>> Fields { get; }
    Dictionary<string, List<IFieldDependency<TModel>>> FieldDependencies { get; }
    string CssClass { get; }
    bool ShowValidationSummary { get; }
    bool ShowRequiredIndicator { get; }
    string RequiredIndicator { get; }
    IFormSecurity? Security { get; }
    FormLayout Layout { get; }
}

/// <summary>A configuration whose fields are shown in named groups.</summary>
public interface IGroupedFormConfiguration<TModel> : IFormConfiguration<TModel>
{
    bool UseFieldGroups { get; }
    List<FieldGroup<TModel>> FieldGroups { get; }
}

/// <summary>The settable configuration that FormBuilder fills.</summary>
public class FormConfiguration<TModel> : IGroupedFormConfiguration<TModel>
{
    public List<IFieldConfiguration<TModel, object>> Fields { get; set; } = [];
    public Dictionary<string, List<IFieldDependency<TModel>>> FieldDependencies { get; set; } = [];
    public string CssClass { get; set; } = string.Empty;
    public bool ShowValidationSummary { get; set; }
    public bool ShowRequiredIndicator { get; set; }
    public string RequiredIndicator { get; set; } = "*";
    public IFormSecurity? Security { get; set; }
    public FormLayout Layout { get; set; }
    public bool UseFieldGroups { get; set; }
    public List<FieldGroup<TModel>> FieldGroups { get; set; } = [];
}

/// <summary>A named group of fields, shown together.</summary>
public class FieldGroup<TModel>
{
    public string Name { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;
    public int Columns { get; set; } = 1;
    public string CssClass { get; set; } = string.Empty;
    public int Order { get; set; }
    public bool ShowCard { get; set; }
    public int CardElevation { get; set; }
    public List<string> FieldNames { get; set; } = [];
}

internal sealed class FieldConfiguration<TModel>(PropertyInfo property) : IFieldConfiguration<TModel, object>
{
    public string FieldName => Property.Name;
    public PropertyInfo Property { get; } = property;
    public string? Label { get; set; }
    public string? Placeholder { get; set; }
    public string? HelpText { get; set; }
    public string? InputType { get; set; }
    public bool IsRequired { get; set; }
    public bool IsDisabled { get; set; }
    public bool IsReadOnly { get; set; }
    public IReadOnlyList<SelectOption<string>>? Options { get; set; }
    public ICustomFieldRenderer? CustomRenderer { get; set; }
    public Dictionary<string, object> AdditionalAttributes { get; } = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>Sets up one field; returned by FormBuilder.AddField's callback.</summary>
public sealed class FieldBuilder<TModel, TValue>
{
    private readonly FieldConfiguration<TModel> field;

    internal FieldBuilder(FieldConfiguration<TModel> field) => this.field = field;

    public FieldBuilder<TModel, TValue> WithLabel(string label) { field.Label = label; return this; }

    public FieldBuilder<TModel, TValue> WithPlaceholder(string placeholder) { field.Placeholder = placeholder; return this; }

    public FieldBuilder<TModel, TValue> WithHelpText(string helpText) { field.HelpText = helpText; return this; }

    public FieldBuilder<TModel, TValue> Required() { field.IsRequired = true; return this; }

    /// <summary>"email", "textarea", "number" or "checkbox".</summary>
    public FieldBuilder<TModel, TValue> WithInputType(string inputType) { field.InputType = inputType; return this; }

    public FieldBuilder<TModel, TValue> WithAttribute(string name, object value) { field.AdditionalAttributes[name] = value; return this; }

    public FieldBuilder<TModel, TValue> WithOptions(params SelectOption<string>[] options) { field.Options = options; return this; }

    /// <summary>The renderer draws the field itself instead of the built-in inputs.</summary>
    public FieldBuilder<TModel, TValue> WithCustomRenderer(ICustomFieldRenderer renderer) { field.CustomRenderer = renderer; return this; }
}

/// <summary>Builds a form configuration field by field.</summary>
public sealed class FormBuilder<TModel> where TModel : new()
{
    private readonly FormConfiguration<TModel> configuration = new();

    private FormBuilder()
    {
    }

    public static FormBuilder<TModel> Create() => new();

    public FormBuilder<TModel> WithCssClass(string cssClass) { configuration.CssClass = cssClass; return this; }

    public FormBuilder<TModel> ShowValidationSummary(bool show) { configuration.ShowValidationSummary = show; return this; }

    public FormBuilder<TModel> ShowRequiredIndicator(bool show, string indicator)
    {
        configuration.ShowRequiredIndicator = show;
        configuration.RequiredIndicator = indicator;
        return this;
    }

    /// <summary>
    /// Adds a field for the property the expression names; a conversion such as
    /// <c>x => (object)x.Age</c> still binds to Age.
    /// </summary>
    public FormBuilder<TModel> AddField<TValue>(Expression<Func<TModel, TValue>> expression, Action<FieldBuilder<TModel, TValue>>? configure = null)
    {
        var body = expression.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : expression.Body;
        if (body is not MemberExpression { Member: PropertyInfo property })
        {
            throw new ArgumentException("The expression must name a property of the model.", nameof(expression));
        }

        var field = new FieldConfiguration<TModel>(property);
        configure?.Invoke(new FieldBuilder<TModel, TValue>(field));
        configuration.Fields.Add(field);
        return this;
    }

    public IFormConfiguration<TModel> Build() => configuration;
}

public static class FormBuilderExtensions
{
    /// <summary>Adds a select over a string property; each option is (value, label).</summary>
    public static FormBuilder<TModel> AddDropdownField<TModel>(this FormBuilder<TModel> builder, Expression<Func<TModel, string>> expression, string label, params (string Value, string Label)[] options)
        where TModel : new()
        => builder.AddField(expression, field => field.WithLabel(label).WithOptions([.. options.Select(o => new SelectOption<string>(o.Value, o.Label))]));
}

/// <summary>What a custom renderer gets: the model, the field's settings and its value.</summary>
public interface IFieldRenderContext
{
    object Model { get; }
    IFieldConfiguration Field { get; }
    object? CurrentValue { get; }
    void SetValue(object? value);
}

/// <summary>Draws a field in place of the built-in inputs.</summary>
public interface ICustomFieldRenderer
{
    RenderFragment Render(IFieldRenderContext context);
}

public abstract class CustomFieldRendererBase<TValue> : ICustomFieldRenderer
{
    public abstract RenderFragment Render(IFieldRenderContext context);
}

/// <summary>Base of a component that renders one field through a render context.</summary>
public abstract class FieldComponentBase<TModel, TValue> : ComponentBase
{
    [Parameter]
    public IFieldRenderContext Context { get; set; } = null!;

    protected TValue? CurrentValue
    {
        get => Context.CurrentValue is TValue value ? value : default;
        set => Context.SetValue(value);
    }

    protected string? Label => Context.Field.Label;

    protected string? Placeholder => Context.Field.Placeholder;

    protected string? HelpText => Context.Field.HelpText;

    protected bool IsDisabled => Context.Field.IsDisabled;

    protected bool IsReadOnly => Context.Field.IsReadOnly;

    protected T GetAttribute<T>(string name, T defaultValue)
        => Context.Field.AdditionalAttributes.TryGetValue(name, out var value) && value is T typed ? typed : defaultValue;
}
