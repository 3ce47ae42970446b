/*
 * Feeds agent snapshots as JSON through ScanProcessingService and checks what it stores: host,
 * database instance, features, options, compliance result, trend, alerts and audit entry. Process
 * takes the context and the service from the same TestServices provider. It passes
 * db.Organizations.Single(), so the test database must hold exactly one organization, and a failed
 * result stops the test with the service's own error text.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Infrastructure.Data;
using LordaVan.Infrastructure.Services;

namespace LordaVan.Tests.Infrastructure;

[Collection("EditionPrices")]
public class ScanProcessingTests
{
    // An agent snapshot: v$version, v$instance, v$database, v$osstat, DBA_FEATURE_USAGE_STATISTICS, v$option
    private const string AgentSnapshot = """
        {
          "version":  [{ "BANNER": "Oracle Database 19c Enterprise Edition Release 19.0.0.0.0 - Production" }],
          "instance": [{ "INSTANCE_NAME": "FINPROD", "HOST_NAME": "dbfin01" }],
          "database": [{ "NAME": "FINPROD", "DB_UNIQUE_NAME": "FINPROD_SITE1", "PLATFORM_NAME": "Linux x86 64-bit", "DATABASE_ROLE": "PRIMARY" }],
          "osstat":   [{ "STAT_NAME": "NUM_CPUS", "VALUE": 32 }, { "STAT_NAME": "NUM_CPU_CORES", "VALUE": 16 }, { "STAT_NAME": "NUM_CPU_SOCKETS", "VALUE": 2 }],
          "features": [{ "NAME": "Partitioning (User)", "DETECTED_USAGES": 40, "CURRENTLY_USED": "TRUE" },
                       { "NAME": "Flashback Database", "DETECTED_USAGES": 0, "CURRENTLY_USED": "FALSE" }],
          "options":  [{ "PARAMETER": "Partitioning", "VALUE": "TRUE" }, { "PARAMETER": "Real Application Clusters", "VALUE": "FALSE" }]
        }
        """;

    private static async Task<(ProcessingResult, LordaVanDbContext)> Process(TestServices sp, string raw, string hash)
    {
        var db = sp.GetRequiredService<LordaVanDbContext>();
        // The whole snapshot travels as RawDataJson, and the hash is passed as given: 64
        // characters in the first test and a short one in the second.
        var snapshot = new ScanSnapshot { ScanStartedAt = DateTime.UtcNow, SnapshotHash = hash, RawDataJson = raw };
        var result = await sp.GetRequiredService<ScanProcessingService>().ProcessScanAsync(snapshot, db.Organizations.Single().Id, default);
        Assert.True(result.Success, result.Error);
        return (result, db);
    }

    [Fact]
    public async Task ProcessScan_StoresInventoryAndEngineResult_WithTrendAlertsAndAudit()
    {
        using var sp = TestServices.Create();
        var (_, db) = await Process(sp, AgentSnapshot, new string('f', 64));

        var dbi = db.DatabaseInstances.Include(d => d.Host).Single();
        // Host is a navigation on the instance, so Include loads it before Hostname and cores are
        // read.
        Assert.Equal(("dbfin01", 16, "FINPROD", "FINPROD_SITE1", OracleEdition.EnterpriseEdition),
            (dbi.Host!.Hostname, dbi.Host.PhysicalCores, dbi.InstanceName, dbi.DatabaseName, dbi.Edition));
        // Unused entries, Flashback Database and the FALSE Real Application Clusters option, are
        // stored too.
        Assert.Equal((2, 2), (db.Features.Count(), db.Options.Count()));
        // No CPU model in the snapshot: core factor 1.0 → 16 processors; EE 16 × 47,500 + Partitioning 16 × 11,500
        var result = db.ComplianceResults.Single();
        // 16 × 47,500 = 760,000 plus 16 × 11,500 = 184,000 gives 944,000, and that total rates
        // Critical.
        Assert.Equal((16m, 944_000m, RiskLevel.Critical), (result.ProcessorsRequired, result.TotalExposureUSD, result.RiskLevel));
        Assert.Equal(944_000m, db.Trends.Single().TotalExposureUSD);
        // Order sorts by the enums' underlying values, so the assertion does not depend on the
        // order in which alerts were saved.
        Assert.Equal([AlertType.CriticalExposure, AlertType.UnlicensedFeature], db.Alerts.AsEnumerable().Select(a => a.Type).Order());
        // Single also requires that processing wrote exactly one audit entry.
        Assert.Equal(AuditAction.EngineMatrixAnalysed, db.AuditLog.Single().Action);
    }

    [Fact]
    public async Task ProcessScan_Se2BannerShortHashAndNoDatabaseRows_StillProcessed()
    {
        using var sp = TestServices.Create();
        var (_, db) = await Process(sp, """
            {
              "version":  [{ "BANNER": "Oracle Database 19c Standard Edition 2 Release 19.0.0.0.0 - Production" }],
              "instance": [{ "INSTANCE_NAME": "CRMDB", "HOST_NAME": "dbcrm02" }],
              "osstat":   [{ "STAT_NAME": "NUM_CPU_CORES", "VALUE": 8 }, { "STAT_NAME": "NUM_CPU_SOCKETS", "VALUE": 1 }]
            }
            """, "lms-1f3a");

        var dbi = db.DatabaseInstances.Single();
        // With no "database" rows, DatabaseName falls back to the instance name CRMDB.
        Assert.Equal((OracleEdition.StandardEdition2, "CRMDB"), (dbi.Edition, dbi.DatabaseName));
        // SE2 is licensed by socket: one socket, one processor, whatever the cores
        Assert.Equal(1m, db.ComplianceResults.Single().ProcessorsRequired);
    }
}
