/*
 * Renders an enum-typed form field as a MudBlazor select over strings. The current value is shown
 * as its name, and each option becomes a select item. A user's choice is parsed back into the enum
 * and written to CurrentValue. Options come from an "EnumOptions" attribute when it yields any
 * items, and otherwise from the enum's names. A nullable enum is unwrapped to its underlying type,
 * both when listing options and when parsing.
 */
using FormCraft;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalnovik.Blazor.DynamicForm;

/// <summary>Custom MudSelect component used to render enum-backed dynamic-form fields.</summary>
internal sealed class EnumSelectFieldComponent<TModel, TValue> : FieldComponentBase<TModel, TValue>
{
    private string? CurrentValueText
    {
        get
        {
            var currentValue = CurrentValue;
            // A null value becomes null text, so the select shows no selection. Color.Red becomes
            // "Red", which matches the option values that Enum.GetNames produces.
            return currentValue is null ? null : currentValue.ToString();
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        var sequence = 0;
        // Options are resolved once per render, before the child fragment, so the item loop uses
        // that same list.
        var options = ResolveOptions();
        builder.OpenComponent<global::MudBlazor.MudSelect<string>>(sequence++);
        builder.AddAttribute(sequence++, "Label", Label);
        builder.AddAttribute(sequence++, "Value", CurrentValueText);
        builder.AddAttribute(sequence++, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSelectedValueChanged));
        builder.AddAttribute(sequence++, "Variant", global::MudBlazor.Variant.Outlined);
        builder.AddAttribute(sequence++, "Margin", global::MudBlazor.Margin.Dense);
        builder.AddAttribute(sequence++, "Dense", true);
        builder.AddAttribute(sequence++, "FullWidth", true);
        builder.AddAttribute(sequence++, "Disabled", IsDisabled);
        builder.AddAttribute(sequence++, "ReadOnly", IsReadOnly);

        // Placeholder and HelperText are passed only when they have non-whitespace text, so empty
        // values leave MudSelect's own defaults in place.
        if (!string.IsNullOrWhiteSpace(Placeholder))
        {
            builder.AddAttribute(sequence++, "Placeholder", Placeholder);
        }

        if (!string.IsNullOrWhiteSpace(HelpText))
        {
            builder.AddAttribute(sequence++, "HelperText", HelpText);
        }

        builder.AddAttribute(sequence++, "ChildContent", (RenderFragment)(childBuilder =>
        {
            var childSequence = 0;
            foreach (var option in options)
            {
                childBuilder.OpenComponent<global::MudBlazor.MudSelectItem<string>>(childSequence++);
                childBuilder.AddAttribute(childSequence++, "Value", option.Value);
                // The shown text is option.Label and the stored value is option.Value; for options
                // built from enum names, both are the name.
                childBuilder.AddAttribute(childSequence++, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(0, option.Label)));
                childBuilder.CloseComponent();
            }
        }));

        builder.CloseComponent();
    }

    private void OnSelectedValueChanged(string? value)
    {
        CurrentValue = ParseValue(value);
    }

    private static TValue? ParseValue(string? text)
    {
        var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        if (string.IsNullOrWhiteSpace(text))
        {
            // Empty or whitespace text gives default, which is null for a nullable enum and the
            // zero value for a plain enum.
            return default;
        }

        // Because ignoreCase is set, "red" parses to Red; Enum.Parse throws ArgumentException for
        // text that is neither a member name nor a number.
        return (TValue?)Enum.Parse(type, text, ignoreCase: true);
    }

    private IReadOnlyList<SelectOption<string>> ResolveOptions()
    {
        // The default is an empty array, and ToArray takes a snapshot. The ?? [] covers a null
        // result from GetAttribute.
        var options = GetAttribute<IEnumerable<SelectOption<string>>>("EnumOptions", Array.Empty<SelectOption<string>>())?.ToArray()
            ?? [];
        // An empty configured list falls through to the enum's names, so the select is not left
        // without items.
        if (options.Length > 0)
        {
            return options;
        }

        // For TValue of Color?, this resolves to Color, and GetNames returns its member names in
        // value order.
        var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        return Enum.GetNames(type)
            .Select(name => new SelectOption<string>(name, name))
            .ToArray();
    }
}
