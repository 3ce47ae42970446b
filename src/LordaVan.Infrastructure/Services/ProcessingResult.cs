/*
 * Holds the outcome of processing one snapshot: the snapshot identifier, optional host, database
 * and compliance-result identifiers, feature, option and processor counts, exposure and compliance
 * figures, risk level, elapsed milliseconds, and an error message alongside the success flag.
 */
namespace LordaVan.Infrastructure.Services;

public sealed class ProcessingResult
{
    public bool Success { get; set; }
    public Guid SnapshotId { get; set; }
    public Guid? HostId { get; set; }
    public Guid? DatabaseId { get; set; }
    public Guid? ComplianceResultId { get; set; }
    public int FeaturesDetected { get; set; }
    public int FeaturesActive { get; set; }
    public int OptionsDetected { get; set; }
    public int ProcessorsRequired { get; set; }
    public int ProcessorsOwned { get; set; }
    public decimal TotalExposureUSD { get; set; }
    public decimal CompliancePercent { get; set; }
    public string? RiskLevel { get; set; }
    public int ProcessingTimeMs { get; set; }
    public string? Error { get; set; }
}
