using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// Oracle Middleware / Fusion Middleware instance discovered on a host.
/// Identifies Oracle WebLogic, WebCenter, SOA, Coherence, HTTP Server, and other middleware
/// that may require paid Oracle licensing.
/// </summary>
public class MiddlewareInstance : BaseEntity
{
    public Guid HostId { get; set; }
    public MiddlewareProduct Product { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string? InstallPath { get; set; }
    public int? Port { get; set; }
    public MiddlewareStatus Status { get; set; }
    public string? DetectedEdition { get; set; }
    public bool IsLicensed { get; set; }
    public string? LicenseType { get; set; }
    public int? ProcessorsRequired { get; set; }
    public decimal? EstimatedExposureUSD { get; set; }
    public string? DiscoveryMethod { get; set; }
    public DateTime DiscoveredAt { get; set; } = DateTime.UtcNow;
    public DateTime LastSeenAt { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Declared non-null with null!, but it is null until assigned or loaded, so rely on HostId
    /// right after construction.
    /// </summary>
    public DiscoveredHost Host { get; set; } = null!;
    /// <summary>
    /// Free-form JSON text; no schema is enforced here.
    /// </summary>
    public string? DetailsJson { get; set; }
}
