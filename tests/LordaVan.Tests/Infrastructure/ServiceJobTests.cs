/*
 * Exercises the background services (seeding, recommendation engine, what-if simulator, trend
 * snapshots, cloud discovery) against a service provider built by TestServices.Create. Most tests
 * plant hosts and databases with their latest compliance result through AddDatabase, call one
 * service for the single organization, and check the amounts it returns or stores. The what-if
 * tests go through Simulate, which saves the scenario before the simulator loads it by id. Dispose
 * releases the provider after each test.
 */
using Microsoft.Extensions.DependencyInjection;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Infrastructure.Data;
using LordaVan.Infrastructure.Services;

namespace LordaVan.Tests.Infrastructure;

public class ServiceJobTests : IDisposable
{
    /// <summary>
    /// Built once per test instance, and xUnit creates a new instance for every test, so each test
    /// starts from its own seeded store.
    /// </summary>
    private readonly TestServices _sp = TestServices.Create();
    private LordaVanDbContext Db => _sp.GetRequiredService<LordaVanDbContext>();
    /// <summary>
    /// Single throws unless exactly one organization exists, so the tests rely on the seeded
    /// defaults and never add a second one.
    /// </summary>
    private Guid OrgId => Db.Organizations.Single().Id;

    /// <summary>A host with one database and its latest compliance result.</summary>
    private OracleDatabaseInstance AddDatabase(string host, OracleEdition edition, decimal exposure, RiskLevel risk = RiskLevel.High)
    {
        // Each call creates its own host in the one seeded environment, so two calls give two
        // servers, as the trend test below counts.
        var d = new OracleDatabaseInstance { InstanceName = host.ToUpperInvariant(), DatabaseName = host.ToUpperInvariant(), Edition = edition,
            Host = new DiscoveredHost { EnvironmentId = Db.Environments.Single().Id, Hostname = host, PhysicalCores = 8, PhysicalSockets = 2 } };
        // Adding the result also adds the instance, its host and the snapshot through EF Core's
        // graph tracking; the same exposure is used for the total and for the database share.
        Db.ComplianceResults.Add(new ComplianceResult { Snapshot = new ScanSnapshot { DatabaseInstance = d }, DatabaseInstance = d,
            ProcessorsRequired = 4, ProcessorGap = 4, TotalExposureUSD = exposure, DatabaseExposureUSD = exposure, RiskLevel = risk });
        Db.SaveChanges();
        return d;
    }

    /// <summary>
    /// The scenario is saved first because the simulator reads it back by id; the result is the
    /// simulator's return value.
    /// </summary>
    private async Task<WhatIfResult> Simulate(string actionsJson)
    {
        var scenario = new WhatIfScenario { OrganizationId = OrgId, Name = "Plan", ActionsJson = actionsJson };
        Db.WhatIfScenarios.Add(scenario);
        Db.SaveChanges();
        return await _sp.GetRequiredService<WhatIfSimulator>().SimulateAsync(OrgId, scenario.Id);
    }

    [Fact]
    public void SeedData_SecondRunAddsNothing_AndTheFileIsEncrypted()
    {
        // Defaults are expected to be present already, so this call must find and reuse them
        // rather than add a second organization, environment or notification setting.
        SeedData.EnsureDefaults(Db);
        Assert.Equal((1, 1, 1), (Db.Organizations.Count(), Db.Environments.Count(), Db.NotificationSettings.Count()));
        // An unencrypted SQLite file starts with the ASCII header "SQLite format 3", so finding
        // anything else in the first 15 bytes shows the file is encrypted.
        var header = File.ReadAllBytes(Path.Combine(_sp.DataDir, "lordavan.db"))[..15];
        Assert.NotEqual("SQLite format 3", System.Text.Encoding.ASCII.GetString(header));
    }

    [Fact]
    public async Task GenerateRecommendations_UnderTheTypeNamesTheReportsTranslate()
    {
        var d = AddDatabase("dbfin01", OracleEdition.EnterpriseEdition, 190_000m);
        Db.JavaInstallations.Add(new JavaInstallation { HostId = d.HostId, JavaVersion = "1.8.0_381", IsOracleJava = true, RequiresLicense = true, EstimatedAnnualCostUSD = 18_000m });
        Db.MiddlewareInstances.Add(new MiddlewareInstance { HostId = d.HostId, ProductName = "Oracle WebLogic Server", Status = MiddlewareStatus.Stopped, EstimatedExposureUSD = 100_000m });
        Db.SaveChanges();

        var recs = await _sp.GetRequiredService<RecommendationEngine>().GenerateAsync(OrgId);
        // Order() sorts by enum value, so the expected list follows the declaration order of
        // RecommendationType, not the order the engine returns.
        Assert.Equal([RecommendationType.EEtoSE2, RecommendationType.OracleJdkRemoval, RecommendationType.PrunStoppedMiddleware], recs.Select(r => r.Type).Order());
        // The downgrade saving is 190,000 minus the 7/19 that remains after EE → SE2: 190,000 −
        // 70,000 = 120,000.
        Assert.Equal(120_000m, recs.Single(r => r.Type == RecommendationType.EEtoSE2).EstimatedSavingsUSD);
    }

