using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// Tracks Oracle database instances running on cloud providers (AWS, Azure, GCP).
/// Includes cloud-specific metadata like instance type, region, and pricing.
/// </summary>
public class CloudOracleInstance : BaseEntity
{
    /// <summary>Organization this belongs to</summary>
    public Guid OrganizationId { get; set; }

    /// <summary>Environment grouping</summary>
    public Guid? EnvironmentId { get; set; }

    /// <summary>Cloud provider (AWS, Azure, GCP)</summary>
    public CloudProvider Provider { get; set; }

    /// <summary>Cloud region (e.g., us-east-1, eastus, us-central1)</summary>
    public string Region { get; set; } = string.Empty;

    /// <summary>Availability zone</summary>
    public string? AvailabilityZone { get; set; }

    /// <summary>Cloud-provider instance ID/identifier (e.g., RDS ARN, VM instance ID)</summary>
    public string CloudInstanceId { get; set; } = string.Empty;

    /// <summary>Cloud instance name/tag</summary>
    public string InstanceName { get; set; } = string.Empty;

    /// <summary>Cloud provider account/subscription ID</summary>
    public string? CloudAccountId { get; set; }

    /// <summary>Instance class/type (e.g., db.r6i.2xlarge, Standard_D4s_v3, n2-standard-8)</summary>
    public string InstanceClass { get; set; } = string.Empty;

    /// <summary>vCPU count allocated to this instance</summary>
    public int VCPUs { get; set; }

    /// <summary>Memory allocation in GB</summary>
    public int MemoryGB { get; set; }

    /// <summary>Storage type (e.g., gp3, io1, PremiumLRS)</summary>
    public string? StorageType { get; set; }

    /// <summary>Storage allocation in GB</summary>
    public int? StorageGB { get; set; }

    /// <summary>Oracle database version running on this instance</summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>Oracle edition</summary>
    public OracleEdition Edition { get; set; }

    /// <summary>Character set encoding (AL32UTF8, WE8MSWIN1252, etc.)</summary>
    public string? CharacterSet { get; set; }

    /// <summary>Instance status on cloud</summary>
    public string Status { get; set; } = "available";

    /// <summary>Whether Multi-AZ (standby) is enabled</summary>
    public bool MultiAZ { get; set; }

    /// <summary>Whether this is a read replica</summary>
    public bool IsReadReplica { get; set; }

    /// <summary>License model — Included (pay-as-you-go) or BYOL (bring your own license)</summary>
    public CloudLicenseModel LicenseModel { get; set; }

    /// <summary>Number of Oracle processors required based on core factor policy</summary>
    public int OracleProcessorsRequired { get; set; }

    /// <summary>Estimated monthly cloud cost in USD</summary>
    public decimal EstimatedMonthlyCloudCostUSD { get; set; }

    /// <summary>Estimated BYOL savings vs included license</summary>
    public decimal? BYOLSavingsUSD { get; set; }

    /// <summary>When first discovered</summary>
    public DateTime DiscoveredAt { get; set; } = DateTime.UtcNow;

    /// <summary>Last metadata sync from cloud API</summary>
    public DateTime LastSyncAt { get; set; } = DateTime.UtcNow;

    /// <summary>Tags/labels from cloud provider (JSON)</summary>
    public string? Tags { get; set; }

    // Navigation
    public Organization? Organization { get; set; }
}
