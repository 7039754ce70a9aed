using System.ComponentModel.DataAnnotations;
using AngleSharp.Dom;
using Bunit;
using Jalnovik.Blazor.DynamicForm;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MudBlazor;
using MudBlazor.Services;

namespace DynamicForm.Tests;

/// <summary>A bUnit host with the services and providers the example app registers.</summary>
public abstract class TestHost : BunitContext, IAsyncLifetime
{
    protected TestHost()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // A loaded machine can take seconds for a render that waits on the one before.
        DefaultWaitTimeout = TimeSpan.FromSeconds(30);
        Services.AddMudServices();
        Services.AddSingleton<IDynamicFormBuilder, DynamicFormBuilder>();
        Services.AddSingleton<IFormConfigurationProvider, DefaultFormConfigurationProvider>();
    }

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    /// <summary>MudBlazor's services dispose only asynchronously.</summary>
    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    /// <summary>Renders the content beside MudBlazor's popover and dialog providers, as a layout does.</summary>
    protected IRenderedComponent<IComponent> RenderHosted(RenderFragment content) => Render(builder =>
    {
        builder.OpenComponent<MudPopoverProvider>(0);
        builder.CloseComponent();
        builder.OpenComponent<MudDialogProvider>(1);
        builder.CloseComponent();
        builder.AddContent(2, content);
    });

    protected static RenderFragment Component<TComponent>(params (string Name, object? Value)[] parameters) where TComponent : IComponent => builder =>
    {
        builder.OpenComponent<TComponent>(0);
        foreach (var (name, value) in parameters)
        {
            builder.AddAttribute(1, name, value);
        }

        builder.CloseComponent();
    };

    protected static IElement Input(IRenderedComponent<IComponent> cut, string label)
        => cut.FindAll(".mud-input-control").Last(c => c.QuerySelector("label")?.TextContent.Trim() == label).QuerySelector("input, textarea")!;

    // Each step awaits its own event and the render it causes, so the next step finds current markup.
    protected static Task Fill(IRenderedComponent<IComponent> cut, string label, string value) => Input(cut, label).ChangeAsync(value);

    protected static Task Check(IRenderedComponent<IComponent> cut, string label)
        => cut.FindAll(".mud-checkbox").Single(c => c.TextContent.Trim() == label).QuerySelector("input")!.ChangeAsync(true);

    protected static Task Click(IRenderedComponent<IComponent> cut, string selector, string text, int index = 0)
        => cut.FindAll(selector).Where(e => e.TextContent.Trim() == text).ElementAt(index).ClickAsync(new());

    protected static List<string> Messages(IRenderedComponent<IComponent> cut)
        => [.. cut.FindAll(".validation-message").Select(e => e.TextContent.Trim())];
}

/// <summary>Keeps every message logged, for warnings a job must give.</summary>
public sealed class ListLogger : ILogger
{
    public List<string> Messages { get; } = [];

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        => Messages.Add($"{logLevel}: {formatter(state, exception)}");
}

public enum Contact
{
    Email,
    Phone,
    Post,
}

/// <summary>A nested model: fields of its own in two groups, and two sections.</summary>
public class Person
{
    [Display(Name = "Full name", Prompt = "Jane Doe", Description = "As on the passport", Order = 2, GroupName = "Personal")]
    [Required]
    public string Name { get; set; } = string.Empty;

    [Display(Name = "Age", Order = 1, GroupName = "Personal")]
    public int Age { get; set; }

    [Display(Name = "Contact", GroupName = "Preferences")]
    public Contact Contact { get; set; }

    [Display(AutoGenerateField = false)]
    public string Hidden { get; set; } = string.Empty;

    [Display(Name = "Address", Description = "Where letters go")]
    public Address Address { get; set; } = new();

    [Display(Name = "Company")]
    public Company Company { get; set; } = new();
}

public class Address
{
    [Display(Name = "Street")]
    [Required]
    public string Street { get; set; } = string.Empty;
}

public class Company
{
    [Display(Name = "Company name")]
    public string CompanyName { get; set; } = string.Empty;
}