    [Fact]
    public async Task SimulateWhatIf_DowngradeThenOneLicence_ProjectsAndStoresTheSavings()
    {
        var ee = AddDatabase("dbfin01", OracleEdition.EnterpriseEdition, 190_000m);
        AddDatabase("dbcrm02", OracleEdition.StandardEdition2, 35_000m);

        // EE → SE2 leaves 7/19 of 190,000 = 70,000; one EE licence takes 47,500 off it
        var result = await Simulate($$"""[{ "Type": "DowngradeEdition", "TargetId": "{{ee.Id}}" }, { "Type": "AddLicenses", "Value": "1" }]""");
        // Current exposure is 190,000 + 35,000 = 225,000; projected exposure is (70,000 + 35,000)
        // − 47,500 = 57,500, rounded because the 7/19 share can leave a long decimal.
        Assert.Equal((225_000m, 57_500m), (result.CurrentExposureUSD, Math.Round(result.ProjectedExposureUSD, 2)));
        // One impact entry is expected for each of the two actions.
        Assert.Equal(2, result.ActionImpacts.Count);
        // The simulator also writes back to the stored scenario, not only to the returned result.
        Assert.True(Db.WhatIfScenarios.Single().IsCalculated);
    }

    [Fact]
    public async Task SimulateWhatIf_DisableOptionAfterDowngrade_KeepsTheDowngrade()
    {
        var ee = AddDatabase("dbfin01", OracleEdition.EnterpriseEdition, 190_000m);
        var result = Db.ComplianceResults.Single();
        (result.DatabaseExposureUSD, result.OptionExposureUSD) = (142_500m, 47_500m);
        Db.SaveChanges();

        // EE → SE2 leaves 7/19 of 190,000 = 70,000; the option takes 11,500 off that
        var simulated = await Simulate($$"""[{ "Type": "DowngradeEdition", "TargetId": "{{ee.Id}}" }, { "Type": "DisableOption", "TargetId": "{{ee.Id}}", "Value": "11500" }]""");
        // 70,000 − 11,500 = 58,500: the option removal is taken from the downgraded amount, so the
        // earlier action is not undone.
        Assert.Equal(58_500m, Math.Round(simulated.ProjectedExposureUSD, 2));
    }

    [Fact]
    public async Task SimulateWhatIf_AddLicenses_SpendsOneLicencePerDatabaseUnderOneLicence()
    {
        AddDatabase("dbapp01", OracleEdition.EnterpriseEdition, 10_000m);
        AddDatabase("dbapp02", OracleEdition.EnterpriseEdition, 10_000m);

        var result = await Simulate("""[{ "Type": "AddLicenses", "Value": "1" }]""");
        // One licence clears one of the two 10,000 databases, which leaves 10,000 rather than
        // spreading the licence over both.
        Assert.Equal(10_000m, result.ProjectedExposureUSD);
    }

    [Fact]
    public async Task CreateDailySnapshot_SumsTheLatestResults()
    {
        AddDatabase("dbfin01", OracleEdition.EnterpriseEdition, 190_000m, RiskLevel.High);
        AddDatabase("dbcrm02", OracleEdition.StandardEdition2, 35_000m, RiskLevel.Medium);

        var trend = await _sp.GetRequiredService<TrendService>().CreateDailySnapshotAsync(OrgId);
        // Two servers, because each database got its own host; neither database is compliant;
        // 190,000 + 35,000 = 225,000; High is the worse of the two risks.
        Assert.Equal((2, 2, 0, 225_000m, RiskLevel.High), (trend.TotalServers, trend.TotalDatabases, trend.CompliantDatabases, trend.TotalExposureUSD, trend.HighestRisk));
    }

    [Fact]
    public async Task CloudImport_ThenSummary_CountsProcessorsAndByolSavings()
    {
        var cloud = _sp.GetRequiredService<CloudDiscoveryService>();
        await cloud.ImportAsync(OrgId, CloudProvider.AWS,
        [
            new() { CloudInstanceId = "arn:rds:fin", InstanceName = "fin", InstanceClass = "db.r5.2xlarge", Region = "eu-west-1", Edition = "ee", LicenseModel = "license-included" },
            new() { CloudInstanceId = "arn:rds:crm", InstanceName = "crm", InstanceClass = "db.r6i.xlarge", Region = "eu-west-1", Edition = "se2", LicenseModel = "byol" },
        ]);

        var summary = await cloud.GetSummaryAsync(OrgId);
        // The instance classes give 8 + 4 = 12 vCPUs, and the expected 6 processors are half of
        // that; one instance is license-included and one is BYOL.
        Assert.Equal((2, 12, 6, 1, 1), (summary.TotalInstances, summary.TotalVCPUs, summary.TotalProcessorsRequired, summary.LicenseIncludedCount, summary.BYOLCount));
        // License-included EE costs twice the BYOL rate: 1.92 $/h × 730 h × 12 months saved
        Assert.Equal(16_819.2m, summary.TotalBYOLSavingsUSD);
        // Ordering by `InstanceName == "crm"` puts fin (false) before crm (true), so the "ee" and
        // "se2" strings must map to these two editions.
        Assert.Equal([OracleEdition.EnterpriseEdition, OracleEdition.StandardEdition2], summary.Instances.OrderBy(i => i.InstanceName == "crm").Select(i => i.Edition));
    }

    /// <summary>
    /// Disposes the provider that owns the test's store.
    /// </summary>
    public void Dispose() => _sp.Dispose();
}
