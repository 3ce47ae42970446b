using Bunit;
using LordaVan.Dashboard.Pages;
using LordaVan.Dashboard.Services;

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
        Assert.Equal("Acme Oil & Gas", Render<CompanyInfo>().Find("input").GetAttribute("value"));
    }
}
