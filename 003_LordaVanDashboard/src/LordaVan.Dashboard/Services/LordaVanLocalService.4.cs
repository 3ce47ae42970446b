using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Core.Interfaces;
using LordaVan.Core.Validation;
using LordaVan.Infrastructure.Data;
using LordaVan.License;
using LordaVan.Reports.Html;
using System.Text.Json;

namespace LordaVan.Dashboard.Services;

/// <summary>
/// Provides compliance data services by delegating to the engine and database layers.
/// This is the facade between UI components and the core services.
/// </summary>
public sealed class LordaVanLocalService
{
    private readonly IComplianceEngine _engine;
    private readonly INvdClient _nvdClient;
    private readonly ILicenseValidator _licenseValidator;
    private readonly LordaVanDbContext _db;
    private readonly ILogger<LordaVanLocalService> _logger;
    private readonly IAuditLogService _auditLogService;
    private readonly IUsageTrackingService _usageTrackingService;

    public LordaVanLocalService(
        IComplianceEngine engine,
        INvdClient nvdClient,
        ILicenseValidator licenseValidator,
        LordaVanDbContext db,
        ILogger<LordaVanLocalService> logger,
        IAuditLogService auditLogService,
        IUsageTrackingService usageTrackingService)
    {
        _engine = engine;
        _nvdClient = nvdClient;
        _licenseValidator = licenseValidator;
        _db = db;
        _logger = logger;
        _auditLogService = auditLogService;
        _usageTrackingService = usageTrackingService;
    }

    /// <summary>
    /// Gets the resolved organization ID from the current license.
    /// </summary>
    public async Task<Guid> OrgId() => await _engine.ResolveOrganizationIdAsync();

    // ─── Dashboard Stats ─────────────────────────────────────

    public async Task<DashboardStatsDto> GetDashboardStatsAsync()
    {
        var orgId = await OrgId();

        var totalDatabases = await _engine.GetDatabaseCountAsync(orgId);
        var activeAlerts = await _engine.GetActiveAlertCountAsync(orgId);

        // Get compliance results for severity breakdown
        var criticalResults = await _engine.GetComplianceResultsAsync(orgId, severity: Severity.Critical, status: ComplianceStatus.NonCompliant);
        var warningResults = await _engine.GetComplianceResultsAsync(orgId, severity: Severity.High, status: ComplianceStatus.NonCompliant);
        var criticalCount = criticalResults.Count;
        var warningCount = warningResults.Count;

        // Total checks performed (based on active rules)
        var totalChecks = await _engine.GetActiveCheckRuleCountAsync(orgId);

        // Recent scans with resolved DatabaseName from Databases
        var recentScanEntities = await _engine.GetRecentScansAsync(orgId, 5);
        var recentScans = new List<RecentScanDto>();
        foreach (var s in recentScanEntities)
        {
            var dbEntity = await _db.Databases.FindAsync(s.DatabaseId);
            recentScans.Add(new RecentScanDto(
                s.Id,
                dbEntity?.DatabaseName ?? "Unknown",
                s.ScanDate,
                s.CompletedDate,
                (s.Score ?? 0m),
                s.Status));
        }

        // Exposure trend: real monthly average of scan scores
        var trends = await GetExposureTrendsAsync();

        return new DashboardStatsDto(
            totalDatabases,
            activeAlerts,
            (totalChecks - warningCount - criticalCount),
            warningCount,
            criticalCount,
            recentScans,
            trends);
    }
    public async Task<List<CloudInstanceDto>> GetCloudInstancesAsync()
    {
        var orgId = await OrgId();
        var instances = await _db.Set<CloudOracleInstance>()
            .Where(c => c.OrganizationId == orgId && c.IsActive)
            .OrderBy(c => c.InstanceName)
            .ToListAsync();

        return instances.Select(c => new CloudInstanceDto(
            c.Id, c.Provider.ToString(), c.InstanceName, c.Region, c.InstanceClass,
            c.VCPUs, c.Edition.ToString(), c.LicenseModel.ToString(), c.OracleProcessorsRequired,
            c.EstimatedMonthlyCloudCostUSD, c.Status)).ToList();
    }

