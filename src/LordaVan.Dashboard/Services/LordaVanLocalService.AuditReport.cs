/*
 * Builds a downloadable audit report for the current organization: it loads compliance results,
 * inventory, licensing, recommendations, trends, scan, audit-log, scenario and alert records, then
 * hands them all to the report generator, which returns the file bytes. Every query is limited to
 * the organization, either by its own organization id or through its host's environment.
 */
using Microsoft.EntityFrameworkCore;
using LordaVan.Core.Entities;
using LordaVan.Infrastructure.Data;

using LordaVan.Reports.Generators;

namespace LordaVan.Dashboard.Services;

public sealed partial class LordaVanLocalService
{
    public async Task<byte[]> DownloadAuditReportAsync(string lang = "en")
    {
        var orgId = await OrgId();
        var org = await _db.Organizations.FindAsync(orgId);
        // Returns null rather than throwing when the organization is missing, so callers must
        // handle a null byte array.
        if (org == null) return null;

        // Fetch all data for the report
        var results = await _db.ComplianceResults
            .Include(r => r.DatabaseInstance).ThenInclude(d => d.Host)
            .Where(r => r.DatabaseInstance.Host.Environment.OrganizationId == orgId)
            .OrderByDescending(r => r.CalculatedAt)
            .ToListAsync();
        
        // Results are already sorted newest first, so First() keeps each database instance's
        // latest result; for example, results at 09:00 and 10:00 for one instance reduce to the
        // 10:00 one.
        var latest = results.GroupBy(r => r.DatabaseInstanceId).Select(g => g.First()).ToList();
        var databases = await _db.DatabaseInstances.Where(d => d.Host.Environment.OrganizationId == orgId).ToListAsync();
        var hosts = await _db.Hosts.Where(h => h.Environment.OrganizationId == orgId).ToListAsync();
        var entitlements = await _db.Entitlements.Where(e => e.OrganizationId == orgId).ToListAsync();
        var recs = await _db.Recommendations.Where(r => r.OrganizationId == orgId && !r.IsDismissed).ToListAsync();
        var middleware = await _db.MiddlewareInstances.Include(m => m.Host).Where(m => m.Host.Environment.OrganizationId == orgId).ToListAsync();
        var java = await _db.JavaInstallations.Include(j => j.Host).Where(j => j.Host.Environment.OrganizationId == orgId).ToListAsync();
        var cloud = await _db.CloudInstances.Where(c => c.OrganizationId == orgId).ToListAsync();
        var trends = await _db.Trends.Where(t => t.OrganizationId == orgId).OrderBy(t => t.Date).ToListAsync();
        // Only the 20 most recent scans are kept, just as the audit log keeps 30 entries and
        // alerts keep 50, newest first.
        var scanHistory = await _db.Snapshots.Include(s => s.DatabaseInstance).ThenInclude(d => d.Host).Where(s => s.DatabaseInstance.Host.Environment.OrganizationId == orgId).OrderByDescending(s => s.ScanStartedAt).Take(20).ToListAsync();
        var auditLog = await _db.AuditLog.Where(a => a.OrganizationId == orgId).OrderByDescending(a => a.CreatedAt).Take(30).ToListAsync();
        var whatIfScenarios = await _db.WhatIfScenarios.Where(w => w.OrganizationId == orgId && !w.IsArchived).ToListAsync();
        var alerts = await _db.Alerts.Include(a => a.DatabaseInstance).Where(a => a.OrganizationId == orgId).OrderByDescending(a => a.CreatedAt).Take(50).ToListAsync();

        // The lang value is passed through unchanged, and the arguments must stay in the
        // generator's parameter order.
        return _auditReport.Generate(org, latest, databases, hosts, entitlements, recs, middleware, java, cloud, trends, scanHistory, auditLog, whatIfScenarios, alerts, lang);
    }
}
