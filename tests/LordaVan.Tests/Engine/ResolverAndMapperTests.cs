/*
 * Checks core factor resolution and feature-to-licence mapping against the built-in defaults.
 */
using LordaVan.Core.Entities;
using LordaVan.Engine.Mappers;
using LordaVan.Engine.Services;

namespace LordaVan.Tests.Engine;

public class ResolverAndMapperTests
{
    [Fact]
    public void CoreFactorResolver_TableEntryWins_ElseDefaults()
    {
        var resolver = new CoreFactorResolver();
        var table = new List<CoreFactorEntry>
        {
            new() { ProcessorFamily = "Xeon", CoreFactor = 0.75m, EffectiveFrom = new DateTime(2020, 1, 1) }
        };
        var now = DateTime.UtcNow;

        // The table entry for family Xeon overrides the default: 0.75 with the table, 0.5 without
        // it, and 1.0 for a model with no known family.
        Assert.Equal(0.75m, resolver.Resolve("Intel Xeon Gold 6248", now, table));
        Assert.Equal(0.5m, resolver.Resolve("Intel Xeon Gold 6248", now, []));
        Assert.Equal(1.0m, resolver.Resolve("Mystery CPU 9000", now, []));
    }

    [Fact]
    public void FeatureLicenseMapper_FlashbackIsFree_DiagnosticsNeedsPack()
    {
        var mapper = new FeatureLicenseMapper();
        // Null means the feature needs no separate licence.
        Assert.Null(mapper.MapFeature("Flashback Database"));
        Assert.Equal("Diagnostics Pack", mapper.MapFeature("Automatic Workload Repository")?.RequiredLicenseName);
        Assert.Equal("Diagnostics Pack", mapper.MapFeature("ASH")?.RequiredLicenseName);
    }
}