    public async Task AddCloudInstanceAsync(
        string provider, string instanceName, string region, string instanceClass,
        int vCPUs, string edition, string licenseModel, decimal monthlyCost)
    {
        var orgId = await OrgId();
        _db.Set<CloudOracleInstance>().Add(new CloudOracleInstance
        {
            OrganizationId = orgId,
            Provider = Enum.TryParse<CloudProvider>(provider, true, out var p) ? p : default,
            InstanceName = instanceName,
            Region = region,
            InstanceClass = instanceClass,
            VCPUs = vCPUs,
            Edition = Enum.TryParse<OracleEdition>(edition, true, out var ed) ? ed : default,
            LicenseModel = Enum.TryParse<CloudLicenseModel>(licenseModel, true, out var lm) ? lm : default,
            OracleProcessorsRequired = (int)Math.Ceiling(vCPUs * 0.5),
            EstimatedMonthlyCloudCostUSD = monthlyCost,
            Status = "available"
        });
        await _db.SaveChangesAsync();
        await _auditLogService.LogAsync(orgId, AuditAction.DatabaseScanned, $"Cloud instance added: {instanceName} ({provider})", "Local User");
    }

    public async Task<List<CloudSprawlResultDto>> DetectCloudSprawlAsync()
    {
        var orgId = await OrgId();
        var instances = await _db.Set<CloudOracleInstance>()
            .Where(c => c.OrganizationId == orgId && c.IsActive).ToListAsync();

        var results = new List<CloudSprawlResultDto>();
        foreach (var inst in instances)
        {
            var unauthorizedOptions = new List<UnauthorizedDatabaseOptionUsage>();
            if (inst.DatafilesOnSharedStorage)
                unauthorizedOptions.Add(new UnauthorizedDatabaseOptionUsage("Partitioning", "Uncertain (45 units)", "DBFS NFS shared storage bypass means Oracle cannot guarantee physical isolation. Options are likely IN USE."));
            if (inst.NfsSharedMount)
                unauthorizedOptions.Add(new UnauthorizedDatabaseOptionUsage("Oracle Secure Backup", "Unauthorized (22,500 USD/module)", "NFS mount detected — data accessible from any host on the network."));

            var risk = inst.OracleLicenseExposure == LicenseExposure.Critical ? RiskLevel.Critical
                : inst.OracleLicenseExposure == LicenseExposure.High ? RiskLevel.High
                : RiskLevel.Medium;

            results.Add(new CloudSprawlResultDto(inst.Id, inst.InstanceName, inst.OracleLicenseExposure, risk, unauthorizedOptions));
        }
        return results;
    }

    // ─── Licensing ────────────────────────────────────────────

    public async Task<List<EntitlementDto>> GetEntitlementsAsync()
    {
        var orgId = await OrgId();
        var entitlements = await _db.Entitlements
            .Where(e => e.OrganizationId == orgId && e.IsActive)
            .OrderBy(e => e.ProductName)
            .ToListAsync();

        return entitlements.Select(e => new EntitlementDto(
            e.Id, e.ProductName, e.MetricType.ToString(), e.Quantity,
            e.ContractNumber, e.SupportExpiry, e.UnitPrice, e.IsActive)).ToList();
    }

    public async Task AddEntitlementAsync(
        string productName, string metricType, int quantity,
        string? contractNumber, DateTime? supportExpiry, decimal? unitPrice)
    {
        var orgId = await OrgId();
        var entitlement = new LicenseEntitlement
        {
            OrganizationId = orgId,
            ProductName = productName,
            MetricType = Enum.TryParse<LicenseMetricType>(metricType, true, out var mt) ? mt : default,
            Quantity = quantity,
            ContractNumber = contractNumber,
            SupportExpiry = supportExpiry,
            UnitPrice = unitPrice
        };

        var validator = new EntitlementValidator();
        var validation = validator.Validate(entitlement);
        if (!validation.IsValid)
        {
            var errors = string.Join("; ", validation.Errors.Select(e => e.ErrorMessage));
            _logger.LogWarning("Entitlement validation failed: {Errors}", errors);
            throw new InvalidOperationException($"Validation failed: {errors}");
        }

        _db.Entitlements.Add(entitlement);
        await _db.SaveChangesAsync();
        await _auditLogService.LogAsync(orgId, AuditAction.DatabaseScanned, $"Entitlement added: {productName} x{quantity}", "Local User");
    }

