/*
 * Code-behind for a Blazor page that loads a cloud instance summary when it starts and lets the
 * user add or delete instances. After each add or delete it reloads from the service, so the view
 * always shows the server's data. The add-form inputs are held in the underscore-prefixed fields.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class Cloud
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    private CloudSummaryDto? _data;
    private bool _loading = true;
    private bool _showAddForm = false;
    private string _cProvider = "AWS";
    private string _cName = "";
    private string _cRegion = "";
    private string _cClass = "";
    private int _cVCPUs = 4;
    private string _cEdition = "EnterpriseEdition";
    private string _cLicModel = "LicenseIncluded";
    private decimal _cMonthlyCost = 0;

    protected override async Task OnInitializedAsync() => await LoadAsync();

    private async Task LoadAsync()
    {
        // If the call throws, _data becomes null and _loading still turns false, so the loading
        // state ends either way.
        try { _data = await Api.GetCloudSummaryAsync(); } catch { _data = null; } finally { _loading = false; }
    }

    private async Task AddCloudInstance()
    {
        await Api.AddCloudInstanceAsync(_cProvider, _cName, _cRegion, _cClass, _cVCPUs, _cEdition, _cLicModel, _cMonthlyCost);
        _showAddForm = false;
        // Provider, edition and licence model keep their last values for the next entry.
        _cName = ""; _cRegion = ""; _cClass = ""; _cVCPUs = 4; _cMonthlyCost = 0;
        await LoadAsync();
    }

    private async Task DeleteCloud(Guid id)
    {
        await Api.DeleteCloudInstanceAsync(id);
        await LoadAsync();
    }

    private string FormatMoney(decimal amount)
    {
        // For example, 2,500,000 gives "2.5M" and 12,345 gives "12K".
        if (amount >= 1_000_000) return $"{amount/1_000_000:N1}M";
        if (amount >= 1_000) return $"{amount/1_000:N0}K";
        return $"{amount:N0}";
    }

    /// <summary>
    /// A null value shows as "0".
    /// </summary>
    private string FormatDecimal(decimal? val) => val.GetValueOrDefault().ToString("N0");

    private string GetProviderIcon(string provider) => provider switch
    {
        "AWS" => "🟠", "OCI" => "🔴", "Azure" => "🔵", "GCP" => "🟢", _ => "☁️"
    };

    private string CapFirst(string s) => string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s[1..];
}
