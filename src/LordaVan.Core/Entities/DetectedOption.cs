using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// An Oracle Database option (paid add-on) detected during a scan.
/// </summary>
public class DetectedOption : BaseEntity
{
    /// <summary>Parent scan snapshot</summary>
    public Guid SnapshotId { get; set; }

    /// <summary>Option name (e.g., "Partitioning", "Diagnostics Pack")</summary>
    public string OptionName { get; set; } = string.Empty;

    /// <summary>Whether the option is currently enabled in v$option</summary>
    public bool IsEnabled { get; set; }

    /// <summary>Whether this option requires a paid license</summary>
    public bool RequiresLicense { get; set; }

    /// <summary>License type classification</summary>
    public OptionLicenseType? LicenseType { get; set; }

    /// <summary>Current list price per processor</summary>
    public decimal? PricePerProcessor { get; set; }

    /// <summary>Navigation property</summary>
    public ScanSnapshot? Snapshot { get; set; }
}
