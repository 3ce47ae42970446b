/*
 * Loads a 90-day trend summary once when the page initializes, records the largest total exposure
 * among its data points, and supplies helpers that turn amounts, compliance percentages and
 * direction strings into display text and CSS classes. A failed load leaves the summary null, and
 * the loading flag is cleared either way.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class Analytics
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    private TrendSummaryDto? _trend;
    private bool _loading = true;
    /// <summary>
    /// Stays 0 when there are no data points or the load fails.
    /// </summary>
    private decimal _maxExposure;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            _trend = await Api.GetTrendSummaryAsync(90);

            // Max throws on an empty sequence, so it only runs when points exist.
            if (_trend?.DataPoints.Any() == true)
            {
                _maxExposure = _trend.DataPoints.Max(p => p.TotalExposureUSD);
            }
        }
        catch { _trend = null; }
        finally { _loading = false; }
    }

    private string FormatMoney(decimal amount)
    {
        // For example, 2,500,000 gives "2.5M", 12,345 gives "12K", and negative amounts fall
        // through to plain N0.
        if (amount >= 1_000_000)
            return $"{amount / 1_000_000:N1}M";
        if (amount >= 1_000)
            return $"{amount / 1_000:N0}K";
        return $"{amount:N0}";
    }

    /// <summary>
    /// 100 and above is good, 80 up to 100 is warn, and below 80 is danger.
    /// </summary>
    private string GetComplianceBarClass(decimal pct) => pct >= 100 ? "bar-comp-good" : pct >= 80 ? "bar-comp-warn" : "bar-comp-danger";
    private string GetComplianceTextClass(decimal pct) => pct >= 100 ? "text-good" : pct >= 80 ? "text-warn" : "text-danger";
    /// <summary>
    /// Any string other than the two known directions gets the neutral value.
    /// </summary>
    private string GetTrendIcon(string dir) => dir switch { "improving" => "📉", "worsening" => "📈", _ => "➡️" };
    private string GetTrendColorClass(string dir) => dir switch { "improving" => "green", "worsening" => "red", _ => "slate" };
    private string GetTrendArrows(string dir) => dir switch { "improving" => "↓↓", "worsening" => "↑↑", _ => "→" };
    /// <summary>
    /// Returns null or empty input unchanged, so s[0] is never read on an empty string.
    /// </summary>
    private string CapFirst(string s) => string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s[1..];
}
