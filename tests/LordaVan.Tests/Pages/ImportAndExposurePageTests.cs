/*
 * Page-level tests for import, dashboard, compliance, servers and entitlements, each driven
 * through bUnit like a user would. Most start from sample LMS folders loaded by
 * ImportSamplesAsync; the LMS-import test instead feeds folders to the page's pick button through
 * PickedFolder. Results are checked in the rendered markup and, where it matters, through the
 * local service.
 */
using Bunit;
using LordaVan.Dashboard.Pages;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Dashboard.Services;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Tests.Pages;

public class ImportAndExposurePageTests : PageTestContext
{
    [Fact]
    public async Task LmsImport_PickSampleFolder_ShowsHostAndExposure_EmptyFolderRefused_ClearAll()
    {
        var page = Render<LmsImport>();
        // The page's folder dialog returns whatever PickedFolder holds at the moment of the click.
        PickedFolder = Sample("dbprod01");
        await page.Find("button.pick-folder").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal("dbprod01", page.Find(".lms-host").TextContent));
        // Any amount other than "$0" shows the import produced exposure.
        Assert.NotEqual("$0", page.Find(".lms-total").TextContent);

        // An existing but empty folder is picked so the page's own check for missing scripts is
        // hit.
        PickedFolder = Directory.CreateDirectory(Path.Combine(DataDir, "empty")).FullName;
        await page.Find("button.pick-folder").ClickAsync(new());
        Assert.Contains("No script files provided", page.Find(".lms-errors").TextContent);

        // Clear-all needs a second click on the confirm button before anything is removed.
        await page.Find("button.clear-all").ClickAsync(new());
        await page.Find("button.confirm-clear").ClickAsync(new());
        Assert.Empty(await Get<LordaVanLocalService>().GetServersAsync());
    }

    [Fact]
    public async Task Dashboard_AfterTwoImports_ShowsBothHosts()
    {
        await ImportSamplesAsync("dbprod01", "dbcrm02");
        var page = Render<DashboardPage>();
        page.WaitForAssertion(() => Assert.Contains("dbcrm02", page.Markup));
        Assert.Contains("dbprod01", page.Markup);
        // Find returns the first matching element, so this is the first stat card, expected to
        // count the two hosts.
        Assert.Equal("2", page.Find(".sc-value").TextContent);
    }

    [Fact]
    public async Task Dashboard_OneDatabaseWithOver200NewerResults_StillCountsBothDatabases()
    {
        await ImportSamplesAsync("dbcrm02", "dbprod01");
        var db = Get<LordaVanDbContext>();
        var prod = db.DatabaseInstances.Single(d => d.InstanceName == "dbprod01").Id;
        // Adds 200 results for one database, each dated further in the future, so they are all
        // newer than the imported ones and outnumber the other database's rows.
        for (var i = 1; i <= 200; i++)
            db.ComplianceResults.Add(new ComplianceResult { Snapshot = new ScanSnapshot { DatabaseInstanceId = prod }, DatabaseInstanceId = prod,
                CalculatedAt = DateTime.UtcNow.AddMinutes(i), RiskLevel = RiskLevel.High });
        db.SaveChanges();

        var stats = await Get<LordaVanLocalService>().GetDashboardStatsAsync();
        // The four risk buckets must still add up to one latest result per database, so the other
        // database cannot be pushed out by the extra rows.
        Assert.Equal(2, stats.CriticalCount + stats.HighCount + stats.MediumCount + stats.LowCount);
    }

    [Fact]
    public async Task Compliance_AfterTwoImports_ShowsARowPerDatabase()
    {
        await ImportSamplesAsync("dbprod01", "dbcrm02");
        var page = Render<Compliance>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        Assert.Contains("dbprod01", page.Markup);
        Assert.Contains("dbcrm02", page.Markup);
    }

    [Fact]
    public async Task Servers_ClickRow_ShowsItsDatabases()
    {
        await ImportSamplesAsync("dbprod01", "dbcrm02");
        var page = Render<Servers>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.srv-row").Count));
        // Clicks the second server row, which the next assertion expects to be dbprod01.
        await page.FindAll("tr.srv-row")[1].ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("dbprod01", page.Find(".srv-detail").TextContent));
        // The detail table must have exactly one database row, and that row must carry a risk
        // class.
        Assert.Contains("risk-", Assert.Single(page.FindAll(".srv-detail tbody tr")).InnerHtml);
    }

    [Fact]
    public async Task Entitlements_Add_RefuseQuantityZero_Delete()
    {
        var page = Render<Entitlements>();
        // Saves quantity 4 first, then tries 0; the add button is clicked only when no save button
        // is showing.
        foreach (var quantity in new[] { "4", "0" })
        {
            if (page.FindAll("button.save-btn").Count == 0) await page.Find("button.action-primary").ClickAsync(new());
            page.Find("input[type=number]").Change(quantity);
            await page.Find("button.save-btn").ClickAsync(new());
        }
        Assert.Contains("Quantity must be positive", page.Find(".msg-error").TextContent);
        // The zero was refused, so only the first entitlement remains and it keeps its quantity of
        // 4.
        Assert.Equal(4, Assert.Single(await Get<LordaVanLocalService>().GetEntitlementsAsync()).Quantity);

        await page.Find("button.delete-btn").ClickAsync(new());
        Assert.Empty(await Get<LordaVanLocalService>().GetEntitlementsAsync());
        // After the delete, no row is left to offer another delete button.
        Assert.Empty(page.FindAll("button.delete-btn"));
    }
}
