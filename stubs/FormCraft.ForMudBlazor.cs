// Stand-in for the FormCraft.ForMudBlazor package, which no registry here serves. Only the members
// this project calls, written from those callers: FormCraftComponent renders a FormCraft
// configuration with MudBlazor's own inputs, checks required fields and submits the model.
using System.ComponentModel;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace FormCraft.ForMudBlazor;

/// <summary>Renders a form over <see cref="Model"/> from its <see cref="Configuration"/>.</summary>
public class FormCraftComponent<TModel> : ComponentBase where TModel : new()
{
    private readonly Dictionary<string, string> errors = new(StringComparer.OrdinalIgnoreCase);
    private EditContext? editContext;

    [Parameter] public TModel Model { get; set; } = new();
    [Parameter] public IFormConfiguration<TModel>? Configuration { get; set; }
    [Parameter] public EventCallback<TModel> OnValidSubmit { get; set; }
    [Parameter] public EventCallback<EditContext> OnEditContextCreated { get; set; }
    [Parameter] public EventCallback<(string FieldPath, object? Value)> OnFieldChanged { get; set; }
    [Parameter] public bool ShowSubmitButton { get; set; } = true;
    [Parameter] public string? SubmitButtonText { get; set; } = "Submit";
    [Parameter] public string? SubmitButtonClass { get; set; }
    [Parameter] public string? SubmittingText { get; set; } = "Submitting...";
    [Parameter] public bool IsSubmitting { get; set; }
    [Parameter] public RenderFragment? BeforeForm { get; set; }
    [Parameter] public RenderFragment? AfterForm { get; set; }

    private IEnumerable<IFieldConfiguration<TModel, object>> Fields => Configuration?.Fields ?? [];

    protected override async Task OnParametersSetAsync()
    {
        if (editContext is null || !ReferenceEquals(editContext.Model, Model))
        {
            editContext = new EditContext(Model!);
            errors.Clear();
            await OnEditContextCreated.InvokeAsync(editContext);
        }
    }

    /// <summary>Checks every required field, shows the messages and tells whether the form is valid.</summary>
    public bool Validate()
    {
        errors.Clear();
        foreach (var field in Fields.Where(f => f.IsRequired && IsEmpty(f.Property.GetValue(Model))))
        {
            errors[field.FieldName] = $"{field.Label ?? field.FieldName} is required.";
        }

        StateHasChanged();
        return errors.Count == 0;
    }

    private static bool IsEmpty(object? value) => value is null or false || value is string text && string.IsNullOrWhiteSpace(text);

    private async Task SubmitAsync()
    {
        if (Validate())
        {
            await OnValidSubmit.InvokeAsync(Model);
        }
    }

    private async Task SetValueAsync(IFieldConfiguration<TModel, object> field, object? value)
    {
        field.Property.SetValue(Model, value);
        editContext?.NotifyFieldChanged(new FieldIdentifier(Model!, field.FieldName));
        if (errors.Count > 0)
        {
            Validate();
        }

        await OnFieldChanged.InvokeAsync((field.FieldName, value));
        StateHasChanged();
    }

    /// <summary>Converts typed text to the property's type; text that does not convert is ignored.</summary>
    private Task SetTextAsync(IFieldConfiguration<TModel, object> field, string? text)
    {
        var type = field.Property.PropertyType;
        object? value;
        if (type == typeof(string))
        {
            value = text;
        }
        else if (string.IsNullOrWhiteSpace(text))
        {
            value = type.IsValueType && Nullable.GetUnderlyingType(type) is null ? Activator.CreateInstance(type) : null;
        }
        else
        {
            try
            {
                value = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text.Trim());
            }
            catch (Exception ex) when (ex is FormatException or NotSupportedException or ArgumentException)
            {
                return Task.CompletedTask;
            }
        }

