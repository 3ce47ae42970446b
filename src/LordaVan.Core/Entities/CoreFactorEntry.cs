namespace LordaVan.Core.Entities;

/// <summary>
/// A single Oracle core factor entry from the official core factor table.
/// </summary>
public class CoreFactorEntry : BaseEntity
{
    /// <summary>Processor family name (e.g., "Intel Xeon", "AMD EPYC")</summary>
    public string ProcessorFamily { get; set; } = string.Empty;

    /// <summary>Specific processor model (e.g., "Family 6 Model 181")</summary>
    public string? ProcessorModel { get; set; }

    /// <summary>Core factor multiplier (e.g., 0.5, 0.25, 1.0)</summary>
    public decimal CoreFactor { get; set; }

    /// <summary>When this factor became effective</summary>
    public DateTime EffectiveFrom { get; set; }

    /// <summary>When this factor was superseded (null if still active)</summary>
    public DateTime? EffectiveTo { get; set; }

    /// <summary>The date this policy snapshot was captured</summary>
    public DateTime SnapshotDate { get; set; } = DateTime.UtcNow;

    /// <summary>Source URL for this entry</summary>
    public string? SourceUrl { get; set; }
}
