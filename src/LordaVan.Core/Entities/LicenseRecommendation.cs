using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// Cost-saving recommendation engine output.
/// </summary>
public class LicenseRecommendation : BaseEntity
{
    /// <summary>Organization mapping</summary>
    public Guid OrganizationId { get; set; }

    /// <summary>Database instance this recommendation applies to (if DB-specific)</summary>
    public Guid? DatabaseInstanceId { get; set; }

    /// <summary>Host this recommendation applies to (if host-specific)</summary>
    public Guid? HostId { get; set; }

    /// <summary>Recommendation type</summary>
    public RecommendationType Type { get; set; }

    /// <summary>Short title (e.g., "Downgrade to Standard Edition 2")</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Detailed explanation</summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>Priority label (High/Medium/Low)</summary>
    public string Priority { get; set; } = "Medium";

    /// <summary>Estimated annual savings in USD</summary>
    public decimal EstimatedSavingsUSD { get; set; }

    /// <summary>Estimated implementation effort in days</summary>
    public int EffortDays { get; set; }

    /// <summary>Risk notes and trade-offs</summary>
    public string? RiskNotes { get; set; }

    /// <summary>JSON array of implementation steps</summary>
    public string? Steps { get; set; }

    /// <summary>JSON array of prerequisites</summary>
    public string? Prerequisites { get; set; }

    /// <summary>Whether downtime is required for implementation</summary>
    public bool RequiresDowntime { get; set; }

    /// <summary>Whether this recommendation has been accepted / acted upon</summary>
    public bool IsAccepted { get; set; }

    /// <summary>Whether this recommendation has been dismissed</summary>
    public bool IsDismissed { get; set; }

    /// <summary>When the recommendation was accepted</summary>
    public DateTime? AcceptedAt { get; set; }

    /// <summary>Who accepted the recommendation</summary>
    public string? AcceptedBy { get; set; }

    /// <summary>When the recommendation was implemented</summary>
    public DateTime? ImplementedAt { get; set; }

    /// <summary>Actual savings realized after implementation</summary>
    public decimal? ActualSavingsUSD { get; set; }

    /// <summary>Navigation properties</summary>
    public Organization? Organization { get; set; }
    /// <summary>
    /// Set only for database-specific recommendations, matching DatabaseInstanceId. It is null for
    /// host-level or organization-level ones.
    /// </summary>
    public OracleDatabaseInstance? DatabaseInstance { get; set; }
    /// <summary>
    /// Set for host-specific recommendations, matching HostId. Nothing in this class keeps the
    /// database and host scopes exclusive, or stops IsAccepted and IsDismissed from both being
    /// true. AcceptedAt, AcceptedBy and ImplementedAt are never filled in automatically here.
    /// </summary>
    public DiscoveredHost? Host { get; set; }
}
