/*
 * Checks ComplianceEngine's processor counts, dollar exposure, risk level and compliance percent,
 * using the real mapper and core factor resolver. Calc wraps the host in a fresh snapshot whose
 * listed features are all marked currently used and adds an instance of the given edition. The
 * class shares the EditionPrices collection, so xUnit never runs it alongside the tests that
 * change the engine's static edition prices, on which the figures below depend.
 */
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Engine.Mappers;
using LordaVan.Engine.Services;

namespace LordaVan.Tests.Engine;

[Collection("EditionPrices")]
public class ComplianceEngineTests
{
    private readonly ComplianceEngine _engine = new(new FeatureLicenseMapper(), new CoreFactorResolver());

    private static DiscoveredHost Host(int cores, int sockets = 2) => new()
    {
        Hostname = "db01", PhysicalCores = cores, PhysicalSockets = sockets, ProcessorModel = "Intel(R) Xeon(R) Gold 6248"
    };

    private static LicenseEntitlement Ent(string product, LicenseMetricType metric, int qty)
        => new() { ProductName = product, MetricType = metric, Quantity = qty };

    private ComplianceResult Calc(DiscoveredHost host, OracleEdition edition, LicenseEntitlement[] ents, params string[] usedFeatures)
    {
        var snapshot = new ScanSnapshot { ScanStartedAt = DateTime.UtcNow };
        foreach (var f in usedFeatures)
            snapshot.Features.Add(new DetectedFeature { FeatureName = f, CurrentlyUsed = true });
        return _engine.Calculate(snapshot, host, new OracleDatabaseInstance { Edition = edition }, ents, []);
    }

    [Fact]
    public void EnterpriseEdition_ProcessorGapAndUnlicensedOption_AddUp()
    {
        // 8 Xeon cores x 0.5 = 4 processors; 2 owned; Partitioning used without licence
        var r = Calc(Host(8), OracleEdition.EnterpriseEdition,
            [Ent("Oracle Database Enterprise Edition", LicenseMetricType.ProcessorBased, 2)], "Partitioning");

        Assert.Equal(4, r.ProcessorsRequired);
        Assert.Equal(2, r.ProcessorGap);
        // Database exposure covers only the gap, 2 × 47,500 = 95,000, while the option is charged
        // on all 4 required processors, 4 × 11,500 = 46,000.
        Assert.Equal(2 * 47_500m, r.DatabaseExposureUSD);
        Assert.Equal(4 * 11_500m, r.OptionExposureUSD);
        Assert.Equal(95_000m + 46_000m, r.TotalExposureUSD);
        Assert.Equal(RiskLevel.High, r.RiskLevel);
        // 2 processors owned of 4 required gives 50 percent.
        Assert.Equal(50m, r.CompliancePercent);
    }

    [Fact]
    public void StandardEdition2_IsCappedBySockets()
    {
        var r = Calc(Host(32, sockets: 4), OracleEdition.StandardEdition2, []);
        // Four sockets still give 2 processors, so SE2 is capped at two here, at 2 × 17,500 =
        // 35,000.
        Assert.Equal(2, r.ProcessorsRequired);
        Assert.Equal(2 * 17_500m, r.TotalExposureUSD);
    }

    [Fact]
    public void Express_IsAlwaysCompliant()
    {
        var r = Calc(Host(64), OracleEdition.Express, [], "Partitioning");
        Assert.Equal(0m, r.TotalExposureUSD);
        Assert.Equal(100m, r.CompliancePercent);
    }

    [Fact]
    public void NamedUserPlus_IsConvertedAtTwentyFivePerProcessorForEnterprise()
    {
        var r = Calc(Host(8), OracleEdition.EnterpriseEdition,
            [Ent("Oracle Database Enterprise Edition", LicenseMetricType.NamedUserPlus, 100)]);
        // 100 named users divided by 25 gives 4 processors, exactly the 4 required (8 Xeon cores ×
        // 0.5).
        Assert.Equal(4, r.ProcessorsOwned);
        Assert.Equal(0, r.ProcessorGap);
        Assert.Equal(RiskLevel.Low, r.RiskLevel);
    }

    [Fact]
    public void VmwareSoftPartition_IsFlagged()
    {
        var host = Host(16);
        host.IsVirtualized = true;
        host.VirtTech = VirtualizationTech.VMware;
        host.PartitionType = PartitionType.Soft;
        var r = Calc(host, OracleEdition.EnterpriseEdition, []);
        Assert.True(r.VmwareWarning);
        Assert.Contains("VMware soft partition", r.ExplanationText);
    }
}
