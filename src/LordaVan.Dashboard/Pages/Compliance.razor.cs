/*
 * Fetches the compliance overview once on initialization; _data stays null, which the page can
 * show as loading, until the call returns.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class Compliance
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    private ComplianceOverviewDto? _data;

    protected override async Task OnInitializedAsync() => _data = await Api.GetComplianceOverviewAsync();
}
