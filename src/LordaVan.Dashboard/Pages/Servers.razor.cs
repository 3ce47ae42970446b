/*
 * Lists servers and toggles one server's detail. Risk and exposure come from the compliance
 * overview, which is loaded first, indexed by database id and grouped by host name. MaxRisk picks
 * the highest risk by RiskLevel's declaration order.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Core.Enums;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class Servers
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    private List<HostDto>? _servers;
    private ServerDetailDto? _detail;
    // The server detail leaves its databases' risk and exposure empty; the compliance overview holds them.
    private Dictionary<Guid, DatabaseComplianceDto> _compliance = [];

    protected override async Task OnInitializedAsync()
    {
        // ToDictionary throws if the overview lists the same database id twice.
        _compliance = (await Api.GetComplianceOverviewAsync()).Databases.ToDictionary(d => d.DatabaseId);
        _servers = await Api.GetServersAsync();
    }

    /// <summary>
    /// Selecting the server already shown hides its detail; selecting another fetches and shows
    /// that one instead.
    /// </summary>
    private async Task SelectAsync(Guid id) => _detail = _detail?.Id == id ? null : await Api.GetServerDetailAsync(id);

    /// <summary>
    /// Matches databases to a server by exact host name, not by id.
    /// </summary>
    private List<DatabaseComplianceDto> Of(string host) => _compliance.Values.Where(d => d.HostName == host).ToList();

    /// <summary>
    /// Ranks by parsed enum value, so ["Low", "High", "Medium"] gives "High". An empty sequence
    /// gives null, and a string that is not a RiskLevel name makes Enum.Parse throw.
    /// </summary>
    private static string? MaxRisk(IEnumerable<string> risks) => risks.MaxBy(Enum.Parse<RiskLevel>);
}
