/*
 * Code-behind for the dashboard page. It loads the statistics and the exposure trend once, one
 * after the other, when the page initializes. It supplies two formatting helpers: a risk
 * percentage relative to the total database count, and a compact money string. It also holds
 * SharedCss, the style sheet text reused by several pages. _stats stays null until loading
 * finishes, while _trend starts empty, so the page can render it before any data arrives.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class DashboardPage
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    private DashboardStatsDto? _stats;
    private List<ExposureTrendDto> _trend = [];

    protected override async Task OnInitializedAsync()
    {
        // The trend is requested only after the statistics call completes; an exception in the
        // first call leaves _trend as the empty list.
        _stats = await Api.GetDashboardStatsAsync();
        _trend = await Api.GetExposureTrendAsync();
    }

    /// <summary>
    /// Gives count as a whole-number percentage of TotalDatabases, truncated by integer division;
    /// for example, 3 of 8 databases gives 300 / 8 = 37. It returns 0 while _stats is null or the
    /// total is 0, which also avoids dividing by zero.
    /// </summary>
    private int RiskPct(int count) => _stats is { TotalDatabases: > 0 } s ? count * 100 / s.TotalDatabases : 0;

    /// <summary>
    /// Chooses a format by size. For example, 1,240,000 divides to 1.24 and shows as "$1.2M".
    /// 45,600 divides to 45.6 and rounds to "$46K". 9,999 stays whole as "$9,999". Negative amounts
    /// fall to the last branch.
    /// </summary>
    internal static string Money(decimal amount) => amount switch
    {
        >= 1_000_000 => $"${amount / 1_000_000:N1}M",
        >= 10_000 => $"${amount / 1_000:N0}K",
        _ => $"${amount:N0}"
    };

    /// <summary>The classes the pages of the LMS import, dashboard, compliance, servers and entitlements share.</summary>
    internal const string SharedCss = """
        .page-header h2{color:#fff;font-size:22px;margin:0 0 4px;display:flex;align-items:center;gap:10px}
        .text-muted{color:#64748b;font-size:13px;margin:0}
        .loading-state{display:flex;flex-direction:column;align-items:center;justify-content:center;min-height:40vh;gap:20px}
        .loader{position:relative;width:56px;height:56px}
        .loader-ring{position:absolute;inset:0;border:3px solid rgba(59,130,246,.1);border-top-color:#3b82f6;border-radius:50%;animation:spin 1s linear infinite}
        .loader-icon{position:absolute;inset:0;display:flex;align-items:center;justify-content:center;font-size:20px}
        @keyframes spin{to{transform:rotate(360deg)}}
        .empty-state{text-align:center;padding:60px 40px}.empty-icon{font-size:48px;margin-bottom:12px}.empty-state h3{color:#fff;margin:0 0 8px}
        .card-anim{animation:slideUp .5s ease both}@keyframes slideUp{from{opacity:0;transform:translateY(20px)}}
        .summary-grid{display:grid;grid-template-columns:repeat(auto-fit,minmax(160px,1fr));gap:16px;margin-bottom:16px}
        .summary-card{background:rgba(255,255,255,.03);border:1px solid rgba(255,255,255,.06);border-radius:14px;padding:18px;display:flex;align-items:center;gap:14px}
        .sc-icon-wrap{width:42px;height:42px;border-radius:12px;display:flex;align-items:center;justify-content:center;font-size:18px;flex-shrink:0;background:rgba(59,130,246,.12)}
        .sc-body{min-width:0}.sc-value{color:#fff;font-size:22px;font-weight:700;overflow:hidden;text-overflow:ellipsis}
        .sc-good{color:#86efac}.sc-warn{color:#fcd34d}.sc-danger{color:#fca5a5}
        .sc-label{color:#64748b;font-size:11px;text-transform:uppercase;letter-spacing:.5px;margin-top:2px}
        .mid-grid{display:grid;grid-template-columns:1fr 1fr;gap:16px}
        .card{background:rgba(255,255,255,.03);border:1px solid rgba(255,255,255,.06);border-radius:14px;overflow:hidden;margin-bottom:16px}
        .card-header{display:flex;justify-content:space-between;align-items:center;padding:18px 24px 14px}
        .card-header h3{color:#fff;font-size:15px;margin:0;display:flex;align-items:center;gap:8px}
        .card-badge{background:rgba(59,130,246,.1);color:#93c5fd;padding:3px 10px;border-radius:12px;font-size:11px;font-weight:600}
        .card-body{padding:0 24px 20px}
        .table-wrapper{overflow-x:auto}.data-table{width:100%;border-collapse:collapse;font-size:13px}
        .data-table th{color:#64748b;font-size:11px;font-weight:600;text-transform:uppercase;letter-spacing:.5px;padding:0 14px 12px;text-align:start;border-bottom:1px solid rgba(255,255,255,.06);white-space:nowrap}
        .data-table td{padding:11px 14px;border-bottom:1px solid rgba(255,255,255,.03);white-space:nowrap}
        .table-row-hover:hover{background:rgba(255,255,255,.03)}.center{text-align:center}
        .money{font-family:Consolas,monospace;color:#fca5a5;font-weight:600}.strong{color:#fff;font-weight:600}
        .risk-badge{font-size:11px;font-weight:700;padding:3px 10px;border-radius:6px;background:rgba(148,163,184,.15)}
        .risk-critical{background:rgba(239,68,68,.15);color:#fca5a5}.risk-high{background:rgba(249,115,22,.15);color:#fdba74}
        .risk-medium{background:rgba(245,158,11,.15);color:#fcd34d}.risk-low{background:rgba(34,197,94,.15);color:#86efac}
        .msg{border-radius:10px;padding:12px 16px;margin-bottom:16px;font-size:13px}
        .msg-error{background:rgba(239,68,68,.08);border:1px solid rgba(239,68,68,.3);color:#fca5a5}
        .msg-ok{background:rgba(34,197,94,.08);border:1px solid rgba(34,197,94,.3);color:#86efac}
        .bar{height:8px;background:rgba(255,255,255,.05);border-radius:4px;overflow:hidden;flex:1}
        .bar>div{height:100%;border-radius:4px;background:linear-gradient(90deg,#3b82f6,#2563eb)}
        @media(max-width:1024px){.mid-grid{grid-template-columns:1fr}}
        """;
}
