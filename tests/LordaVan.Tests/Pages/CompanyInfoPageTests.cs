/*
 * Drives the company-info page through bUnit: a save is checked both through the local service and
 * by rendering the page again, and a save refused by the database must show an error and no save
 * badge.
 */
using Bunit;
using LordaVan.Dashboard.Pages;
using LordaVan.Dashboard.Services;
using LordaVan.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace LordaVan.Tests.Pages;

public class CompanyInfoPageTests : PageTestContext
{
    [Fact]
    public async Task CompanyInfo_EditAndSave_IsReadBack()
    {
        var page = Render<CompanyInfo>();
        page.Find("input").Change("Acme Oil & Gas");
        await page.Find("button").ClickAsync(new());

        Assert.Equal("Acme Oil & Gas", (await Get<LordaVanLocalService>().GetCompanyInfoAsync())!.CompanyName);
        // A fresh render has to load the stored name into the input, not reuse the earlier page's
        // state.
        Assert.Equal("Acme Oil & Gas", Render<CompanyInfo>().Find("input").GetAttribute("value"));
    }

    [Fact]
    public async Task CompanyInfo_SaveRefusedByTheDatabase_SaysSo()
    {
        var page = Render<CompanyInfo>();
        Get<LordaVanDbContext>().Database.ExecuteSqlRaw("PRAGMA query_only = ON");   // a database that takes no writes
        page.Find("input").Change("Acme Oil & Gas");
        await page.Find("button").ClickAsync(new());

        // The error text is expected to carry the database's own refusal wording.
        Assert.Contains("readonly", page.Find(".msg-error").TextContent);
        // No badge means the failed save was not reported as saved.
        Assert.Empty(page.FindAll(".save-badge"));
    }
}
