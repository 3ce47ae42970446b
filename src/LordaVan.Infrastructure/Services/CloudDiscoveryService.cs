/*
 * Imports discovered cloud Oracle database instances for one organization and builds a summary of
 * them. ImportAsync upserts each input record, matching on organization and cloud instance id. It
 * resolves vCPUs and memory from a built-in AWS class table or from the input, then derives the
 * Oracle processor count, the monthly cost and the annual BYOL savings. The whole batch is saved
 * once at the end. GetSummaryAsync reads the stored rows back and totals them in memory. Both
 * methods share the injected DbContext.
 */
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Infrastructure.Services;

/// <summary>
/// Imports discovered Oracle instances from cloud providers (AWS RDS, Azure DBaaS, GCP Cloud SQL).
/// Counts processors based on vCPU mapping for license optimization.
/// </summary>
public sealed class CloudDiscoveryService
{
    /// <summary>
    /// Entities loaded during an import stay tracked by this context, so changing them in place is
    /// enough for the final save to persist the updates.
    /// </summary>
    private readonly LordaVanDbContext _db;
    private readonly ILogger<CloudDiscoveryService> _logger;

    // AWS RDS instance class → vCPU mapping
    private static readonly Dictionary<string, (int vCPU, int memoryGB)> AwsInstanceTypes = new()
    {
        ["db.t3.micro"] = (2, 1), ["db.t3.small"] = (2, 2), ["db.t3.medium"] = (2, 4), ["db.t3.large"] = (2, 8),
        ["db.r5.large"] = (2, 16), ["db.r5.xlarge"] = (4, 32), ["db.r5.2xlarge"] = (8, 64), ["db.r5.4xlarge"] = (16, 128),
        ["db.r5.8xlarge"] = (32, 256), ["db.r5.12xlarge"] = (48, 384), ["db.r5.16xlarge"] = (64, 512), ["db.r5.24xlarge"] = (96, 768),
        ["db.r6i.large"] = (2, 16), ["db.r6i.xlarge"] = (4, 32), ["db.r6i.2xlarge"] = (8, 64), ["db.r6i.4xlarge"] = (16, 128),
    };

    // Cloud vCPU to Oracle processor ratio (license multiplier)
    private static readonly Dictionary<CloudProvider, decimal> VcpuToProcessorRatio = new()
    {
        [CloudProvider.AWS] = 0.5m, [CloudProvider.Azure] = 0.5m,
        [CloudProvider.GCP] = 0.5m, [CloudProvider.OCI] = 0.5m,
    };

    public CloudDiscoveryService(LordaVanDbContext db, ILogger<CloudDiscoveryService> logger)
    {
        _db = db; _logger = logger;
    }

