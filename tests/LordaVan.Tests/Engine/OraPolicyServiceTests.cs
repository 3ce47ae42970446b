/*
 * Tests reading, applying and reloading .orapolicy files in a temporary directory. xUnit builds a
 * new class instance for each test, so each test gets its own directory, which Dispose deletes.
 * Applying a policy changes ComplianceEngine's static edition prices, so Dispose resets them, and
 * the class joins the EditionPrices collection so it never runs alongside other price-dependent
 * tests.
 */
using LordaVan.Core.Enums;
using LordaVan.Core.Policy;
using LordaVan.Engine.Policy;
using LordaVan.Engine.Services;

namespace LordaVan.Tests.Engine;

[Collection("EditionPrices")]
public sealed class OraPolicyServiceTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("lordavan-policy-").FullName;

    [Fact]
    public async Task BrokenJson_IsRefused()
    {
        var file = Path.Combine(_dir, "broken.orapolicy");
        // The JSON is cut off in the middle of an array, so parsing fails and exactly one PARSE
        // error is reported.
        await File.WriteAllTextAsync(file, "{ \"version\": \"2026.07\", \"coreFactors\": [ ");

        var result = await new OraPolicyService(_dir).ValidateAsync(file);

        Assert.False(result.IsValid);
        Assert.Equal("PARSE", Assert.Single(result.Errors).Code);
    }

    [Fact]
    public async Task AppliedPolicy_IsKept_AndItsPricesComeBackAtInitialize()
    {
        var policy = new OraPolicyFile
        {
            Version = "2026.07",
            FeatureMappings = [new() { FeatureName = "Enterprise Edition", RequiredLicense = "Oracle Database Enterprise Edition", ListPricePerProc = 52_000m },
                new() { FeatureName = "Standard Edition 2", RequiredLicense = "Oracle Database Standard Edition 2", ListPricePerProc = 19_000m }],
        };
        var applied = await new OraPolicyService(_dir).ApplyAsync(policy, "prices.orapolicy");
        Assert.Equal(2, applied.FeatureMappingsAdded);
        // Prices go back to defaults before the restart, so the prices asserted below can come
        // only from the policy that InitializeAsync reloads.
        ComplianceEngine.ResetPricesToDefaults();

        var restarted = new OraPolicyService(_dir);
        await restarted.InitializeAsync();

        Assert.Equal(52_000m, ComplianceEngine.GetEditionPrice(OracleEdition.EnterpriseEdition));
        // SE2 takes the policy's 19,000, while Standard Edition, absent from the policy, keeps
        // 17,500.
        Assert.Equal((19_000m, 17_500m), (ComplianceEngine.GetEditionPrice(OracleEdition.StandardEdition2), ComplianceEngine.GetEditionPrice(OracleEdition.StandardEdition)));
        Assert.Equal("2026.07", restarted.ActivePolicy!.Version);
        Assert.Equal("prices.orapolicy", Assert.Single(restarted.History).FileName);
    }

    public void Dispose()
    {
        ComplianceEngine.ResetPricesToDefaults();
        Directory.Delete(_dir, true);
    }
}
