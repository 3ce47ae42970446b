using Microsoft.AspNetCore.Components;
using LordaVan.License;

namespace LordaVan.Dashboard.Host;

/// <summary>
/// Root component of both hosts: the splash screen over the router while the licence check passes,
/// otherwise the activation page alone.
/// </summary>
public partial class DashboardRoot : ComponentBase
{
    [Inject] private LicenseGuardService Guard { get; set; } = default!;

    private bool _allowed;

    /// <summary>
    /// Checked once at initialisation and not re-evaluated on later renders.
    /// </summary>
    protected override void OnInitialized() => _allowed = Guard.IsAllowed();
}
