/*
 * Code-behind for a Blazor page that loads an alert summary from the local service, filters its
 * recent alerts by read state or severity, and lets the user mark alerts read or dismiss them.
 * Initialization subscribes one reload handler to the app state's import and clear events. That
 * handler reruns initialization on the renderer's context and re-renders. Dispose removes the
 * handler. Each alert action calls the service and then refetches the whole summary. Helpers map
 * alert types to icons and labels and format times and amounts.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class Alerts : IDisposable
{
    [Inject] private AppStateService AppState { get; set; } = null!;
    [Inject] private LocalizationService L { get; set; } = null!;
    [Inject] private LordaVanLocalService Api { get; set; } = null!;

    private AlertSummaryDto? _summary;
    private bool _loading = true;
    private string _filter = "all";
    /// <summary>
    /// Kept so the same delegate can be unsubscribed in Dispose; null means not yet subscribed.
    /// </summary>
    private Action? _reloadHandler;

    protected override async Task OnInitializedAsync()
    {
        // The handler calls OnInitializedAsync again, so this guard stops each reload from
        // subscribing another copy.
        if (_reloadHandler is null)
        {
            _reloadHandler = async () => { await InvokeAsync(async () => { await OnInitializedAsync(); StateHasChanged(); }); };
            AppState.OnDataImported += _reloadHandler;
            AppState.OnDataCleared += _reloadHandler;
        }
        try
        {
            _summary = await Api.GetAlertSummaryAsync();
        }
        catch
        {
            _summary = null;
        }
        finally
        {
            _loading = false;
        }
    }

    private void SetFilter(string filter)
    {
        _filter = filter;
    }

    private IEnumerable<AlertDto> GetFilteredAlerts()
    {
        if (_summary is null) return [];
        // Unknown filter values fall through to all recent alerts; severity matches are exact,
        // case-sensitive string comparisons.
        return _filter switch
        {
            "unread" => _summary.RecentAlerts.Where(a => !a.IsRead),
            "critical" => _summary.RecentAlerts.Where(a => a.Severity == "Critical"),
            "warning" => _summary.RecentAlerts.Where(a => a.Severity == "Warning"),
            _ => _summary.RecentAlerts
        };
    }

    private async Task MarkRead(Guid id)
    {
        await Api.MarkAlertReadAsync(id);
        _summary = await Api.GetAlertSummaryAsync();
    }

    private async Task Dismiss(Guid id)
    {
        await Api.DismissAlertAsync(id);
        _summary = await Api.GetAlertSummaryAsync();
    }

    private async Task MarkAllRead()
    {
        await Api.MarkAllAlertsReadAsync();
        _summary = await Api.GetAlertSummaryAsync();
    }

    private string GetAlertIcon(string type) => type switch
    {
        "RiskLevelChanged" => "⬆️",
        "NewUnlicensedFeature" => "🔓",
        "ExposureThresholdExceeded" => "💰",
        "VmwareComplianceRisk" => "⚠️",
        "NewDatabaseDiscovered" => "🆕",
        "ScanFailed" => "❌",
        "ComplianceImproved" => "✅",
        "LicenseExpiringSoon" => "⏰",
        _ => "🔔"
    };

    private string FormatType(string type) => type switch
    {
        "RiskLevelChanged" => "Risk Changed",
        "NewUnlicensedFeature" => "Unlicensed Feature",
        "ExposureThresholdExceeded" => "Exposure Alert",
        "VmwareComplianceRisk" => "VMware Risk",
        "NewDatabaseDiscovered" => "New Database",
        "ScanFailed" => "Scan Failed",
        "ComplianceImproved" => "Improved",
        "LicenseExpiringSoon" => "Expiring",
        _ => type
    };

    private string FormatTime(DateTime dt)
    {
        // dt is compared with UtcNow, so it must be UTC; values are truncated, so 90 minutes gives
        // "1h ago".
        var diff = DateTime.UtcNow - dt;
        if (diff.TotalMinutes < 60) return $"{(int)diff.TotalMinutes}m ago";
        if (diff.TotalHours < 24) return $"{(int)diff.TotalHours}h ago";
        if (diff.TotalDays < 7) return $"{(int)diff.TotalDays}d ago";
        return dt.ToString("MMM dd");
    }

    /// <summary>
    /// For example, 2,500,000 gives "2.5M" and 12,345 gives "12K"; negative amounts take the last
    /// arm.
    /// </summary>
    private string FormatMoney(decimal amount) => amount switch
    {
        >= 1_000_000 => $"{amount / 1_000_000:N1}M",
        >= 1_000 => $"{amount / 1_000:N0}K",
        _ => $"{amount:N0}"
    };

    public void Dispose()
    {
        if (_reloadHandler is null) return;
        AppState.OnDataImported -= _reloadHandler;
        AppState.OnDataCleared -= _reloadHandler;
    }
}
