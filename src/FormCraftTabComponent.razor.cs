/*
 * Shows one FormCraft form per tab for a TModel and raises OnSubmit only when each tab's form
 * validates. SafePanelIndex, OnParametersSet and OnAfterRender all reset an active panel index
 * above Tabs.Count back to 0. The index equal to Tabs.Count is the panel after the last tab.
 * Validation always goes through each tab's FormRef, which SubmitForm, IsFormComplete and
 * GetValidationBadge rely on.
 */
using FormCraft;
using FormCraft.ForMudBlazor;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Jalnovik.Blazor.DynamicForm;


[Obsolete("Not ready yet")]
public partial class FormCraftTabComponent<TModel> : ComponentBase where TModel : class, new()
{
    [Parameter] public TModel Model { get; set; }
    [Parameter] public IReadOnlyList<FormCraftTabConfig> Tabs { get; set; }
    [Parameter] public EventCallback OnSubmit { get; set; }

    protected bool IsSubmitted { get; set; }
    private int activePanelIndex;
    /// <summary>
    /// Any index past Tabs.Count (the "Review &amp; Submit" panel), and any index when there are no
    /// tabs, reads and stores as 0.
    /// </summary>
    protected int SafePanelIndex
    {
        get
        {
            if (Tabs == null || Tabs.Count == 0 || activePanelIndex > Tabs.Count)
            {
                return 0;
            }
            return activePanelIndex;
        }
        set
        {
            if (Tabs == null || Tabs.Count == 0)
            {
                activePanelIndex = 0;
            }
            else
            {
                // With three tabs, 3 is kept as the panel after the last tab, while 4 is stored as
                // 0.
                activePanelIndex = value > Tabs.Count ? 0 : value;
            }
        }
    }

    protected override void OnParametersSet()
    {
        // Reset panel index when configuration changes
        if (Tabs == null || Tabs.Count == 0)
        {
            activePanelIndex = 0;
        }
        else if (activePanelIndex > Tabs.Count)
        {
            activePanelIndex = 0;
        }
    }

    /// <summary>
    /// Assigning the field here does not request a re-render, so a reset shows only on the next
    /// render.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        // Safety check in case something invalidates the index after render
        if (Tabs == null || Tabs.Count == 0)
        {
            activePanelIndex = 0;
        }
        else if (activePanelIndex > Tabs.Count)
        {
            activePanelIndex = 0;
        }
    }

    protected bool IsFormComplete()
    {
        // A null Tabs gives false, but an empty list gives true, because All over no items is
        // true. A tab whose FormRef is null counts as invalid, and checking stops at the first
        // failure.
        return Tabs != null && Tabs.All(tab => tab.FormRef?.Validate() ?? false);
    }

    protected async Task SubmitForm()
    {
        bool allValid = true;

        if (Tabs != null && Tabs.Count > 0)
        {
            // Tabs are checked in order, and the first invalid one becomes the active panel. Later
            // tabs are not validated in that pass.
            for (int i = 0; i < Tabs.Count; i++)
            {
                if (!(Tabs[i].FormRef?.Validate() ?? false))
                {
                    activePanelIndex = i;
                    allValid = false;
                    break;
                }
            }
        }
        else
        {
            allValid = true; // No tabs means nothing to validate
        }

        if (allValid)
        {
            // Set before the callback runs, so it stays true even if OnSubmit throws.
            IsSubmitted = true;
            if (OnSubmit.HasDelegate)
            {
                await OnSubmit.InvokeAsync().ConfigureAwait(false);
            }
        }
    }

    protected string GetValidationBadge()
    {
        // Runs validation on the tab forms each time it is called, so the badge reflects the
        // current form state rather than a stored result.
        return IsFormComplete() ? Icons.Material.Filled.Check : null;
    }
    public class FormCraftTabConfig
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public IFormConfiguration<TModel> Config { get; set; }
        public FormCraftComponent<TModel> FormRef { get; set; }
    }
}
