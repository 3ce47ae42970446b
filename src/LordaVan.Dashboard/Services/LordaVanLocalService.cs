/*
 * Serves the dashboard straight from the local EF Core database. Nearly every method first
 * resolves the current organization through OrgId(), then reads or changes only that
 * organization's rows and saves. Reads load entities and turn them into DTOs. Writes either add
 * new entities with fresh Guids, change flags on a row found by key, or remove it. Creating
 * entitlements and what-if scenarios runs a validator first, and regenerating recommendations
 * replaces the organization's stored set before reporting on it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaVan.Core.DTOs;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Infrastructure.Data;
using LordaVan.Reports.Generators;
using LordaVan.Infrastructure.Services;
using LordaVan.Core.Validation;
using AlertDto = LordaVan.Dashboard.Services.AlertDto;
using RecommendationDto = LordaVan.Dashboard.Services.RecommendationDto;

namespace LordaVan.Dashboard.Services;

public sealed partial class LordaVanLocalService
{
    /// <summary>
    /// Shared change tracker for every method here; each write finishes with its own
    /// SaveChangesAsync, so changes are committed per call rather than batched across calls.
    /// </summary>
    private readonly LordaVanDbContext _db;
    private readonly ILogger<LordaVanLocalService> _logger;
    private readonly AuditReportGenerator _auditReport;
    private readonly ExcelReportGenerator _excelReport;
    private readonly LmsScriptParser _lmsParser;
    private readonly RecommendationEngine _recEngine;
    private readonly WhatIfSimulator _whatIfSim;
    private readonly AlertService _alertService;
    private readonly TrendService _trendService;
    private readonly AuditLogService _auditLogService;

    private const string Disclaimer = "This report is for internal assessment only and does not constitute an official Oracle audit.";

    public async Task AcceptRecommendationAsync(Guid id)
    {
        var r = await _db.Recommendations.FindAsync(id);
        // FindAsync looks up by primary key; an unknown id is silently ignored. Accepting stamps
        // the current UTC time and the fixed actor "Local User".
        if (r is not null) { r.IsAccepted = true; r.AcceptedAt = DateTime.UtcNow; r.AcceptedBy = "Local User"; await _db.SaveChangesAsync(); }
    }

    public async Task AddCloudInstanceAsync(string provider, string instanceName, string? region,
        string instanceClass, int vCPUs, string edition, string licenseModel, decimal monthlyCost)
    {
        var orgId = await OrgId();
        // The enum fields parse case-insensitively and fall back to the enum's default value when
        // the text is not recognized, so bad input is stored rather than rejected. A null region
        // becomes "us-east-1".
        _db.CloudInstances.Add(new CloudOracleInstance
        {
            Id = Guid.NewGuid(), OrganizationId = orgId,
            Provider = Enum.TryParse<CloudProvider>(provider, true, out var p) ? p : default, InstanceName = instanceName,
            Region = region ?? "us-east-1", InstanceClass = instanceClass,
            VCPUs = vCPUs, Edition = Enum.TryParse<OracleEdition>(edition, true, out var ed) ? ed : default,
            LicenseModel = Enum.TryParse<CloudLicenseModel>(licenseModel, true, out var lm) ? lm : default,
            OracleProcessorsRequired = (int)Math.Ceiling(vCPUs * 0.5),
            EstimatedMonthlyCloudCostUSD = monthlyCost,
            Status = "available"
        });
        await _db.SaveChangesAsync();
    }

    public async Task AddEntitlementAsync(string productName, string metricType, int quantity,
        string? contractNumber, DateTime? supportExpiry, decimal? unitPrice)
    {
        var orgId = await OrgId();
        var entitlement = new LicenseEntitlement
        {
            Id = Guid.NewGuid(), OrganizationId = orgId,
            ProductName = productName,
            MetricType = Enum.Parse<LicenseMetricType>(metricType),
            Quantity = quantity, ContractNumber = contractNumber,
            SupportExpiry = supportExpiry, UnitPrice = unitPrice
        };
        // Validation happens before Add, so a failed entitlement is never tracked and cannot be
        // saved by a later SaveChangesAsync.
        var validation = new EntitlementValidator().Validate(entitlement);
        if (!validation.IsValid)
        {
            var errors = string.Join("; ", validation.Errors.Select(e => e.ErrorMessage));
            _logger.LogWarning("Entitlement validation failed: {Errors}", errors);
            // The joined messages are logged as a warning and also carried in the exception text,
            // so the caller sees the same "a; b" list.
            throw new InvalidOperationException($"Validation failed: {errors}");
        }
        _db.Entitlements.Add(entitlement);
        await _db.SaveChangesAsync();
    }

    public async Task ArchiveWhatIfAsync(Guid scenarioId)
    {
        var s = await _db.WhatIfScenarios.FindAsync(scenarioId);
        // Archiving is a soft flag: the row stays, but GetWhatIfScenariosAsync filters archived
        // scenarios out.
        if (s is not null) { s.IsArchived = true; await _db.SaveChangesAsync(); }
    }

    public async Task CreateWhatIfScenarioAsync(string name, string? description, string? actionsJson = null)
    {
        var orgId = await OrgId();
        var scenario = new WhatIfScenario
        {
            Id = Guid.NewGuid(), OrganizationId = orgId, Name = name, ActionsJson = actionsJson ?? "[]",
            Description = description, CreatedBy = "Local User", CreatedAt = DateTime.UtcNow
        };
        var validation = new WhatIfScenarioValidator().Validate(scenario);
        if (!validation.IsValid)
            throw new InvalidOperationException(string.Join("; ", validation.Errors.Select(e => e.ErrorMessage)));
        _db.WhatIfScenarios.Add(scenario);
        await _db.SaveChangesAsync();
    }

    public async Task DeleteCloudInstanceAsync(Guid id)
    {
        var i = await _db.CloudInstances.FindAsync(id);
        // Deletion is a hard remove; a missing id does nothing.
        if (i is not null) { _db.CloudInstances.Remove(i); await _db.SaveChangesAsync(); }
    }

    public async Task DeleteEntitlementAsync(Guid id)
    {
        var e = await _db.Entitlements.FindAsync(id);
        if (e is not null) { _db.Entitlements.Remove(e); await _db.SaveChangesAsync(); }
    }

    public async Task DismissAlertAsync(Guid id)
    {
        var a = await _db.Alerts.FindAsync(id);
        // Dismissal hides the alert from both alert queries, which filter on IsDismissed.
        if (a is not null) { a.IsDismissed = true; a.DismissedAt = DateTime.UtcNow; await _db.SaveChangesAsync(); }
    }

    public async Task DismissRecommendationAsync(Guid id)
    {
        var r = await _db.Recommendations.FindAsync(id);
        if (r is not null) { r.IsDismissed = true; await _db.SaveChangesAsync(); }
    }

    public async Task<RecommendationSummaryDto> GenerateRecommendationsAsync()
    {
        var orgId = await OrgId();
        try
        {
            // Clear old recommendations first
            _db.Recommendations.RemoveRange(_db.Recommendations.Where(r => r.OrganizationId == orgId));
            await _db.SaveChangesAsync();

            var recs = await _recEngine.GenerateAsync(orgId);
            _logger.LogInformation("RecommendationEngine generated {Count} recommendations", recs.Count);
            if (recs.Count > 0)
            {
                _db.Recommendations.AddRange(recs);
                await _db.SaveChangesAsync();
            }
            // The savings total is formatted with N0, so 12345.6 prints as 12,346 with the current
            // culture's separators.
            await _auditLogService.LogAsync(orgId, AuditAction.ExportCreated,
                $"Generated {recs.Count} recommendations, potential savings: ${recs.Sum(r => r.EstimatedSavingsUSD):N0}", "system");
        }
        catch (Exception ex) { _logger.LogError(ex, "RecommendationEngine failed"); }
        // The result is re-read from the database, so dismissed items are excluded and the order
        // matches GetRecommendationsAsync.
        return await GetRecommendationsAsync();
    }

    public Task<AgentFleetSummaryDto> GetAgentFleetAsync()
        => Task.FromResult(new AgentFleetSummaryDto(0, 0, 0, 0, 0, []));

    public async Task<RecommendationSummaryDto> GetRecommendationsAsync()
    {
        var orgId = await OrgId();
        var recs = await _db.Recommendations.Where(r => r.OrganizationId == orgId && !r.IsDismissed).ToListAsync();
        // Sorting by savings happens in memory on the loaded list, highest first.
        recs = recs.OrderByDescending(r => r.EstimatedSavingsUSD).ToList();
        // Fields are total count, total savings, accepted count and accepted savings:
        // recommendations worth 100 (accepted) and 50 give 2, 150, 1, 100.
        return new RecommendationSummaryDto(
            recs.Count,
            recs.Sum(r => r.EstimatedSavingsUSD),
            recs.Count(r => r.IsAccepted),
            recs.Where(r => r.IsAccepted).Sum(r => r.EstimatedSavingsUSD),
            recs.Select(MapRec).ToList());
    }

    public async Task<AlertSummaryDto> GetAlertSummaryAsync()
    {
        var orgId = await OrgId();
        var alerts = await _db.Alerts
            .Include(a => a.DatabaseInstance)
            .Where(a => a.OrganizationId == orgId && !a.IsDismissed)
            .OrderByDescending(a => a.CreatedAt).Take(50).ToListAsync();
        int unread = alerts.Count(a => !a.IsRead && !a.IsDismissed);
        int critical = alerts.Count(a => a.Severity == AlertSeverity.Critical && !a.IsDismissed);
        int warning = alerts.Count(a => a.Severity == AlertSeverity.Warning && !a.IsDismissed);
        // The preview holds the 10 newest of those alerts.
        return new AlertSummaryDto(unread, critical, warning, alerts.Take(10).Select(MapAlert).ToList());
    }

    public async Task<List<AlertDto>> GetAlertsAsync(int limit = 20, bool unreadOnly = false)
    {
        var orgId = await OrgId();
        var q = _db.Alerts.Include(a => a.DatabaseInstance)
            .Where(a => a.OrganizationId == orgId && !a.IsDismissed);
        // The unread filter is applied before ordering and Take, so limit counts unread alerts
        // only.
        if (unreadOnly) q = q.Where(a => !a.IsRead);
        return (await q.OrderByDescending(a => a.CreatedAt).Take(limit).ToListAsync()).Select(MapAlert).ToList();
    }

    public async Task<List<AuditLogEntryDto>> GetAuditLogAsync(int count = 50)
    {
        var orgId = await OrgId();
        // Newest entries first, up to count; Action is reported by its enum name.
        return (await _db.AuditLog.Where(a => a.OrganizationId == orgId)
            .OrderByDescending(a => a.CreatedAt).Take(count).ToListAsync())
            .Select(a => new AuditLogEntryDto(a.Id, a.Action.ToString(), a.Actor, a.Description,
                a.EntityType, a.EntityId, a.IpAddress, a.CreatedAt)).ToList();
    }

    public Task<SubscriptionStatus> GetBillingStatusAsync()
        => Task.FromResult(new SubscriptionStatus("Enterprise", "Active", null));

    public async Task<CompanyInfoDto?> GetCompanyInfoAsync()
    {
        // Takes the first organization row rather than filtering by OrgId(); with no organization
        // the result is null.
        var org = await _db.Organizations.FirstOrDefaultAsync();
        if (org == null) return null;
        return new CompanyInfoDto(org.CompanyName, org.Industry, org.Country, org.ContactPerson,
            org.ContactEmail, org.ContactPhone, org.LicenseMetric, org.OracleCsi, org.EmployeeCount, org.Notes);
    }

    public async Task<List<EntitlementDto>> GetEntitlementsAsync()
    {
        var orgId = await OrgId();
        return (await _db.Entitlements.Where(e => e.OrganizationId == orgId)
            .OrderBy(e => e.ProductName).ToListAsync()).Select(e =>
            new EntitlementDto(e.Id, e.ProductName, e.MetricType.ToString(), e.Quantity,
                e.ContractNumber, e.SupportExpiry, e.UnitPrice)).ToList();
    }

    public async Task<NotificationSettingDto?> GetNotificationSettingsAsync()
    {
        var orgId = await OrgId();
        // Only the organization's first settings row is returned; null when none exist.
        var n = await _db.NotificationSettings.FirstOrDefaultAsync(n => n.OrganizationId == orgId);
        if (n == null) return null;
        return new NotificationSettingDto(n.Id, n.Channel.ToString(), n.Enabled,
            n.ExposureThresholdUSD, n.LicenseExpiryDaysWarning, n.NotifyOnRiskChange,
            n.NotifyOnNewFeature, n.NotifyOnScanFailure, n.NotifyOnNewDatabase,
            n.EmailRecipients, n.SlackWebhookUrl, n.WebhookUrl);
    }

    public async Task<List<ScanSummaryDto>> GetRecentScansAsync(int limit = 20)
    {
        var orgId = await OrgId();
        // Scans are tied to the organization through instance, host and environment; the includes
        // load the instance and host so their names can be read after the query. A null hash is
        // returned as "".
        return (await _db.Snapshots.Include(s => s.DatabaseInstance).ThenInclude(d => d.Host)
            .Where(s => s.DatabaseInstance.Host.Environment.OrganizationId == orgId)
            .OrderByDescending(s => s.ScanStartedAt).Take(limit).ToListAsync()).Select(s =>
            new ScanSummaryDto(s.Id, s.ScanStartedAt, s.DatabaseInstance.InstanceName,
                s.DatabaseInstance.Host.Hostname, s.Status.ToString(), s.ScanDurationMs,
                s.SnapshotHash ?? "")).ToList();
    }

    public async Task<List<WhatIfScenarioDto>> GetWhatIfScenariosAsync()
    {
        var orgId = await OrgId();
        // The projection runs inside the database query, and a null ActionsJson is reported as
        // "[]".
        return await _db.WhatIfScenarios.Where(s => s.OrganizationId == orgId && !s.IsArchived)
            .OrderByDescending(s => s.CreatedAt).Select(s => new WhatIfScenarioDto(
                s.Id, s.Name, s.Description, s.CreatedBy, s.ActionsJson ?? "[]",
                s.CurrentExposureUSD, s.ProjectedExposureUSD, s.SavingsUSD,
                s.CurrentCompliancePercent, s.ProjectedCompliancePercent, s.IsCalculated,
                s.CalculatedAt, s.CreatedAt)).ToListAsync();
    }

    public async Task MarkAlertReadAsync(Guid id)
    {
        var a = await _db.Alerts.FindAsync(id);
        if (a is not null) { a.IsRead = true; await _db.SaveChangesAsync(); }
    }

    public async Task MarkAllAlertsReadAsync()
    {
        var orgId = await OrgId();
        // Only unread alerts are loaded and updated together in one save; when none exist, nothing
        // changes.
        var alerts = await _db.Alerts.Where(a => a.OrganizationId == orgId && !a.IsRead).ToListAsync();
        foreach (var a in alerts) a.IsRead = true;
        await _db.SaveChangesAsync();
    }

    public async Task SaveCompanyInfoAsync(CompanyInfoDto info)
    {
        var org = await _db.Organizations.FirstOrDefaultAsync();
        // Without an organization row the call returns silently and nothing is created.
        if (org == null) return;
        org.CompanyName = info.CompanyName; org.Industry = info.Industry; org.Country = info.Country;
        org.ContactPerson = info.ContactPerson; org.ContactEmail = info.ContactEmail;
        org.ContactPhone = info.ContactPhone; org.LicenseMetric = info.LicenseMetric;
        // An employee count of zero or less is replaced with 100.
        org.OracleCsi = info.OracleCsi; org.EmployeeCount = info.EmployeeCount > 0 ? info.EmployeeCount : 100;
        org.Notes = info.Notes;
        await _db.SaveChangesAsync();
    }
}
