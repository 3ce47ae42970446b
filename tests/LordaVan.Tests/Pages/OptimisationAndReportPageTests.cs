/*
 * Works through the optimisation, what-if, reports and audit-log pages on data from two sample
 * imports. Each test clicks the page's buttons like a user would and checks the result in both the
 * markup and the local service, and report exports are read from the Saved map filled by the test
 * context's save dialog.
 */
using System.Text;
using System.Text.Json;
using Bunit;
using LordaVan.Dashboard.Pages;
using LordaVan.Dashboard.Services;
using ReportsPage = LordaVan.Dashboard.Pages.Reports;

namespace LordaVan.Tests.Pages;

/// <summary>The pages of issue 9: optimisation, what-if, reports, audit log, each used as a user would after two imports.</summary>
public class OptimisationAndReportPageTests : PageTestContext
{
    private LordaVanLocalService Api => Get<LordaVanLocalService>();

    [Fact]
    public async Task Recommendations_Generate_AcceptOne_DismissOne()
    {
        await ImportSamplesAsync("dbprod01", "dbcrm02");
        var page = Render<Recommendations>();
        await page.Find("button.gen-btn").ClickAsync(new());
        var total = page.FindAll("tr.rec-row").Count;
        // The markup is passed as the failure message so a short list can be inspected.
        Assert.True(total >= 2, page.Markup);

        await page.FindAll("button.rec-accept")[0].ClickAsync(new());
        // `[^1]` dismisses the last row, which is a different row from the accepted first one.
        await page.FindAll("button.rec-dismiss")[^1].ClickAsync(new());

        var recs = await Api.GetRecommendationsAsync();
        // The dismissed recommendation leaves the total, while the accepted one stays and is
        // counted as accepted.
        Assert.Equal((total - 1, 1), (recs.TotalCount, recs.AcceptedCount));
        Assert.Equal(total - 1, page.FindAll("tr.rec-row").Count);
    }

    [Fact]
    public async Task WhatIf_NamelessRefused_RemoveHostAndAddLicenses_SimulateShowsSavings_Archive()
    {
        await ImportSamplesAsync("dbprod01", "dbcrm02");
        var page = Render<WhatIf>();
        await page.Find("button.wi-new").ClickAsync(new());
        await page.Find("button.wi-save").ClickAsync(new());
        // Saving with an empty name is refused before anything is stored.
        Assert.Contains("Scenario name is required", page.Find(".wi-error").TextContent);

        page.Find("input.wi-name").Change("Retire dbcrm02");
        // The target select takes the host id as a string.
        var crm = (await Api.GetServersAsync()).Single(h => h.Hostname == "dbcrm02").Id.ToString();
        page.Find("select.wi-target").Change(crm);
        // This first action keeps the type select's initial value, which the ActionsJson check
        // below expects to be RemoveHost.
        await page.Find("button.wi-add").ClickAsync(new());
        page.Find("select.wi-type").Change("AddLicenses");
        page.Find("input.wi-value").Change("2");
        await page.Find("button.wi-add").ClickAsync(new());
        await page.Find("button.wi-save").ClickAsync(new());
        await page.Find("button.wi-sim").ClickAsync(new());

        var s = Assert.Single(await Api.GetWhatIfScenariosAsync());
        Assert.Contains("\"RemoveHost\"", s.ActionsJson);
        // ActionsJson is passed as the failure message so the stored actions can be seen.
        Assert.True(s.SavingsUSD > 0 && s.ProjectedExposureUSD < s.CurrentExposureUSD, s.ActionsJson);
        // The page shows the savings as whole dollars with group separators.
        Assert.Contains($"${s.SavingsUSD:N0}", page.Find(".wi-result").TextContent);

        await page.Find("button.wi-archive").ClickAsync(new());
        // An archived scenario no longer appears in the list.
        Assert.Empty(await Api.GetWhatIfScenariosAsync());
    }

    [Fact]
    public async Task Reports_NothingBeforeImport_ThenPdfExcelJsonSaved()
    {
        // Before any import the page offers no PDF export button.
        Assert.Empty(Render<ReportsPage>().FindAll("button.rep-pdf"));
        await ImportSamplesAsync("dbprod01", "dbcrm02");
        var page = Render<ReportsPage>();
        foreach (var kind in new[] { "pdf", "xlsx", "json" })
            await page.Find($"button.rep-{kind}").ClickAsync(new());

        // Export file names carry the local date, so it is built the same way here.
        var day = DateTime.Now.ToString("yyyy-MM-dd");
        // A PDF starts with "%PDF"; an xlsx file is a zip archive, so it starts with "PK".
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Saved[$"LordaVan_Audit_{day}_en.pdf"], 0, 4));
        Assert.StartsWith("PK", Encoding.ASCII.GetString(Saved[$"LordaVan_Report_{day}_en.xlsx"], 0, 2));
        // Parse throws if the exported JSON is malformed.
        JsonDocument.Parse(Saved[$"LordaVan_Export_{day}.json"]);
        Assert.Contains($"LordaVan_Export_{day}.json", page.Find(".msg-ok").TextContent);
    }

    [Fact]
    public async Task AuditLog_ListsTheImports()
    {
        await ImportSamplesAsync("dbprod01", "dbcrm02");
        // Each table row's text is collected so a row can be matched by its host name.
        var rows = Render<AuditLog>().FindAll("tbody tr").Select(r => r.TextContent).ToList();
        Assert.Contains(rows, r => r.Contains("dbprod01"));
        Assert.Contains(rows, r => r.Contains("dbcrm02"));
    }
}