    /// <summary>
    /// Returns updated and newly created entities in input order. An empty list still reaches
    /// SaveChangesAsync and returns an empty result.
    /// </summary>
    public async Task<List<CloudOracleInstance>> ImportAsync(
        Guid organizationId, CloudProvider provider,
        List<CloudInstanceImportData> instances,
        CancellationToken ct = default)
    {
        var results = new List<CloudOracleInstance>();

        foreach (var data in instances)
        {
            // The lookup queries the database, not pending additions. Two input items with the
            // same CloudInstanceId that are not stored yet therefore both become new rows.
            var existing = await _db.Set<CloudOracleInstance>()
                .FirstOrDefaultAsync(c => c.OrganizationId == organizationId && c.CloudInstanceId == data.CloudInstanceId, ct);

            // DiscoveredAt is set only when a row is created, so re-imports keep the first
            // discovery time while LastSyncAt is refreshed on every import.
            var cloud = existing ?? new CloudOracleInstance
            {
                OrganizationId = organizationId,
                CloudInstanceId = data.CloudInstanceId,
                DiscoveredAt = DateTime.UtcNow,
            };

            cloud.Provider = provider;
            cloud.Region = data.Region;
            cloud.AvailabilityZone = data.AvailabilityZone;
            cloud.CloudAccountId = data.AccountId;
            cloud.InstanceName = data.InstanceName;
            cloud.InstanceClass = data.InstanceClass;
            // Null or unrecognised text falls back to EnterpriseEdition here and to
            // LicenseIncluded for the license model, which raises the cost estimates below.
            cloud.Edition = ParseEdition(data.Edition);
            cloud.Version = data.Version;
            cloud.MultiAZ = data.MultiAZ;
            cloud.IsReadReplica = data.IsReadReplica;
            cloud.LicenseModel = ParseLicenseModel(data.LicenseModel);
            cloud.Status = data.Status;
            cloud.StorageType = data.StorageType;
            cloud.StorageGB = data.StorageGB;
            cloud.Tags = data.Tags;
            cloud.LastSyncAt = DateTime.UtcNow;

            // Resolve vCPU and memory
            if (AwsInstanceTypes.TryGetValue(data.InstanceClass, out var spec))
            {
                // The class lookup ignores the provider argument, so a known AWS class overrides
                // any incoming VCPUs and MemoryGB even on an Azure import, e.g. "db.r5.xlarge"
                // gives 4 vCPUs and 32 GB.
                cloud.VCPUs = spec.vCPU;
                cloud.MemoryGB = spec.memoryGB;
            }
            else
            {
                // An unknown class with no sizes supplied is recorded as 2 vCPUs and 16 GB.
                cloud.VCPUs = data.VCPUs ?? 2;
                cloud.MemoryGB = data.MemoryGB ?? 16;
            }

            // License calculations
            var ratio = VcpuToProcessorRatio.GetValueOrDefault(provider, 0.5m);
            // Ceiling rounds partial processors up: 4 vCPUs × 0.5 = 2, 3 vCPUs × 0.5 = 1.5 becomes
            // 2, and 0 vCPUs gives 0.
            cloud.OracleProcessorsRequired = (int)Math.Ceiling(cloud.VCPUs * ratio);

            // Cost estimation (simplified)
            cloud.EstimatedMonthlyCloudCostUSD = EstimateMonthlyCloudCost(provider, data.InstanceClass, cloud.LicenseModel, cloud.Edition);

            // BYOL savings
            if (cloud.LicenseModel == CloudLicenseModel.LicenseIncluded)
            {
                // Prices the same class and edition as BYOL. For an AWS db.r5.xlarge Enterprise
                // instance, 1401.60 − 700.80 = 700.80 per month, so 8409.60 per year. The savings
                // are assigned only for license-included instances.
                var byolCost = EstimateMonthlyCloudCost(provider, data.InstanceClass, CloudLicenseModel.BYOL, cloud.Edition);
                cloud.BYOLSavingsUSD = (cloud.EstimatedMonthlyCloudCostUSD - byolCost) * 12; // Annual
            }

            // Existing rows are already tracked, so only new ones need Add.
            if (existing == null)
                _db.Set<CloudOracleInstance>().Add(cloud);

            results.Add(cloud);
        }

        // One save for the whole batch: an exception or cancellation inside the loop means nothing
        // from this call is written.
        await _db.SaveChangesAsync(ct);

        // Rows count as new when their CreatedAt falls within five seconds before this log call.
        _logger.LogInformation("Cloud import: {Provider} — {Count} instances, {New} new", provider, results.Count,
            results.Count(r => r.CreatedAt >= DateTime.UtcNow.AddSeconds(-5)));

        return results;
    }

    public async Task<CloudSummary> GetSummaryAsync(Guid organizationId, CancellationToken ct = default)
    {
        // Loads every row for the organization without tracking, and all aggregation below runs in
        // memory.
        var instances = await _db.Set<CloudOracleInstance>()
            .AsNoTracking()
            .Where(c => c.OrganizationId == organizationId)
            .ToListAsync(ct);

        // For an organization with no rows, every total is zero and ByProvider is empty.
        // ByProvider keys are enum names, and a null BYOLSavingsUSD counts as 0.
        return new CloudSummary
        {
            TotalInstances = instances.Count,
            ByProvider = instances.GroupBy(c => c.Provider).ToDictionary(g => g.Key.ToString(), g => g.Count()),
            TotalVCPUs = instances.Sum(c => c.VCPUs),
            TotalProcessorsRequired = instances.Sum(c => c.OracleProcessorsRequired),
            TotalMonthlyCloudCostUSD = instances.Sum(c => c.EstimatedMonthlyCloudCostUSD),
            TotalBYOLSavingsUSD = instances.Sum(c => c.BYOLSavingsUSD ?? 0),
            LicenseIncludedCount = instances.Count(c => c.LicenseModel == CloudLicenseModel.LicenseIncluded),
            BYOLCount = instances.Count(c => c.LicenseModel == CloudLicenseModel.BYOL),
            MultiAZCount = instances.Count(c => c.MultiAZ),
            Instances = instances,
        };
    }

