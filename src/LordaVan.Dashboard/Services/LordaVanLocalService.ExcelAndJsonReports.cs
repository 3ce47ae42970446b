/*
 * Builds two downloadable reports for the current organization and returns each as a byte array.
 * The Excel path queries the organization's entities straight from the database context, with
 * every query scoped to the organization, and passes them to the Excel generator. The JSON path
 * reuses the service's own overview methods and serializes their results into one document. Both
 * return null when the organization record cannot be found.
 */
using FluentValidation;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Engine.Services;
using LordaVan.Infrastructure.Data;
using LordaVan.Infrastructure.Services;
using LordaVan.Reports.Generators;

namespace LordaVan.Dashboard.Services;

public sealed partial class LordaVanLocalService
{
    public async Task<byte[]?> DownloadExcelReportAsync(string lang = "en")
    {
        var orgId = await OrgId();
        var org = await _db.Organizations.FindAsync(orgId);
        if (org is null) return null;

        // Results are sorted newest first, so taking the first of each group keeps only the latest
        // result per database instance. For example, an instance with results at 09:00 and 10:00
        // keeps the 10:00 one. The grouping runs in memory after ToListAsync, so every result for
        // the organization is loaded first.
        var latest = (await _db.ComplianceResults
            .Include(r => r.DatabaseInstance)
            .ThenInclude(d => d.Host)
            .Where(r => r.DatabaseInstance.Host.Environment.OrganizationId == orgId)
            .OrderByDescending(r => r.CalculatedAt)
            .ToListAsync())
            .GroupBy(r => r.DatabaseInstanceId).Select(g => g.First()).ToList();

        var databases = await _db.DatabaseInstances.Where(d => d.Host.Environment.OrganizationId == orgId).ToListAsync();
        var hosts = await _db.Hosts.Where(h => h.Environment.OrganizationId == orgId).ToListAsync();
        var entitlements = await _db.Entitlements.Where(e => e.OrganizationId == orgId).ToListAsync();
        // Dismissed recommendations are left out of the workbook, and archived what-if scenarios
        // are filtered the same way below.
        var recs = await _db.Recommendations.Where(r => r.OrganizationId == orgId && !r.IsDismissed).ToListAsync();
        var middleware = await _db.MiddlewareInstances.Include(m => m.Host)
            .Where(m => m.Host.Environment.OrganizationId == orgId).ToListAsync();
        var java = await _db.JavaInstallations.Include(j => j.Host)
            .Where(j => j.Host.Environment.OrganizationId == orgId).ToListAsync();
        // Trends are sorted oldest first, unlike the activity lists below, which are sorted newest
        // first.
        var trends = await _db.Trends.Where(t => t.OrganizationId == orgId).OrderBy(t => t.Date).ToListAsync();
        var cloud = await _db.CloudInstances.Where(c => c.OrganizationId == orgId).ToListAsync();
        var whatIfScenarios = await _db.WhatIfScenarios
            .Where(w => w.OrganizationId == orgId && !w.IsArchived).ToListAsync();
        // Alerts and audit entries are capped at the 100 most recent, and scan snapshots at the 50
        // most recent.
        var alerts = await _db.Alerts.Include(a => a.DatabaseInstance)
            .Where(a => a.OrganizationId == orgId)
            .OrderByDescending(a => a.CreatedAt).Take(100).ToListAsync();
        var scanHistory = await _db.Snapshots.Include(s => s.DatabaseInstance)
            .ThenInclude(d => d.Host)
            .Where(s => s.DatabaseInstance.Host.Environment.OrganizationId == orgId)
            .OrderByDescending(s => s.ScanStartedAt).Take(50).ToListAsync();
        var auditEntries = await _db.AuditLog
            .Where(a => a.OrganizationId == orgId)
            .OrderByDescending(a => a.CreatedAt).Take(100).ToListAsync();

        return _excelReport.Generate(org, latest, databases,
            hosts, entitlements, middleware, java, trends, recs, cloud,
            whatIfScenarios, alerts, scanHistory, auditEntries, lang);
    }

    public async Task<byte[]?> DownloadJsonReportAsync()
    {
        var orgId = await OrgId();
        var org = await _db.Organizations.FindAsync(orgId);
        if (org is null) return null;

        // These sections are awaited one after another rather than concurrently.
        var compliance = await GetComplianceOverviewAsync();
        var dashboard = await GetDashboardStatsAsync();
        var servers = await GetServersAsync();
        var entitlements = await GetEntitlementsAsync();
        var recommendations = await GetRecommendationsAsync();
        var company = await GetCompanyInfoAsync();

        // The anonymous object's property names become the JSON keys. The camelCase policy leaves
        // these already-lowercase names unchanged, and version is a fixed string.
        var exportData = new
        {
            exportedAt = DateTime.UtcNow,
            version = "2.5",
            application = "LordaVan Desktop",
            company,
            dashboard,
            compliance,
            servers,
            entitlements,
            recommendations,
            disclaimer = Disclaimer
        };

        var json = JsonSerializer.Serialize(exportData, new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
        // Encoding.UTF8.GetBytes writes no byte-order mark, so the download holds only the JSON
        // text.
        return System.Text.Encoding.UTF8.GetBytes(json);
    }
}
