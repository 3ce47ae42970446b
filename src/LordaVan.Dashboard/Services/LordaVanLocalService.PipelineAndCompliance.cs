/*
 * Serves the local dashboard straight from the EF Core context, scoping every query to one
 * organization whose id is looked up once and then cached behind a semaphore. After an import, a
 * pipeline rewrites matching Java advice text, replaces the organization's recommendations, takes
 * a trend snapshot, raises an alert and writes an audit entry, logging failures instead of
 * rethrowing them. The full data wipe stages child rows before their parents and commits once.
 * What-if results, the compliance overview and notification settings are read from or written back
 * to the same context.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Infrastructure.Data;
using LordaVan.Infrastructure.Services;
using LordaVan.Reports.Generators;

namespace LordaVan.Dashboard.Services;

/// <summary>
/// Local-mode service that reads from the database and delegates to backend services.
/// Bridges the EF Core DbContext with the Dashboard UI.
/// </summary>
public sealed partial class LordaVanLocalService
{
    private Guid _orgId = Guid.Empty;
    private readonly SemaphoreSlim _orgIdLock = new(1, 1);

    /// <summary>
    /// Only stores the injected services; the organization id is resolved later, on the first OrgId
    /// call.
    /// </summary>
    public LordaVanLocalService(
        LordaVanDbContext db,
        ILogger<LordaVanLocalService> logger,
        AuditReportGenerator auditReport,
        ExcelReportGenerator excelReport,
        LmsScriptParser lmsParser,
        RecommendationEngine recEngine,
        WhatIfSimulator whatIfSim,
        AlertService alertService,
        TrendService trendService,
        AuditLogService auditLogService)
    {
        _db = db;
        _logger = logger;
        _auditReport = auditReport;
        _excelReport = excelReport;
        _lmsParser = lmsParser;
        _recEngine = recEngine;
        _whatIfSim = whatIfSim;
        _alertService = alertService;
        _trendService = trendService;
        _auditLogService = auditLogService;
    }

    /// <summary>
    /// Uses double-checked caching: a lock-free fast path, then the semaphore around the query so
    /// concurrent first callers run only one lookup.
    /// </summary>
    private async Task<Guid> OrgId()
    {
        if (_orgId != Guid.Empty) return _orgId;
        await _orgIdLock.WaitAsync();
        try
        {
            // Re-checked inside the lock because another caller may have filled the cache while
            // this one waited.
            if (_orgId != Guid.Empty) return _orgId;
            var org = await _db.Organizations.FirstOrDefaultAsync();
            // With no organization row, the cache stays Guid.Empty, so every later call queries
            // again, and callers filter on Guid.Empty.
            _orgId = org?.Id ?? Guid.Empty;
            return _orgId;
        }
        finally { _orgIdLock.Release(); }
    }

    /// <summary>
    /// Each step commits on its own, so steps that finished before an exception stay saved. The
    /// alert severity maps the import's risk level down one step: Critical to Critical, High to
    /// Warning, Medium to Low, and anything else to Info.
    /// </summary>
    private async Task RunPostImportPipelineAsync(Guid orgId, string hostname,
        decimal totalExposure, RiskLevel riskLevel)
    {
        try
        {
            // 1. Repair any legacy "Correo Corretto" text in Java installations
            var staleJava = await _db.JavaInstallations
                .Where(j => j.RemediationAdvice != null && j.RemediationAdvice.Contains("Correo"))
                .ToListAsync();
            // Skips the save when no advice text matched.
            if (staleJava.Count > 0)
            {
                // Replace changes every occurrence in the text, not just the first.
                foreach (var j in staleJava)
                    j.RemediationAdvice = j.RemediationAdvice!.Replace("Correo", "Corretto");
                await _db.SaveChangesAsync();
                _logger.LogInformation("Pipeline: Repaired {Count} legacy Java records (Correo→Corretto)", staleJava.Count);
            }

            // 2. Clear stale recommendations and generate fresh ones
            _db.Recommendations.RemoveRange(
                _db.Recommendations.Where(r => r.OrganizationId == orgId));
            // Deletion is committed before the engine runs, so if generation throws, the
            // organization is left with no recommendations until a later run.
            await _db.SaveChangesAsync();

            var recs = await _recEngine.GenerateAsync(orgId);
            // An empty result adds nothing, but the log and the alert still report the count, here
            // zero.
            if (recs.Count > 0)
            {
                _db.Recommendations.AddRange(recs);
                await _db.SaveChangesAsync();
            }
            _logger.LogInformation("Pipeline: Generated and saved {Count} recommendations", recs.Count);

            // 3. Create trend snapshot
            await _trendService.CreateDailySnapshotAsync(orgId);
            _logger.LogInformation("Pipeline: Trend snapshot created");

            // 4. Create a summary alert for the import
            await _alertService.CreateAlertAsync(new ComplianceAlert
            {
                OrganizationId = orgId,
                Type = AlertType.NewComplianceGap,
                Severity = riskLevel switch
                {
                    RiskLevel.Critical => AlertSeverity.Critical,
                    RiskLevel.High => AlertSeverity.Warning,
                    RiskLevel.Medium => AlertSeverity.Low,
                    _ => AlertSeverity.Info
                },
                Title = $"LMS Import: {hostname} — Risk: {riskLevel}",
                Message = $"LMS scripts imported for {hostname}. Total exposure: ${totalExposure:N0}. {recs.Count} optimization recommendations generated.",
                CurrentExposure = totalExposure,
                CurrentRiskLevel = riskLevel.ToString()
            });

            // 5. Audit log entry
            await _auditLogService.LogAsync(orgId, AuditAction.EntitlementImported,
                $"LMS Import completed for {hostname}. Exposure: ${totalExposure:N0}, Risk: {riskLevel}",
                "Local User");
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so the caller carries on as if the pipeline had
            // finished.
            _logger.LogWarning(ex, "Post-import pipeline partially failed — data was saved successfully");
        }
    }

    /// <summary>
    /// Removes the organization's rows child-first, then commits them all in one SaveChangesAsync.
    /// The organization record and its notification settings are left in place.
    /// </summary>
    public async Task ClearAllDataAsync()
    {
        var orgId = await OrgId();

        // Each RemoveRange runs its query at once and marks the loaded rows as deleted; nothing is
        // written until the save at the end.
        _db.Alerts.RemoveRange(_db.Alerts.Where(a => a.OrganizationId == orgId));
        _db.Trends.RemoveRange(_db.Trends.Where(t => t.OrganizationId == orgId));
        _db.Recommendations.RemoveRange(_db.Recommendations.Where(r => r.OrganizationId == orgId));
        _db.WhatIfScenarios.RemoveRange(_db.WhatIfScenarios.Where(s => s.OrganizationId == orgId));
        _db.AuditLog.RemoveRange(_db.AuditLog.Where(a => a.OrganizationId == orgId));
        _db.CloudInstances.RemoveRange(_db.CloudInstances.Where(c => c.OrganizationId == orgId));
        _db.ScheduledReports.RemoveRange(_db.ScheduledReports.Where(r => r.OrganizationId == orgId));
        _db.Entitlements.RemoveRange(_db.Entitlements.Where(e => e.OrganizationId == orgId));

        // The database ids are loaded into a list first because compliance results and snapshots
        // are matched by DatabaseInstanceId, not through the organization.
        var dbIds = await _db.DatabaseInstances
            .Where(d => d.Host.Environment.OrganizationId == orgId)
            .Select(d => d.Id).ToListAsync();
        // If dbIds is empty, Contains matches nothing and no compliance rows are removed.
        _db.ComplianceResults.RemoveRange(_db.ComplianceResults.Where(r => dbIds.Contains(r.DatabaseInstanceId)));

        var snapIds = await _db.Snapshots
            .Where(s => dbIds.Contains(s.DatabaseInstanceId))
            .Select(s => s.Id).ToListAsync();
        // Options and features reference snapshots by SnapshotId, so they are staged before the
        // snapshots, which in turn come before their database instances.
        _db.Options.RemoveRange(_db.Options.Where(o => snapIds.Contains(o.SnapshotId)));
        _db.Features.RemoveRange(_db.Features.Where(f => snapIds.Contains(f.SnapshotId)));
        _db.Snapshots.RemoveRange(_db.Snapshots.Where(s => snapIds.Contains(s.Id)));
        _db.DatabaseInstances.RemoveRange(_db.DatabaseInstances.Where(d => dbIds.Contains(d.Id)));

        // Hosts are queried after the database instances are staged. The rows still exist in the
        // store, because nothing has been saved yet.
        var hostIds = await _db.Hosts
            .Where(h => h.Environment.OrganizationId == orgId)
            .Select(h => h.Id).ToListAsync();
        // Middleware and Java rows reference hosts by HostId, so they are staged before the hosts
        // themselves.
        _db.MiddlewareInstances.RemoveRange(_db.MiddlewareInstances.Where(m => hostIds.Contains(m.HostId)));
        _db.JavaInstallations.RemoveRange(_db.JavaInstallations.Where(j => hostIds.Contains(j.HostId)));
        _db.Hosts.RemoveRange(_db.Hosts.Where(h => hostIds.Contains(h.Id)));

        // EF Core wraps a single SaveChangesAsync in a transaction by default, so if it fails,
        // none of the staged deletions are applied.
        await _db.SaveChangesAsync();
        _logger.LogInformation("All data cleared for organization {OrgId}", orgId);
    }

    // ═══════════════════════════════════════════
    // WHAT-IF
    // ═══════════════════════════════════════════

    public async Task SimulateWhatIfAsync(Guid scenarioId)
    {
        // The organization lookup sits outside the try, so a failure there reaches the caller
        // instead of the catch.
        var orgId = await OrgId();
        try
        {
            var result = await _whatIfSim.SimulateAsync(orgId, scenarioId);

            // Update the saved scenario record
            var scenario = await _db.WhatIfScenarios.FindAsync(scenarioId);
            // A scenario id with no saved row still runs the simulation, but only the log records
            // the result.
            if (scenario != null)
            {
                scenario.CurrentExposureUSD = result.CurrentExposureUSD;
                scenario.ProjectedExposureUSD = result.ProjectedExposureUSD;
                scenario.SavingsUSD = result.SavingsUSD;
                scenario.CurrentCompliancePercent = result.CurrentCompliancePercent;
                scenario.ProjectedCompliancePercent = result.ProjectedCompliancePercent;
                scenario.IsCalculated = true;
                scenario.CalculatedAt = DateTime.UtcNow;
                await _db.SaveChangesAsync();
            }

            _logger.LogInformation("WhatIf simulated: scenario={Id}, savings=${S:N0}",
                scenarioId, result.SavingsUSD);
        }
        catch (Exception ex)
        {
            // On failure the scenario is marked calculated with a fresh timestamp, while its
            // exposure and compliance figures keep their earlier values.
            _logger.LogError(ex, "WhatIf simulation failed for {ScenarioId}", scenarioId);
            // Mark scenario as attempted but failed
            var scenario = await _db.WhatIfScenarios.FindAsync(scenarioId);
            if (scenario != null)
            {
                scenario.IsCalculated = true;
                scenario.CalculatedAt = DateTime.UtcNow;
                await _db.SaveChangesAsync();
            }
        }
    }

    // ═══════════════════════════════════════════
    // COMPLIANCE & SETTINGS
    // ═══════════════════════════════════════════

    public async Task<ComplianceOverviewDto> GetComplianceOverviewAsync()
    {
        var orgId = await OrgId();

        // Get latest compliance per database
        var results = await _db.ComplianceResults
            .Include(r => r.DatabaseInstance).ThenInclude(d => d.Host)
            .Where(r => r.DatabaseInstance.Host.Environment.OrganizationId == orgId)
            .OrderByDescending(r => r.CalculatedAt)
            .ToListAsync();

        // Results arrive newest first, and GroupBy keeps that order inside each group, so First is
        // the latest. For example, results at 10:00 and 09:00 for one database keep the 10:00 row.
        var latest = results.GroupBy(r => r.DatabaseInstanceId)
            .Select(g => g.First()).ToList();

        var dbCompliance = new List<DatabaseComplianceDto>();
        foreach (var r in latest)
        {
            var db = r.DatabaseInstance;
            var host = db.Host;

            // The (int) cast drops any fraction of ProcessorsRequired, so 2.5 becomes 2. A missing
            // version becomes "Unknown", and the option gap list is always empty here.
            dbCompliance.Add(new DatabaseComplianceDto(
                db.Id, db.InstanceName, host.Hostname,
                db.Edition.ToString(), db.Version ?? "Unknown",
                r.EffectiveCores, host.CoreFactor,
                (int)r.ProcessorsRequired, r.ProcessorsOwned, r.ProcessorGap,
                r.TotalExposureUSD, r.CompliancePercent, r.RiskLevel.ToString(),
                host.VirtTech == VirtualizationTech.VMware,
                new List<OptionGapDto>(), r.CalculatedAt));
        }

        // Compute compliance overview
        var total = dbCompliance.Count;
        // A database counts as compliant only when its RiskLevel string is exactly "Low", as
        // produced by the enum's ToString.
        var compliant = dbCompliance.Count(d => d.RiskLevel == "Low");
        // Three compliant out of four gives 75. One out of three gives 33.33…, which is rounded to
        // 33.3 below. With no databases, the result is 100.
        var overallPercent = total > 0 ? (decimal)compliant / total * 100 : 100;
        var totalExposure = dbCompliance.Sum(d => d.ExposureUSD);
        // The top risk is the risk level of the database with the highest exposure, not the most
        // severe level present. With no databases it falls back to "Low".
        var topRisk = dbCompliance.OrderByDescending(d => d.ExposureUSD)
            .FirstOrDefault()?.RiskLevel ?? "Low";

        return new ComplianceOverviewDto(
            total, compliant, total - compliant,
            Math.Round(overallPercent, 1),
            totalExposure, topRisk,
            dbCompliance, Disclaimer);
    }

    public Task<DatabaseComplianceDto?> GetDatabaseComplianceAsync(Guid databaseId)
    {
        return Task.FromResult<DatabaseComplianceDto?>(null);
    }

    /// <summary>
    /// Works as an upsert: one settings row per organization is created on first save and then
    /// overwritten on later saves.
    /// </summary>
    public async Task SaveNotificationSettingsAsync(decimal exposureThreshold,
        int expiryDays, bool notifyRisk, bool notifyFeature, bool notifyScanFail, bool notifyNewDb)
    {
        var orgId = await OrgId();
        var setting = await _db.NotificationSettings
            .FirstOrDefaultAsync(n => n.OrganizationId == orgId);

        if (setting == null)
        {
            // The new entity is added before its fields are set. That is fine because the context
            // tracks it and the single save below writes every value.
            setting = new NotificationSetting { OrganizationId = orgId };
            _db.NotificationSettings.Add(setting);
        }

        setting.ExposureThresholdUSD = exposureThreshold;
        setting.LicenseExpiryDaysWarning = expiryDays;
        setting.NotifyOnRiskChange = notifyRisk;
        setting.NotifyOnNewFeature = notifyFeature;
        setting.NotifyOnScanFailure = notifyScanFail;
        setting.NotifyOnNewDatabase = notifyNewDb;

        await _db.SaveChangesAsync();
    }

    // ═══════════════════════════════════════════
    // MAPPERS
    // ═══════════════════════════════════════════
    private static AlertDto MapAlert(ComplianceAlert a) => new(
        a.Id, a.Type.ToString(), a.Severity.ToString(),
        a.Title, a.Message, a.Details, a.IsRead, a.CreatedAt,
        a.DatabaseInstanceId, a.DatabaseInstance?.InstanceName,
        a.PreviousExposure, a.CurrentExposure,
        a.PreviousRiskLevel, a.CurrentRiskLevel);

    /// <summary>
    /// Flattens a recommendation for the UI, turning Type into its enum name and copying every
    /// other field as is.
    /// </summary>
    private static RecommendationDto MapRec(LicenseRecommendation r) => new(
        r.Id, r.Type.ToString(), r.Title, r.Description,
        r.EstimatedSavingsUSD, r.Priority, r.EffortDays,
        r.RequiresDowntime, r.Steps, r.Prerequisites, r.RiskNotes,
        r.IsAccepted, r.IsDismissed, r.AcceptedAt, r.AcceptedBy,
        r.ImplementedAt, r.ActualSavingsUSD, r.CreatedAt);
}
