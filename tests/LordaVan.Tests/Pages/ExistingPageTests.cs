using Bunit;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Dashboard.Pages;
using LordaVan.Dashboard.Services;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Tests.Pages;

public class ExistingPageTests : PageTestContext
{
    [Fact]
    public async Task Cloud_AddTwoInstances_DeleteOne()
    {
        var page = Render<Cloud>();
        foreach (var name in new[] { "erp-prod", "crm-dev" })
        {
            await page.Find("button.action-primary").ClickAsync(new());
            // The selector matches the text box whether or not its type attribute is written out.
            page.Find("input[type=text], input:not([type])").Change(name);
            // The second select is the edition.
            page.FindAll("select")[1].Change("StandardEdition2");
            await page.FindAll("button.action-primary")[1].ClickAsync(new()); // the form's Save
        }
        Assert.Contains("erp-prod", page.Markup);
        Assert.Contains("StandardEdition2", page.Markup);

        // This deletes the first row only; one of the two instances must remain.
        await page.FindAll("tbody button").First().ClickAsync(new());
        Assert.Single((await Get<LordaVanLocalService>().GetCloudSummaryAsync()).Instances);
    }

    [Fact]
    public async Task Alerts_MarkRead_MarkAllRead_Dismiss()
    {
        var db = Get<LordaVanDbContext>();
        var org = db.Organizations.Single().Id;
        foreach (var (title, severity) in new[] { ("Exposure up", AlertSeverity.Critical), ("New feature", AlertSeverity.Warning), ("FYI", AlertSeverity.Info) })
            db.Alerts.Add(new ComplianceAlert { OrganizationId = org, Title = title, Message = title, Severity = severity, Type = AlertType.NewComplianceGap });
        db.SaveChanges();

        var page = Render<Alerts>();
        // Marking one of the three as read leaves two unread.
        await page.FindAll("button.action-read").First().ClickAsync(new());
        Assert.Equal(2, (await Get<LordaVanLocalService>().GetAlertSummaryAsync()).UnreadCount);
        await page.Find("button.mark-all-btn").ClickAsync(new());
        // Dismissing after mark-all leaves no unread alerts and two recent ones. The page must
        // drop the dismissed row and still show two dismiss buttons.
        await page.FindAll("button.action-dismiss").First().ClickAsync(new());

        var summary = await Get<LordaVanLocalService>().GetAlertSummaryAsync();
        Assert.Equal((0, 2), (summary.UnreadCount, summary.RecentAlerts.Count));
        Assert.Equal(2, page.FindAll("button.action-dismiss").Count);
    }

    [Fact]
    public async Task Settings_SaveNotificationSettings_IsReadBack()
    {
        var page = Render<Settings>();
        // The first toggle is risk-change notification. It starts on, so one click turns it off.
        await page.FindAll(".toggle-row")[0].ClickAsync(new());
        await page.Find("button.action-primary").ClickAsync(new());

        var saved = await Get<LordaVanLocalService>().GetNotificationSettingsAsync();
        Assert.False(saved!.NotifyOnRiskChange);
        // The saved message may render after the click returns, so the test waits for it.
        page.WaitForAssertion(() => Assert.Contains("Saved", page.Markup));
    }

    [Fact]
    public async Task Middleware_AfterImport_ShowsWebLogicAndItsExposure()
    {
        await ImportSamplesAsync("dbprod01");
        var page = Render<Middleware>();
        var row = page.WaitForElement("tr.row-exposure");
        Assert.Contains("Oracle WebLogic Server", row.TextContent);
        // WebLogic exposure is shown in short form as "$200K".
        Assert.Equal("$200K", row.QuerySelector(".exposure-val")!.TextContent);
    }

    [Fact]
    public async Task Java_AfterImport_ShowsOracleJdkAsLicenceRequired_CostFromEmployeeCount()
    {
        var db = Get<LordaVanDbContext>();
        // The employee count is set before the import so the Java cost is worked out from 250
        // employees, shown as $45K.
        db.Organizations.Single().EmployeeCount = 250;
        db.SaveChanges();
        await ImportSamplesAsync("dbprod01");
        var page = Render<Java>();
        var row = page.WaitForElement("tr.row-license-warn");
        Assert.Contains("1.8.0_381", row.TextContent);
        Assert.NotNull(row.QuerySelector(".license-req-yes"));
        Assert.Contains("$45K", page.Find(".summary-grid").TextContent);
    }

    [Fact]
    public async Task Scans_AfterImport_ShowsACompletedScanOfTheHost()
    {
        await ImportSamplesAsync("dbprod01");
        var page = Render<Scans>();
        var pill = page.WaitForElement(".status-pill-completed");
        Assert.Contains("Completed", pill.TextContent);
        Assert.Equal("dbprod01", page.Find(".host-name").TextContent);
    }

    [Fact]
    public async Task Analytics_AfterImport_ShowsTodaysTrendRow()
    {
        await ImportSamplesAsync("dbprod01");
        var page = Render<Analytics>();
        var row = page.WaitForElement("tbody tr.table-row-hover");
        // The trend row's day is compared in UTC.
        Assert.Equal(DateTime.UtcNow.ToString("dd"), row.QuerySelector(".date-day")!.TextContent);
        Assert.Equal("1", row.QuerySelector("td.num")!.TextContent);
    }
}