    /// <summary>
    /// Hourly rates exist only for r5 and r6i classes; any other class, including the t3 entries in
    /// the vCPU table, uses 1.0. License-included costs ×2.0 for Enterprise and ×1.5 otherwise,
    /// while BYOL and PayG cost ×1.0. Azure takes 70% of the base rate. For example, Azure
    /// db.r5.xlarge license-included Enterprise costs 0.96 × 0.7 × 2.0 × 730 = 981.12.
    /// </summary>
    private static decimal EstimateMonthlyCloudCost(CloudProvider provider, string instanceClass, CloudLicenseModel licenseModel, OracleEdition edition)
    {
        // Simplified cost estimation
        var baseHourly = instanceClass switch
        {
            "db.r5.large" => 0.48m, "db.r5.xlarge" => 0.96m, "db.r5.2xlarge" => 1.92m,
            "db.r5.4xlarge" => 3.84m, "db.r5.8xlarge" => 7.68m, "db.r5.12xlarge" => 11.52m,
            "db.r5.16xlarge" => 15.36m, "db.r5.24xlarge" => 23.04m,
            "db.r6i.large" => 0.52m, "db.r6i.xlarge" => 1.04m, "db.r6i.2xlarge" => 2.08m, "db.r6i.4xlarge" => 4.16m,
            _ => 1.0m,
        };

        var licenseMultiplier = licenseModel == CloudLicenseModel.LicenseIncluded
            ? (edition == OracleEdition.EnterpriseEdition ? 2.0m : 1.5m)
            : 1.0m; // BYOL has no license markup

        // Provider-specific multipliers
        if (provider == CloudProvider.Azure) baseHourly *= 0.7m;

        return baseHourly * licenseMultiplier * 730; // ~730 hours/month
    }

    /// <summary>
    /// Matching is case-insensitive through ToLower, so "SE2" gives StandardEdition2. A null
    /// edition yields EnterpriseEdition.
    /// </summary>
    private static OracleEdition ParseEdition(string? edition) => edition?.ToLower() switch
    {
        "ee" or "enterprise" => OracleEdition.EnterpriseEdition, "se2" or "standard-two" => OracleEdition.StandardEdition2,
        "se" or "standard" => OracleEdition.StandardEdition, _ => OracleEdition.EnterpriseEdition,
    };

    /// <summary>
    /// "PAYG" maps to PayG; null or any other text yields LicenseIncluded.
    /// </summary>
    private static CloudLicenseModel ParseLicenseModel(string? model) => model?.ToLower() switch
    {
        "license-included" or "li" => CloudLicenseModel.LicenseIncluded,
        "bring-your-own-license" or "byol" => CloudLicenseModel.BYOL,
        "payg" => CloudLicenseModel.PayG,
        _ => CloudLicenseModel.LicenseIncluded,
    };
}

/// <summary>
/// Raw instance fields as received from a provider; non-nullable strings default to empty.
/// </summary>
public sealed class CloudInstanceImportData
{
    public string CloudInstanceId { get; set; } = "";
    public string InstanceName { get; set; } = "";
    public string InstanceClass { get; set; } = "";
    public string Region { get; set; } = "";
    public string? AvailabilityZone { get; set; }
    public string? AccountId { get; set; }
    public string? Edition { get; set; }
    public string Version { get; set; } = "";
    public string? LicenseModel { get; set; }
    public string Status { get; set; } = "";
    public bool MultiAZ { get; set; }
    public bool IsReadReplica { get; set; }
    public string? StorageType { get; set; }
    public int? StorageGB { get; set; }
    public int? VCPUs { get; set; }
    public int? MemoryGB { get; set; }
    public string? Tags { get; set; }

    public CloudInstanceImportData()
    {
    }

    /// <summary>
    /// JsonConstructor makes System.Text.Json deserialize through this constructor, binding JSON
    /// properties to parameters by name. The parameterless constructor serves object-initializer
    /// construction.
    /// </summary>
    [JsonConstructor]
    public CloudInstanceImportData(
        string cloudInstanceId, string instanceName, string instanceClass, string region,
        string? availabilityZone, string? accountId, string? edition, string version,
        string? licenseModel, string status, bool multiAZ, bool isReadReplica,
        string? storageType, int? storageGB, int? vCPUs, int? memoryGB, string? tags)
    {
        CloudInstanceId = cloudInstanceId;
        InstanceName = instanceName;
        InstanceClass = instanceClass;
        Region = region;
        AvailabilityZone = availabilityZone;
        AccountId = accountId;
        Edition = edition;
        Version = version;
        LicenseModel = licenseModel;
        Status = status;
        MultiAZ = multiAZ;
        IsReadReplica = isReadReplica;
        StorageType = storageType;
        StorageGB = storageGB;
        VCPUs = vCPUs;
        MemoryGB = memoryGB;
        Tags = tags;
    }
}

/// <summary>
/// Totals for one organization's stored instances, plus the instance rows themselves.
/// </summary>
public sealed class CloudSummary
{
    public int TotalInstances { get; set; }
    public Dictionary<string, int> ByProvider { get; set; } = new();
    public int TotalVCPUs { get; set; }
    public int TotalProcessorsRequired { get; set; }
    public decimal TotalMonthlyCloudCostUSD { get; set; }
    public decimal TotalBYOLSavingsUSD { get; set; }
    public int LicenseIncludedCount { get; set; }
    public int BYOLCount { get; set; }
    public int MultiAZCount { get; set; }
    public List<CloudOracleInstance> Instances { get; set; } = new();
}
