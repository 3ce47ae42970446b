/*
 * Records one Java runtime found on a discovered host: vendor, distribution, parsed version parts,
 * licensing flags, status and optional cost and remediation text.
 */
using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// Java installation discovered on a host during agent scan.
/// Identifies Oracle Java installations that may require a paid Oracle license.
/// </summary>
public class JavaInstallation : BaseEntity
{
    public Guid HostId { get; set; }
    public string JavaVersion { get; set; } = string.Empty;
    public JavaDistribution Distribution { get; set; }
    public string JavaVendor { get; set; } = string.Empty;
    public string JavaHome { get; set; } = string.Empty;
    public bool IsOracleJava { get; set; }
    public bool RequiresLicense { get; set; }
    /// <summary>
    /// Only the major version is required; minor and patch are nullable, and the update part is
    /// kept as text.
    /// </summary>
    public int MajorVersion { get; set; }
    public int? MinorVersion { get; set; }
    public int? PatchVersion { get; set; }
    public string? UpdateVersion { get; set; }
    public bool IsLTS { get; set; }
    public string? ProcessInfo { get; set; }
    public string DiscoveryMethod { get; set; } = string.Empty;
    public JavaInstallationStatus Status { get; set; }
    public decimal? EstimatedAnnualCostUSD { get; set; }
    public string? RemediationAdvice { get; set; }
    /// <summary>
    /// Both discovery times default to the moment of construction in UTC.
    /// </summary>
    public DateTime DiscoveredAt { get; set; } = DateTime.UtcNow;
    public DateTime LastSeenAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// The null! initializer only silences nullable warnings; Host is null until it is assigned or
    /// loaded to match HostId.
    /// </summary>
    public DiscoveredHost Host { get; set; } = null!;
}
