using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// Compliance alert triggered by risk changes, new features, license expiration, etc.
/// Maps to the API ComplianceAlerts table and Dashboard Alert model.
/// </summary>
public class ComplianceAlert : BaseEntity
{
    /// <summary>Organization this alert belongs to</summary>
    public Guid OrganizationId { get; set; }

    /// <summary>Database instance that triggered the alert (if applicable)</summary>
    public Guid? DatabaseInstanceId { get; set; }

    /// <summary>Snapshot that triggered the alert</summary>
    public Guid? SnapshotId { get; set; }

    /// <summary>Alert type classification</summary>
    public AlertType Type { get; set; }

    /// <summary>Severity level for console display</summary>
    public AlertSeverity Severity { get; set; }

    /// <summary>Alert title</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Alert message with details</summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>JSON details (risk change, exposure delta, etc.)</summary>
    public string? Details { get; set; }

    /// <summary>Whether the alert has been read</summary>
    public bool IsRead { get; set; }

    /// <summary>Whether the alert has been dismissed</summary>
    public bool IsDismissed { get; set; }

    /// <summary>When the alert was read</summary>
    public DateTime? ReadAt { get; set; }

    /// <summary>When the alert was dismissed</summary>
    public DateTime? DismissedAt { get; set; }

    /// <summary>User who dismissed the alert</summary>
    public string? DismissedBy { get; set; }

    /// <summary>Previous exposure at alert time (for risk changes)</summary>
    public decimal? PreviousExposure { get; set; }

    /// <summary>Current exposure at alert time (for risk changes)</summary>
    public decimal? CurrentExposure { get; set; }

    /// <summary>Previous risk level at alert time</summary>
    public string? PreviousRiskLevel { get; set; }

    /// <summary>Current risk level at alert time</summary>
    public string? CurrentRiskLevel { get; set; }

    // Navigation properties
    public Organization? Organization { get; set; }
    /// <summary>
    /// Optional navigation for the nullable DatabaseInstanceId. It stays null for alerts not tied
    /// to one database, such as organization-wide license expiration. SnapshotId has no navigation
    /// property in this class, so the triggering snapshot has to be looked up by its id.
    /// PreviousExposure and the other fields below are meaningful mainly for risk-change alerts.
    /// </summary>
    public OracleDatabaseInstance? DatabaseInstance { get; set; }
}
