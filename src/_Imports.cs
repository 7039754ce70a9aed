/*
 * Gathers shared using directives for the project's Razor components. The _Imports class and its
 * Execute method are empty and add no behaviour.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using FormCraft.ForMudBlazor;
using MudBlazor;
using MudBlazor.Services;
using System.ComponentModel.DataAnnotations;
using FormCraft;

#pragma warning disable

namespace Jalnovik.Blazor.DynamicForm
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
