/*
 * Builds an in-memory set of report entities whose amounts add up to TotalExposure. Collections
 * that need host or database references are filled in the constructor, after field initializers
 * have created Hosts and their ids, and each child gets both the id and the navigation object.
 */
using System.Text.Json;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Core.ValueObjects;

namespace LordaVan.Tests.Reports;

/// <summary>One organisation with two databases (PRODDB01 with a Partitioning gap, CRMDB02 at 85.5 %) and one of everything else.</summary>
public sealed class ReportData
{
    public readonly Organization Org = new() { Name = "acme", CompanyName = "Acme Holdings GmbH" };
    /// <summary>
    /// 8 cores on 2 sockets and 4 cores on 1 socket.
    /// </summary>
    public readonly List<DiscoveredHost> Hosts = [new() { Hostname = "dbhost01", PhysicalCores = 8, PhysicalSockets = 2 }, new() { Hostname = "dbhost02", PhysicalCores = 4, PhysicalSockets = 1 }];
    public readonly List<OracleDatabaseInstance> Dbs;
    public readonly List<ComplianceResult> Results;
    /// <summary>
    /// Two processor licences for Enterprise Edition.
    /// </summary>
    public readonly List<LicenseEntitlement> Entitlements = [new() { ProductName = "Oracle Database Enterprise Edition", MetricType = LicenseMetricType.ProcessorBased, Quantity = 2 }];
    public readonly List<LicenseRecommendation> Recs = [new() { Type = RecommendationType.EEtoSE2, Title = "Downgrade to Standard Edition 2", EstimatedSavingsUSD = 17_500,
        Steps = "1. Verify 'Partitioning' usage with DBA team" }];
    public readonly List<MiddlewareInstance> Middleware;
    public readonly List<JavaInstallation> Java;
    /// <summary>
    /// One AWS instance brought under BYOL with 4 vCPUs.
    /// </summary>
    public readonly List<CloudOracleInstance> Cloud = [new() { Provider = CloudProvider.AWS, InstanceName = "rds-orders", VCPUs = 4, Edition = OracleEdition.EnterpriseEdition, LicenseModel = CloudLicenseModel.BYOL }];
    /// <summary>
    /// Both trend points carry the same exposure as TotalExposure; the second records a delta of 0
    /// because the exposure did not change.
    /// </summary>
    public readonly List<ComplianceTrend> Trends = [new() { Date = new DateTime(2025, 3, 1), TotalDatabases = 2, CompliantDatabases = 1, TotalExposureUSD = 190_300, OverallCompliancePercent = 67.8m },
        new() { Date = new DateTime(2025, 3, 2), TotalDatabases = 2, CompliantDatabases = 1, TotalExposureUSD = 190_300, OverallCompliancePercent = 85.5m, ExposureDeltaUSD = 0 }];
    public readonly List<ScanSnapshot> Scans;
    public readonly List<AuditLogEntry> Audit = [new() { Action = AuditAction.ExportCreated, Description = "PDF report exported" }];
    /// <summary>
    /// Savings are 190,300 − 95,300 = 95,000.
    /// </summary>
    public readonly List<WhatIfScenario> WhatIf = [new() { Name = "Buy two licences", IsCalculated = true, CurrentExposureUSD = 190_300, ProjectedExposureUSD = 95_300, SavingsUSD = 95_000, CurrentCompliancePercent = 67.8m, ProjectedCompliancePercent = 85.5m }];
    public readonly List<ComplianceAlert> Alerts = [new() { Type = AlertType.CriticalExposure, Severity = AlertSeverity.Critical, Title = "Exposure over limit", Message = "Exposure exceeds $100,000" }];

    /// <summary>Database 95,000 + 17,500, option 46,000, middleware 30,000, licensed Java 1,800 (the OpenJDK's cost is not owed).</summary>
    public const decimal TotalExposure = 190_300m;

    /// <summary>
    /// Field initializers have already run, so Hosts and their ids exist when the lists below refer
    /// to them.
    /// </summary>
    public ReportData()
    {
        // Both HostId and Host are set so that reports following either one reach the same host.
        Dbs = [new() { InstanceName = "PRODDB01", Edition = OracleEdition.EnterpriseEdition, HostId = Hosts[0].Id, Host = Hosts[0] },
               new() { InstanceName = "CRMDB02", Edition = OracleEdition.StandardEdition2, HostId = Hosts[1].Id, Host = Hosts[1] }];
        // The gap's last amount, 46,000, is 11,500 × 4 and equals the first result's
        // OptionExposureUSD.
        List<OptionGap> gaps = [new("Partitioning", 11_500, 4, 46_000, "Partitioning")];
        // First result: 95,000 + 46,000 = 141,000; second: 17,500. Together with 30,000 of
        // middleware and 1,800 of Java that makes 190,300, while the OpenJDK's 999 is left out.
        Results = [new() { DatabaseInstanceId = Dbs[0].Id, DatabaseInstance = Dbs[0], ProcessorsRequired = 4, ProcessorsOwned = 2, ProcessorGap = 2,
                       DatabaseExposureUSD = 95_000, OptionExposureUSD = 46_000, TotalExposureUSD = 141_000, OptionGapsJson = JsonSerializer.Serialize(gaps), CompliancePercent = 50, RiskLevel = RiskLevel.High },
                   new() { DatabaseInstanceId = Dbs[1].Id, DatabaseInstance = Dbs[1], ProcessorsRequired = 2, ProcessorsOwned = 1, ProcessorGap = 1,
                       DatabaseExposureUSD = 17_500, TotalExposureUSD = 17_500, CompliancePercent = 85.5m, RiskLevel = RiskLevel.Medium }];
        Middleware = [new() { HostId = Hosts[0].Id, Host = Hosts[0], Product = MiddlewareProduct.WebLogic, ProductName = "WebLogic Server", EstimatedExposureUSD = 30_000 }];
        // Only the first installation requires a licence; the second carries a cost that does not
        // count toward exposure.
        Java = [new() { HostId = Hosts[0].Id, Host = Hosts[0], JavaVersion = "1.8.0_381", Distribution = JavaDistribution.OracleJDK, RequiresLicense = true, EstimatedAnnualCostUSD = 1_800 },
                new() { HostId = Hosts[1].Id, Host = Hosts[1], JavaVersion = "17.0.9", Distribution = JavaDistribution.OpenJDK, EstimatedAnnualCostUSD = 999 }];
        // A single completed scan of PRODDB01.
        Scans = [new() { DatabaseInstanceId = Dbs[0].Id, DatabaseInstance = Dbs[0], ScanStartedAt = new DateTime(2025, 3, 2), Status = ScanStatus.Completed, SnapshotHash = "9f2c4e" }];
    }
}
