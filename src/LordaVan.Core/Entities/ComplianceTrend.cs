using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// Daily rollup of organization compliance metrics for dashboard trends.
/// </summary>
public class ComplianceTrend : BaseEntity
{
    /// <summary>Organization this trend belongs to</summary>
    public Guid OrganizationId { get; set; }

    /// <summary>Date of the trend snapshot</summary>
    public DateTime Date { get; set; }

    /// <summary>Total number of database servers in the organization</summary>
    public int TotalServers { get; set; }

    /// <summary>Total number of Oracle database instances</summary>
    public int TotalDatabases { get; set; }

    /// <summary>Number of databases with no licensing gaps</summary>
    public int CompliantDatabases { get; set; }

    /// <summary>Number of databases with licensing gaps</summary>
    public int NonCompliantDatabases { get; set; }

    /// <summary>Total exposure across organization (USD)</summary>
    public decimal TotalExposureUSD { get; set; }

    /// <summary>Total database license exposure (USD)</summary>
    public decimal DatabaseExposureUSD { get; set; }

    /// <summary>Total option license exposure (USD)</summary>
    public decimal OptionExposureUSD { get; set; }

    /// <summary>Overall compliance percentage across all databases</summary>
    public decimal OverallCompliancePercent { get; set; }

    /// <summary>Highest risk level detected across all databases</summary>
    public RiskLevel HighestRisk { get; set; }

    /// <summary>Number of CRITICAL risk databases</summary>
    public int CriticalCount { get; set; }

    /// <summary>Number of HIGH risk databases</summary>
    public int HighCount { get; set; }

    /// <summary>Number of MEDIUM risk databases</summary>
    public int MediumCount { get; set; }

    /// <summary>Number of LOW risk databases</summary>
    public int LowCount { get; set; }

    /// <summary>Exposure change since previous day (positive = increase, negative = decrease)</summary>
    public decimal? ExposureDeltaUSD { get; set; }

    /// <summary>Compliance percentage change since previous day</summary>
    public decimal? ComplianceDelta { get; set; }

    // Navigation properties
    public Organization? Organization { get; set; }
}
