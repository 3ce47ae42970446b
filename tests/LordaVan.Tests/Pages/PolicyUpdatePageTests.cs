/*
 * Feeds the policy-update page an unsigned policy file through the picked folder. The page must
 * refuse the file with its localized signature error, still show the file's description and change
 * log, keep the apply button disabled, and leave no active policy.
 */
using System.Text.Json;
using Bunit;
using LordaVan.Core.Policy;
using LordaVan.Dashboard.Pages;
using LordaVan.Dashboard.Services;
using LordaVan.Engine.Policy;

namespace LordaVan.Tests.Pages;

public class PolicyUpdatePageTests : PageTestContext
{
    [Fact]
    public async Task UnsignedPolicy_IsRefusedWithSignatureError_SummaryStillShown()
    {
        PickedFolder = Directory.CreateDirectory(Path.Combine(DataDir, "pick")).FullName;
        // The policy has content but no signature.
        var policy = new OraPolicyFile
        {
            Version = "2026.07", Released = "2026-07-01", Description = "Quarterly update", ChangeLog = ["New Xeon factors"],
            CoreFactors = [new() { Vendor = "Intel", ProcessorFamily = "Xeon", ProcessorModel = "Gold 6548", CoreFactor = 0.5 }],
        };
        await File.WriteAllTextAsync(Path.Combine(PickedFolder, "update.orapolicy"), JsonSerializer.Serialize(policy));

        var page = Render<PolicyUpdate>();
        await page.Find("button.pu-pick").ClickAsync(new());

        // The expected message comes from the localization service, so the check holds in whatever
        // language is active.
        Assert.Contains(Get<LocalizationService>().T("policy.err_unsigned"), page.Find(".pu-error").TextContent);
        Assert.Contains("Quarterly update", page.Markup);
        Assert.Contains("New Xeon factors", page.Markup);
        // Apply stays disabled because the file was refused.
        Assert.True(page.Find("button.pu-apply").HasAttribute("disabled"));
        Assert.Null(Get<OraPolicyService>().ActivePolicy);
    }
}