    public async Task<LicenseUtilizationDto?> GetLicenseUtilizationAsync()
    {
        var orgId = await OrgId();
        var report = await _engine.CalculateLicenseValueAsync(orgId);

        // Explicitly cast to IGrouping if it was returned as IEnumerable by EF Core
        var groups = report.ByProduct as IEnumerable<IGrouping<string, OptionUsageDetection>>;

        var byProduct = groups?.Select(g =>
        {
            var productName = g.Key;
            var detections = g.ToList();
            var totalCost = detections.Sum(d => d.LicenseCostEstimate);

            // Map backend enum to dashboard product names
            var dashboardProduct = productName switch
            {
                "Tuning Pack" => OracleProduct.TuningPack,
                "Advanced Compression" => OracleProduct.AdvancedCompression,
                "Partitioning" => OracleProduct.Partitioning,
                "Network Encryption" => OracleProduct.NetworkEncryption,
                "Secure Backup" => OracleProduct.SecureBackup,
                "Active Data Guard" => OracleProduct.ActiveDataGuard,
                "RAC" => OracleProduct.RAC,
                "Diagnostics Pack" => OracleProduct.DiagnosticsPack,
                "Database In-Memory" => OracleProduct.DatabaseInMemory,
                "In-Memory Column Store" => OracleProduct.InMemoryColumnStore,
                "Database Vault" => OracleProduct.DatabaseVault,
                "Audit Vault" => OracleProduct.AuditVault,
                "OLAP" => OracleProduct.OLAP,
                "Spatial and Graph" => OracleProduct.SpatialGraph,
                "Real Application Testing" => OracleProduct.RealApplicationTesting,
                "Advanced Analytics" => OracleProduct.AdvancedAnalytics,
                "Label Security" => OracleProduct.LabelSecurity,
                "Real-Time SQL Monitoring" => OracleProduct.RealTimeSqlMonitoring,
                _ => OracleProduct.OracleDatabaseEnterpriseEdition
            };

            return new UtilizationByProductDto
            {
                ProductName = productName,
                Product = dashboardProduct,
                DetectedCount = detections.Count,
                EstimatedLicenseCost = totalCost,
                LicensedCount = detections.Count(d => d.IsLicensed),
                UnlicensedCount = detections.Count(d => !d.IsLicensed),
                UnlicensedCost = detections.Where(d => !d.IsLicensed).Sum(d => d.LicenseCostEstimate)
            };
        }).ToList() ?? [];

        return new LicenseUtilizationDto
        {
            OrganizationId = report.OrganizationId,
            TotalOracleProductCost = report.TotalEstimatedLicensedCost,
            LicensedProducts = byProduct.Where(p => p.LicensedCount > 0),
            UnlicensedProducts = byProduct.Where(p => p.UnlicensedCount > 0),
            TotalUnlicensedCost = report.TotalEstimatedUnlicensedCost,
            ByProduct = byProduct
        };
    }

    // ─── Inventory ───────────────────────────────────────────

    public async Task<List<DatabaseInventoryDto>> GetDatabaseInventoryAsync()
    {
        var orgId = await OrgId();
        var databases = await _engine.GetDatabasesAsync(orgId);

        return databases.Select(d => new DatabaseInventoryDto(
            d.Id,
            d.DatabaseName,
            d.DatabaseType.ToString(),
            d.OracleVersion,
            d.PatchLevel,
            d.Environment.ToString(),
            d.LicenseModel.ToString(),
            d.IsRacEnabled,
            d.IsDataGuardEnabled,
            d.IsMultitenant,
            d.IsAutonomous,
            d.HasEnterpriseEdition.ToString(),
            d.CoreCount ?? 0,
            d.LastScanDate)).ToList();
    }

    public async Task<DatabaseDetailDto?> GetDatabaseDetailAsync(Guid databaseId)
    {
        var db = await _engine.GetDatabaseAsync(databaseId);
        if (db == null)
            return null;

        return new DatabaseDetailDto(
            db.Id, db.DatabaseName, db.OracleVersion, db.PatchLevel,
            db.DatabaseType, db.Environment, db.LicenseModel, db.IsRacEnabled,
            db.IsDataGuardEnabled, db.IsMultitenant, db.IsAutonomous,
            db.HasEnterpriseEdition.ToString(), db.CoreCount ?? 0, db.LastScanDate, db.IsActive);
    }