        return SetValueAsync(field, value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, BeforeForm);
        builder.OpenComponent<EditForm>(1);
        builder.AddAttribute(2, "EditContext", editContext);
        builder.AddAttribute(3, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitAsync));
        builder.AddAttribute(4, "class", Configuration?.CssClass);
        builder.AddAttribute(5, "ChildContent", (RenderFragment<EditContext>)(_ => RenderFormContent));
        builder.CloseComponent();
        builder.AddContent(6, AfterForm);
    }

    private void RenderFormContent(RenderTreeBuilder builder)
    {
        if (Configuration?.ShowValidationSummary == true && errors.Count > 0)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddAttribute(1, "Severity", Severity.Error);
            builder.AddAttribute(2, "Class", "mb-4 validation-summary");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(summary =>
            {
                foreach (var message in errors.Values)
                {
                    summary.OpenElement(0, "div");
                    summary.AddContent(1, message);
                    summary.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        var fields = Fields.ToList();
        if (Configuration is IGroupedFormConfiguration<TModel> { UseFieldGroups: true } grouped)
        {
            foreach (var group in grouped.FieldGroups.OrderBy(g => g.Order))
            {
                var members = fields.Where(f => group.FieldNames.Contains(f.FieldName, StringComparer.OrdinalIgnoreCase)).ToList();
                fields.RemoveAll(members.Contains);
                builder.OpenComponent<MudCard>(10);
                builder.AddAttribute(11, "Elevation", group.ShowCard ? group.CardElevation : 0);
                builder.AddAttribute(12, "Outlined", !group.ShowCard);
                builder.AddAttribute(13, "Class", $"pa-4 mb-4 {group.CssClass}");
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudText>(0);
                    card.AddAttribute(1, "Typo", Typo.h6);
                    card.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddContent(0, group.Name)));
                    card.CloseComponent();
                    members.ForEach(field => RenderField(card, field));
                }));
                builder.CloseComponent();
            }
        }

        fields.ForEach(field => RenderField(builder, field));

        if (ShowSubmitButton)
        {
            builder.OpenComponent<MudButton>(20);
            builder.AddAttribute(21, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(22, "Variant", Variant.Filled);
            builder.AddAttribute(23, "Color", Color.Primary);
            builder.AddAttribute(24, "Class", SubmitButtonClass);
            builder.AddAttribute(25, "Disabled", IsSubmitting);
            var text = IsSubmitting ? SubmittingText : string.IsNullOrEmpty(SubmitButtonText) ? "Submit" : SubmitButtonText;
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        }
    }

    private void RenderField(RenderTreeBuilder builder, IFieldConfiguration<TModel, object> field)
    {
        var propertyType = field.Property.PropertyType;
        var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
        var value = field.Property.GetValue(Model);
        var label = field.Label ?? field.FieldName;
        if (field.IsRequired && Configuration?.ShowRequiredIndicator == true)
        {
            label = $"{label} {Configuration.RequiredIndicator}";
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-4");
        if (field.CustomRenderer is not null)
        {
            builder.AddContent(2, field.CustomRenderer.Render(new FieldRenderContext(this, field)));
        }
        else if (type == typeof(bool))
        {
            builder.OpenComponent<MudCheckBox<bool>>(3);
            builder.AddAttribute(4, "Label", label);
            builder.AddAttribute(5, "Value", value is true);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => SetValueAsync(field, v)));
            builder.AddAttribute(7, "Disabled", field.IsDisabled);
            builder.AddAttribute(8, "ReadOnly", field.IsReadOnly);
            builder.CloseComponent();
        }
        else if (field.Options is { Count: > 0 } options)
        {
            builder.OpenComponent<MudSelect<string>>(10);
            AddInputAttributes(builder, field, label, value);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var option in options)
                {
                    items.OpenComponent<MudSelectItem<string>>(0);
                    items.AddAttribute(1, "Value", option.Value);
                    items.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, option.Label)));
                    items.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
        else
        {
            var numeric = Type.GetTypeCode(type) is >= TypeCode.SByte and <= TypeCode.Decimal;
            builder.OpenComponent<MudTextField<string>>(20);
            AddInputAttributes(builder, field, label, value);
            builder.AddAttribute(21, "InputType", field.InputType switch
            {
                "email" => InputType.Email,
                "number" => InputType.Number,
                _ => numeric ? InputType.Number : InputType.Text,
            });
            if (field.InputType == "textarea")
            {
                builder.AddAttribute(22, "Lines", field.AdditionalAttributes.TryGetValue("rows", out var rows) ? Convert.ToInt32(rows, CultureInfo.InvariantCulture) : 3);
            }

            builder.CloseComponent();
        }

        if (errors.TryGetValue(field.FieldName, out var message))
        {
            builder.OpenComponent<MudText>(30);
            builder.AddAttribute(31, "Typo", Typo.caption);
            builder.AddAttribute(32, "Color", Color.Error);
            builder.AddAttribute(33, "Class", "validation-message");
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(0, message)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void AddInputAttributes(RenderTreeBuilder builder, IFieldConfiguration<TModel, object> field, string label, object? value)
    {
        builder.AddAttribute(40, "Label", label);
        builder.AddAttribute(41, "Value", Convert.ToString(value, CultureInfo.InvariantCulture));
        builder.AddAttribute(42, "ValueChanged", EventCallback.Factory.Create<string>(this, text => SetTextAsync(field, text)));
        builder.AddAttribute(43, "Placeholder", field.Placeholder);
        builder.AddAttribute(44, "HelperText", field.HelpText);
        builder.AddAttribute(45, "Variant", Variant.Outlined);
        builder.AddAttribute(46, "Disabled", field.IsDisabled);
        builder.AddAttribute(47, "ReadOnly", field.IsReadOnly);
    }

    private sealed class FieldRenderContext(FormCraftComponent<TModel> form, IFieldConfiguration<TModel, object> configuration) : IFieldRenderContext
    {
        public object Model => form.Model!;

        public IFieldConfiguration Field => configuration;

        public object? CurrentValue => configuration.Property.GetValue(form.Model);

        public void SetValue(object? value) => _ = form.InvokeAsync(() => form.SetValueAsync(configuration, value));
    }
}
