/*
 * Loads company details from the local API into an editable DTO, saves them back, and tracks
 * saving, saved and error flags, notifying shared app state after a successful save.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Core.DTOs;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class CompanyInfo : ComponentBase
{
    [Inject] private AppStateService AppState { get; set; } = default!;
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    /// <summary>
    /// Stays an empty DTO if the API returns null, so the form has an object to bind.
    /// </summary>
    private CompanyInfoDto _info = new();

    private bool _saving;
    private bool _saved;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        var ci = await Api.GetCompanyInfoAsync();
        if (ci is not null)
            _info = ci;
    }

    private async Task SaveInfo()
    {
        _saving = true;
        _saved = false;
        _error = null;
        try
        {
            await Api.SaveCompanyInfoAsync(_info);
            _saved = true;
            AppState.NotifyCompanyInfoChanged();
            // Clears the saved flag after three seconds; the continuation runs off the renderer,
            // so StateHasChanged goes through InvokeAsync.
            _ = Task.Delay(3000).ContinueWith(_ => { _saved = false; InvokeAsync(StateHasChanged); });
        }
        catch (Exception ex) { _error = ex.GetBaseException().Message; }
        finally { _saving = false; }
    }
}