    public async Task<List<DatabaseOptionDetailDto>> GetDatabaseOptionsAsync(Guid databaseId)
    {
        var options = await _engine.GetDatabaseOptionsAsync(databaseId);

        return options.Select(o => new DatabaseOptionDetailDto(
            o.Id, o.DatabaseId, o.OptionName, o.OptionCode, o.Usage.ToString(),
            o.IsLicensed, o.IsDetected, o.LastDetected,
            o.LicenseCostEstimate)).ToList();
    }

    public async Task<List<ScanSnapshot>> GetScanHistoryAsync(Guid databaseId, int count = 20)
    {
        return await _engine.GetScanHistoryAsync(databaseId, count);
    }

    public async Task<List<BackupAgentConfigSnapshot>> GetBackupConfigSnapshotsAsync(Guid databaseId, int count = 5)
    {
        return await _engine.GetBackupConfigSnapshotsAsync(databaseId, count);
    }

    public async Task<List<DatabaseDriftEventDto>> GetDriftEventsAsync(Guid? databaseId = null)
    {
        var orgId = await OrgId();
        var drift = await _engine.GetDriftEventsAsync(orgId, databaseId);

        return drift.Select(d => new DatabaseDriftEventDto(
            d.Id, d.DatabaseId, d.DatabaseName, d.DriftType, d.Description,
            d.PreviousState, d.CurrentState, d.DetectedAt, d.Resolved,
            d.Severity)).ToList();
    }

    // ─── Compliance ──────────────────────────────────────────

    public async Task<List<ComplianceResultDto>> GetComplianceResultsAsync(
        string? category = null, string? severity = null, string? status = null)
    {
        var orgId = await OrgId();

        Category? catEnum = category != null && Enum.TryParse<Category>(category, true, out var c) ? c : null;
        Severity? sevEnum = severity != null && Enum.TryParse<Severity>(severity, true, out var s) ? s : null;
        ComplianceStatus? statEnum = status != null && Enum.TryParse<ComplianceStatus>(status, true, out var st) ? st : null;

        var results = await _engine.GetComplianceResultsAsync(orgId, category: catEnum, severity: sevEnum, status: statEnum);

        return results.Select(r => new ComplianceResultDto(
            r.Id, r.DatabaseId, r.RuleId, r.DatabaseName,
            r.RuleDefinition?.Name, r.RuleCategory, r.Severity.ToString(),
            r.CurrentStatus.ToString(), r.ActualValue, r.ExpectedValue,
            r.Notes, r.Detail, r.ScanDate, r.ScanSnapshotId)).ToList();
    }

    // ─── Vulnerabilities ─────────────────────────────────────

    public async Task<List<VulnerabilityResultDto>> GetVulnerabilityResultsAsync()
    {
        var orgId = await OrgId();
        var results = await _engine.GetVulnerabilityResultsAsync(orgId);

        return results.Select(r => new VulnerabilityResultDto(
            r.Id, r.CveId, r.CveDescription, r.Cvss31BaseScore, r.Cvss31Severity,
            r.VendorSeverity, r.AffectedProducts, r.IsRacAffected, r.IsDataGuardEligible,
            r.IsNetworkEncryptionRequired, r.OutOfMargin, r.OutOfMarginReason, r.RemediationRecommendation,
            r.LastScannedAt)).ToList();
    }

    public async Task<VulnerabilityReportDto?> GetVulnerabilityReportAsync(Guid orgId, Guid scanId)
    {
        if (orgId == Guid.Empty)
            orgId = await OrgId();

        var report = await _engine.GenerateVulnerabilityReportAsync(orgId, scanId);
        if (report == null) return null;

        return new VulnerabilityReportDto(
            report.OrganizationId, report.ScanSnapshotId, report.CvssVectorString,
            report.GeneratedAt, report.CveResults.Select(c => new VulnerabilityResultDto(
                c.Id, c.CveId, c.CveDescription, c.Cvss31BaseScore, c.Cvss31Severity,
                c.VendorSeverity, c.AffectedProducts, c.IsRacAffected, c.IsDataGuardEligible,
                c.IsNetworkEncryptionRequired, c.OutOfMargin, c.OutOfMarginReason, c.RemediationRecommendation,
                c.LastScannedAt)).ToList());
    }

