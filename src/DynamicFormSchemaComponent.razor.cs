/*
 * Turns a DynamicFormSchema into a FormCraft configuration for TModel on each parameter update and
 * keeps it in FormConfig for the markup to render. Before building, a non-None FormSettings
 * parameter is written into the schema, so the builder sees the override. Valid submissions are
 * passed to the parent through OnValidSubmit. The sizing parameters are turned into an inline CSS
 * string by GenerateInlineStyle.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Jalnovik.ComponentModel.Blazor;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace Jalnovik.Blazor.DynamicForm;

[System.Obsolete("Not ready yet")]
/// <summary>
/// This is work in progress schema component.
/// </summary>
[InlineStyleParameters]
public partial class DynamicFormSchemaComponent<TModel> : ComponentBase, 
    IInlineStyleParameters where TModel : class, new()
{
    private TModel Model { get; set; } = new TModel();

    [Inject]
    private IDynamicFormBuilder DynamicFormBuilder { get; set; }
    [Inject]
    private ILogger<DynamicFormSchemaComponent<TModel>> Logger { get; set; }

    [Parameter,Required]
    public DynamicFormSchema Schema { get; set; }
    [Parameter,Required]
    public EventCallback<TModel> OnValidSubmit { get; set; }
    [Parameter]
    public string SubmitButtonLabel { get; set; }

    [Parameter]
    public bool ShowSubmitButton { get; set; } = true;

    protected FormCraft.IFormConfiguration<TModel> FormConfig
    {
        get;
        private set;
    }
    /// <summary>
    /// Rebuilds on every parameter change. On failure, FormConfig is cleared, the exception is
    /// logged (if a logger was injected) and then rethrown, so the error reaches the renderer.
    /// </summary>
    protected override void OnParametersSet()
    {
        try
        {
            // The override mutates the schema object the parent passed in, so the parent's schema
            // keeps the new settings after this call. A None parameter leaves the schema's
            // settings untouched.
            if (Schema != null && FormSettings != DynamicFormSettings.None)
            {
                Schema.FormSettings = FormSettings;
            }
            FormConfig = DynamicFormBuilder.Build<TModel>(Schema, Logger);
        }
        catch (Exception ex)
        {
            FormConfig = null;
            Logger?.LogError(ex, "Failed to build dynamic form configuration from schema.");
            throw;
        }
    }

    /// <summary>
    /// Although OnValidSubmit carries [Required], the HasDelegate check still skips the call when
    /// nothing is bound.
    /// </summary>
    protected async Task HandleValidSubmit(TModel model)
    {
        if (OnValidSubmit.HasDelegate)
        {
            await OnValidSubmit.InvokeAsync(model).ConfigureAwait(false);
        }
    }

    [Parameter]
    public string Width { get; set; }

    [Parameter]
    public string MaxHeight { get; set; }

    [Parameter]
    public string Height { get; set; }

    [Parameter]
    public string Padding { get; set; }

    [Parameter]
    public string Margin { get; set; }

    [Parameter]
    public string MaxWidth { get; set; } = "100%";

    [Parameter]
    public DynamicFormSettings FormSettings { get; set; } = DynamicFormSettings.None;

    [Parameter]
    public string CssClasses { get; set; }

    #region IInlineStyleParameters
    /// <summary>
    /// Order is fixed and null or empty values are skipped. With only the defaults, the result is
    /// "max-width:100%;".
    /// </summary>
    public string GenerateInlineStyle()
    {
        var styles = new StringBuilder();
        if (!string.IsNullOrEmpty(MaxWidth)) styles.Append($"max-width:{MaxWidth};");
        if (!string.IsNullOrEmpty(Width)) styles.Append($"width:{Width};");
        if (!string.IsNullOrEmpty(MaxHeight)) styles.Append($"max-height:{MaxHeight};");
        if (!string.IsNullOrEmpty(Height)) styles.Append($"height:{Height};");
        if (!string.IsNullOrEmpty(Padding)) styles.Append($"padding:{Padding};");
        if (!string.IsNullOrEmpty(Margin)) styles.Append($"margin:{Margin};");

        return styles.ToString();
    }
    #endregion IInlineStyleParameters
}
