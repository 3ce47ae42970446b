/*
 * Checks the local service directly: one LMS import must store the host and run the whole
 * post-import pipeline, and the stats, overview and JSON report must reflect it. Further tests
 * cover alert counting with dismissed alerts and entitlement seeding by id.
 */
using System.Text.Json;
using LordaVan.Core.Enums;
using LordaVan.Dashboard.Services;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Tests.Pages;

public class LocalServiceTests : PageTestContext
{
    [Fact]
    public async Task ImportLms_StoresTheHostAndRunsThePostImportPipeline_ThenStatsOverviewAndJsonCountIt()
    {
        await ImportSamplesAsync("dbprod01");

        var db = Get<LordaVanDbContext>();
        var host = db.Hosts.Single();
        // The hostname and 16 physical cores come from the dbprod01 sample files.
        Assert.Equal(("dbprod01", 16), (host.Hostname, host.PhysicalCores));
        var result = db.ComplianceResults.Single();
        Assert.Equal(440_000m, result.TotalExposureUSD);
        // OptionGapsJson holds a JSON array whose first entry names the option with a gap.
        Assert.Equal("Diagnostics Pack", JsonDocument.Parse(result.OptionGapsJson!).RootElement[0].GetProperty("OptionName").GetString());
        // The pipeline marks the snapshot completed, stores one middleware instance and one Java
        // installation, and produces recommendations, one trend point, one new-gap alert and an
        // audit entry.
        Assert.Equal(ScanStatus.Completed, db.Snapshots.Single().Status);
        Assert.Single(db.MiddlewareInstances);
        Assert.Single(db.JavaInstallations);
        Assert.NotEmpty(db.Recommendations);
        Assert.Single(db.Trends);
        Assert.Equal(AlertType.NewComplianceGap, db.Alerts.Single().Type);
        Assert.Contains(db.AuditLog, a => a.Action == AuditAction.EntitlementImported);

        var api = Get<LordaVanLocalService>();
        var stats = await api.GetDashboardStatsAsync();
        // One server, one database and one scan, all from the single import.
        Assert.Equal((1, 1, 1), (stats.TotalServers, stats.TotalDatabases, stats.TotalScans));
        Assert.Equal("dbprod01", Assert.Single(stats.RecentScans).HostName);
        var overview = await api.GetComplianceOverviewAsync();
        Assert.Equal((1, 440_000m), (overview.TotalDatabases, overview.TotalExposureUSD));

        var json = JsonDocument.Parse(await api.DownloadJsonReportAsync());
        // The JSON report uses lower-case property names, starting with a servers array.
        Assert.Equal("dbprod01", json.RootElement.GetProperty("servers")[0].GetProperty("hostname").GetString());
    }

    [Fact]
    public async Task AlertSummary_CountsWarningsAsWarnings_AndLeavesDismissedOut()
    {
        var db = Get<LordaVanDbContext>();
        var org = db.Organizations.Single().Id;
        // Two active alerts and one dismissed warning; only the active warning may be counted.
        db.Alerts.AddRange(
            new() { OrganizationId = org, Title = "w", Severity = AlertSeverity.Warning },
            new() { OrganizationId = org, Title = "i", Severity = AlertSeverity.Info },
            new() { OrganizationId = org, Title = "gone", Severity = AlertSeverity.Warning, IsDismissed = true });
        db.SaveChanges();

        var summary = await Get<LordaVanLocalService>().GetAlertSummaryAsync();
        Assert.Equal(1, summary.WarningCount);
        // The dismissed alert must not appear among the recent alerts either.
        Assert.DoesNotContain(summary.RecentAlerts, a => a.Title == "gone");
    }

    [Fact]
    public async Task SeedLicenseEntitlement_NewId_IsListedForTheOrganization()
    {
        var api = Get<LordaVanLocalService>();
        // A fresh Guid is used as the entitlement id, and the last two optional values are left
        // null.
        await api.SeedLicenseEntitlementAsync(Guid.NewGuid(), "Oracle Database Enterprise Edition", "ProcessorBased", 4, "CSI-1", null, null);
        Assert.Equal(4, Assert.Single(await api.GetEntitlementsAsync()).Quantity);
    }
}
