/*
 * Lists licence entitlements, adds one from the form fields and deletes by id, reloading the list
 * after each change. An InvalidOperationException from adding is shown as _error, and the form
 * stays open with its values. Product and metric keep their last choice between additions, while
 * quantity, contract, support expiry and unit price reset.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class Entitlements
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    private List<EntitlementDto>? _items;
    private bool _showAddForm;
    private string? _error;
    private string _product = "Oracle Database Enterprise Edition";
    private string _metric = "ProcessorBased";
    private int _quantity = 1;
    private string? _contract;
    private DateTime? _supportExpiry;
    private decimal? _unitPrice;

    protected override async Task OnInitializedAsync() => await LoadAsync();

    private async Task LoadAsync() => _items = await Api.GetEntitlementsAsync();

    private async Task AddAsync()
    {
        // Clears any earlier message so a successful add shows no stale error.
        _error = null;
        try
        {
            await Api.AddEntitlementAsync(_product, _metric, _quantity, _contract, _supportExpiry, _unitPrice);
            _showAddForm = false;
            // Only the per-entitlement fields reset; the chosen product and metric stay for the
            // next entry.
            _quantity = 1; _contract = null; _supportExpiry = null; _unitPrice = null;
            await LoadAsync();
        }
        catch (InvalidOperationException ex) { _error = ex.Message; }
    }

    private async Task DeleteAsync(Guid id)
    {
        await Api.DeleteEntitlementAsync(id);
        await LoadAsync();
    }

    /// <summary>
    /// Only "NamedUserPlus" gets the named-user label; any other metric string, including unknown
    /// ones, shows as processor-based.
    /// </summary>
    private string MetricLabel(string metric) => metric == "NamedUserPlus" ? L.T("ent.named_user_plus") : L.T("ent.processor_based");
}
