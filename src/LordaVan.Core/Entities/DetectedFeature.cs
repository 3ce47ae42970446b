namespace LordaVan.Core.Entities;

/// <summary>
/// An Oracle Database feature detected during a scan with usage information.
/// </summary>
public class DetectedFeature : BaseEntity
{
    /// <summary>Parent scan snapshot</summary>
    public Guid SnapshotId { get; set; }

    /// <summary>Feature name (e.g., "Partitioning", "Flashback Data Archive")</summary>
    public string FeatureName { get; set; } = string.Empty;

    /// <summary>Number of detected usages</summary>
    public long DetectedUsages { get; set; }

    /// <summary>Whether the feature was used in the current scan</summary>
    public bool CurrentlyUsed { get; set; }

    /// <summary>First usage timestamp</summary>
    public DateTime? FirstUsageDate { get; set; }

    /// <summary>Last usage timestamp</summary>
    public DateTime? LastUsageDate { get; set; }

    /// <summary>Whether this feature requires a paid license</summary>
    public bool RequiresLicense { get; set; }

    /// <summary>Mapped Oracle option name if this feature requires a purchase</summary>
    public string? MappedOptionName { get; set; }

    /// <summary>Price per processor for the mapped option</summary>
    public decimal? MappedOptionPrice { get; set; }

    /// <summary>Navigation property</summary>
    public ScanSnapshot? Snapshot { get; set; }
}