    // ─── Contract Guard ────────────────────────────────────────

    public async Task<List<ContractGuardDto>> GetContractGuardFlagsAsync()
    {
        var orgId = await OrgId();
        var flags = await _engine.GetContractGuardFlagsAsync(orgId);

        return flags
            .Select(f => new ContractGuardDto(
                f.Id,
                f.DatabaseName,
                f.FlaggedProduct.ToString(),
                Enum.TryParse<Severity>(f.Severity, true, out var flagSeverity) ? flagSeverity : Severity.Info,
                f.EstimatedFinancialExposureUSD,
                f.Reason,
                f.PrinciplesCited ?? new List<LicensingPrinciple>(),
                Enum.TryParse<FlaggedOptionResolution>(f.Resolution, true, out var flagResolution) ? flagResolution : FlaggedOptionResolution.Pending,
                f.CreatedAt))
            .ToList();
    }

    public async Task<IReadOnlyList<UnmappedOptionDto>> GetUnmappedOptionsAsync(bool? onlyPending = null)
    {
        var orgId = await OrgId();
        var options = await _engine.GetUnmappedOptionsAsync(orgId, onlyPending);

        return options.Select(o => new UnmappedOptionDto(o.Id, o.DatabaseName, o.OptionName,
            o.OptionCode, o.Usage, o.DetectedDate, o.IsPending, o.Notes)).ToList();
    }

    // ─── Assumptions ────────────────────────────────────────────

    public async Task<List<AssumedTechnicalAssumptionDto>> GetAssumedTechnicalAssumptionsAsync()
    {
        var all = await _engine.GetAllAssumedTechnicalAssumptionsAsync();
        return all.Select(a => new AssumedTechnicalAssumptionDto(
            a.Id, a.Description, a.AppliedTo, (int)a.TechnicalBasis,
            a.AssumedOptionCount,
            a.AssumedOptions is null ? a.AssumedOptionCount == 0 : System.Linq.Enumerable.Any(JsonDocument.Parse(a.AssumedOptions).RootElement.EnumerateArray()),
            a.IsApproved, a.CreatedAt
        )).ToList();
    }

    public async Task ApproveAssumedTechnicalAssumptionAsync(Guid assumptionId)
    {
        await _engine.ApproveAssumedTechnicalAssumptionAsync(assumptionId);
    }

    // ─── Reports ─────────────────────────────────────────────

    public async Task<string> GenerateHtmlReportAsync(Guid databaseId, Guid scanSnapshotId)
    {
        var results = await _engine.GetComplianceResultsAsync(await OrgId()) ?? [];

        var report = new Reports.Html.OrganizationComplianceReport
        {
            DatabaseId = databaseId,
            ScanSnapshotId = scanSnapshotId,
            OrganizationId = await OrgId(),
            OverallComplianceStatus = results.Any(r => r.CurrentStatus == ComplianceStatus.NonCompliant)
                ? ComplianceStatus.NonCompliant
                : ComplianceStatus.Compliant,
            Checks = results.Select(r => new CheckResult
            {
                RuleName = r.RuleDefinition?.Name ?? string.Empty,
                Category = r.RuleCategory,
                Severity = r.Severity,
                Status = r.CurrentStatus,
                ActualValue = r.ActualValue,
                ExpectedValue = r.ExpectedValue,
                Notes = r.Notes
            }).ToList()
        };

        var generator = new HtmlReportGenerator();
        return await generator.GenerateComplianceReportAsync(report);
    }

