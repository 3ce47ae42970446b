/*
 * One scan run against a database instance: timing, status, agent version, raw JSON output and its
 * hash, with the detected features and options and at most one compliance result.
 */
using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

public class ScanSnapshot : BaseEntity
{
    public Guid DatabaseInstanceId { get; set; }
    /// <summary>
    /// Unlike the BaseEntity timestamps, scan times have no default and stay DateTime.MinValue
    /// until set.
    /// </summary>
    public DateTime ScanStartedAt { get; set; }
    public DateTime ScanCompletedAt { get; set; }
    /// <summary>
    /// The duration is stored on its own and is not computed from the two times.
    /// </summary>
    public int ScanDurationMs { get; set; }
    public ScanStatus Status { get; set; }
    public string? ErrorMessage { get; set; }
    public string AgentVersion { get; set; } = string.Empty;

    /// <summary>Hash of the snapshot for integrity verification</summary>
    public string SnapshotHash { get; set; } = string.Empty;

    /// <summary>Raw JSON scan output</summary>
    public string RawDataJson { get; set; } = string.Empty;

    public OracleDatabaseInstance? DatabaseInstance { get; set; }
    public ICollection<DetectedFeature> Features { get; set; } = new List<DetectedFeature>();
    public ICollection<DetectedOption> Options { get; set; } = new List<DetectedOption>();
    public ComplianceResult? ComplianceResult { get; set; }
}
