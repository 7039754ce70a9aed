/*
 * Sets up the demo host with Razor components in interactive server mode, MudBlazor services, and
 * one shared instance each of the dynamic form builder and the configuration provider. It then
 * maps antiforgery, static assets and the App root component.
 */
using DynamicForm.Demo.Components;
using Jalnovik.Blazor.DynamicForm;
using MudBlazor.Services;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddMudServices();
builder.Services.AddSingleton<IDynamicFormBuilder, DynamicFormBuilder>();
builder.Services.AddSingleton<IFormConfigurationProvider, DefaultFormConfigurationProvider>();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