    public async Task<string> GenerateCsvReportAsync(Guid databaseId, Guid scanSnapshotId)
    {
        var results = await _engine.GetComplianceResultsAsync(await OrgId()) ?? [];

        var report = new Reports.Html.OrganizationComplianceReport
        {
            DatabaseId = databaseId,
            ScanSnapshotId = scanSnapshotId,
            OrganizationId = await OrgId(),
            OverallComplianceStatus = results.Any(r => r.CurrentStatus == ComplianceStatus.NonCompliant)
                ? ComplianceStatus.NonCompliant
                : ComplianceStatus.Compliant,
            Checks = results.Select(r => new CheckResult
            {
                RuleName = r.RuleDefinition?.Name ?? string.Empty,
                Category = r.RuleCategory,
                Severity = r.Severity,
                Status = r.CurrentStatus,
                ActualValue = r.ActualValue,
                ExpectedValue = r.ExpectedValue ?? "N/A"
            }).ToList()
        };

        var generator = new LordaVan.Reports.Csv.CsvReportGenerator();
        return await generator.GenerateComplianceReportAsync(report);
    }

    public async Task<string> GenerateVulnerabilityReportCsvAsync(Guid orgId, Guid scanId)
    {
        var report = await _engine.GenerateVulnerabilityReportAsync(orgId, scanId);
        return report != null ? LordaVan.Reports.Csv.CsvReportGenerator.GenerateVulnerabilityReport(report) : string.Join(",", "CveId", "Severity", "OutOfMargin", "Remediation"); // fallback
    }

    // ─── License ─────────────────────────────────────────────

    public async Task<LicenseStatusDto> GetLicenseStatusAsync()
    {
        // Let the engine resolve the organization and return real license status
        var status = await _engine.GetLicenseStatusAsync();
        return status;
    }

    public Task SaveLicenseKeyAsync(string licenseKey)
    {
        // Delegate to the engine — it checks the `licenses` table first,
        // then falls back to `organizations`
        return _engine.SaveLicenseKeyAsync(licenseKey);
    }

    public Task DeleteLicenseKeyAsync()
    {
        return _engine.DeleteLicenseKeyAsync();
    }

    // ─── Audit Log ─────────────────────────────────────────

    public async Task<PagedResult<AuditLogDto>> GetAuditLogsAsync(int pageNumber = 1, int pageSize = 30)
    {
        var orgId = await OrgId();
        return await _auditLogService.GetPagedLogsAsync(orgId, pageNumber, pageSize);
    }

    // ─── Usage Data ────────────────────────────────────────

    public async Task<Infrastructure.Entities.UsageSnapshotData?> GetCurrentUsageDataAsync()
    {
        var licenseKey = await _usageTrackingService.GetLicenseKeyAsync();
        if (string.IsNullOrWhiteSpace(licenseKey)) return null;
        return await _usageTrackingService.GetCurrentUsageDataAsync(licenseKey);
    }

    public async Task<bool> PushUsageDataAsync(string catalogUrl)
    {
        var licenseKey = await _usageTrackingService.GetLicenseKeyAsync();
        if (string.IsNullOrWhiteSpace(licenseKey)) return false;
        var usage = await _usageTrackingService.GetCurrentUsageDataAsync(licenseKey);
        return await _usageTrackingService.PushUsageDataAsync(licenseKey, usage, catalogUrl);
    }

    // ─── Helper ─────────────────────────────────────────────────

    private async Task<List<ExposureTrendDto>> GetExposureTrendsAsync()
    {
        var orgId = await OrgId();
        var since = DateTime.UtcNow.AddDays(-90);

        var scans = await _db.Set<ScanSnapshot>()
            .AsNoTracking()
            .Where(s => s.OrganizationId == orgId && s.ScanDate >= since && s.Status == "completed" && s.Score != null)
            .Select(s => new { s.ScanDate, s.Score })
            .ToListAsync();

        if (scans.Count == 0)
            return Enumerable.Range(0, 6).Select(i => new ExposureTrendDto(
                since.AddDays(i * 15).ToString("MMM"), null)).ToList();

        var grouped = scans
            .GroupBy(s => new { s.ScanDate.Year, s.ScanDate.Month })
            .OrderBy(g => g.Key.Year).ThenBy(g => g.Key.Month)
            .Select(g => new ExposureTrendDto(
                $"{g.Key.Month:D2}/{g.Key.Year}",
                System.Linq.Enumerable.Average(g.Select(x => (long)x.Score!.Value))))
            .ToList();

        return grouped;
    }
}
