/*
 * Covers start-up and licensing: a first start runs inside the trial, the activation page refuses
 * an empty key and a key that cannot be verified, and once the trial has run out only activation
 * is shown.
 */
using Bunit;
using LordaVan.Dashboard.Host;
using LordaVan.Dashboard.Pages;

namespace LordaVan.Tests.Pages;

public class StartTests : PageTestContext
{
    [Fact]
    public void FirstStart_OpensTheDashboardInsideTheTrial_AndActivateOffersToContinueIt()
    {
        // The first render starts the trial, so the splash and the app layout appear together and
        // no activation page is shown.
        var root = Render<DashboardRoot>();
        Assert.NotNull(root.Find(".splash-screen"));
        Assert.NotNull(root.Find(".app-layout"));
        Assert.Empty(root.FindAll(".activate-page"));

        var activate = Render<Activate>();
        Assert.Contains("Trial - 14 days remaining", activate.Markup);
        Assert.Contains("Continue Trial", activate.Markup);
    }

    [Fact]
    public async Task Activate_RefusesAnEmptyKey_AndAKeyThatCannotBeVerified()
    {
        var page = Render<Activate>();
        await page.Find("button.btn-primary").ClickAsync(new());
        Assert.Contains("Please enter a license key.", page.Find(".result-msg").TextContent);

        // A two-part key separated by a dot, which cannot be verified here.
        page.Find("textarea").Change("eyJsaWNlbnNlZFRvIjoiQWNtZSJ9.c2lnbmF0dXJl");
        await page.Find("button.btn-primary").ClickAsync(new());
        Assert.Contains("no public key is installed", page.Find(".result-msg").TextContent);
        // A refused key must not be written to disk.
        Assert.False(File.Exists(Path.Combine(DataDir, "license.key")));
    }

    [Fact]
    public void TrialOver_StartShowsOnlyActivation()
    {
        // This first render creates the trial state on disk so it can be overwritten next.
        Render<DashboardRoot>();
        // Moves the trial start 15 days back, past the 14 days shown on a first start.
        File.WriteAllText(Path.Combine(DataDir, "trial.dat"), DateTime.UtcNow.AddDays(-15).ToString("O"));

        // The re-render reads the backdated file and shows only the activation page.
        var root = Render<DashboardRoot>();
        Assert.NotNull(root.Find(".activate-page"));
        Assert.Empty(root.FindAll(".app-layout"));
        Assert.Contains("Trial expired", root.Markup);
    }
}
