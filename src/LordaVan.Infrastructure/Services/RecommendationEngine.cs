/*
 * Builds a ranked list of licence-saving recommendations for one organization from its stored
 * compliance results, discovered hosts, licence-requiring Java installations and middleware
 * instances. GenerateAsync loads each database instance's newest compliance result, then runs four
 * per-database checks over every result and three checks over whole collections, and loads
 * middleware last for its own check. Every check only appends to one shared list passed in by the
 * caller. The finished list is sorted by estimated savings, highest first, logged as a count and
 * total, and returned without being written back to the context.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Infrastructure.Services;

/// <summary>
/// Smart Recommendations Engine — analyzes compliance data, inventory, and pricing
/// to generate actionable license optimization recommendations with calculated ROI.
///
/// Recommendation types:
/// 1. Database Edition Downgrade — when EE features aren't used
/// 2. Host Consolidation — multiple small DBs on separate hosts
/// 3. Option Reallocation — unused options triggering exposure
/// 4. VMware Remediation — fix soft partitioning
/// 5. Java Cleanup — replace Oracle JDK with open source
/// 6. Middleware Migration — replace Oracle middleware with open source
/// 7. License Return — return unused processor licenses
/// </summary>
public sealed class RecommendationEngine
{
    /// <summary>
    /// Queried read-only through AsNoTracking, so no entity loaded here is tracked for later
    /// saving.
    /// </summary>
    private readonly LordaVanDbContext _db;
    private readonly ILogger<RecommendationEngine> _logger;

    /// <summary>
    /// Both dependencies are stored as given and used only inside GenerateAsync and its checks.
    /// </summary>
    public RecommendationEngine(LordaVanDbContext db, ILogger<RecommendationEngine> logger)
    {
        _db = db;
        _logger = logger;
    }

    /// <summary>
    /// Generate all recommendations for an organization.
    /// </summary>
    public async Task<List<LicenseRecommendation>> GenerateAsync(
        Guid organizationId,
        CancellationToken ct = default)
    {
        // Shared accumulator handed to every Check method, which only ever append to it.
        var recommendations = new List<LicenseRecommendation>();

        // Server-side filtering + projection via GroupBy.First().
        // Filter by organizationId at SQL level before materialization.
        var latestIds = await _db.ComplianceResults
            .AsNoTracking()
            .Where(r => r.DatabaseInstance.Host.Environment.OrganizationId == organizationId)
            .GroupBy(r => r.DatabaseInstanceId)
            .Select(g => g.OrderByDescending(r => r.CalculatedAt).First().Id)
            .ToListAsync(ct)
            .ConfigureAwait(false);
        // Include() on ComplianceResult leverages AsNoTracking context.
        var results = await _db.ComplianceResults
            .AsNoTracking()
            .Include(r => r.DatabaseInstance)
                .ThenInclude(d => d.Host)
            .Where(r => latestIds.Contains(r.Id))
            .ToListAsync(ct)
            .ConfigureAwait(false);

        // Loaded with Environment so the organization filter can run in SQL; used by the
        // consolidation and non-production checks.
        var hosts = await _db.Hosts
            .AsNoTracking()
            .Include(h => h.Environment)
            .Where(h => h.Environment.OrganizationId == organizationId)
            .ToListAsync(ct)
            .ConfigureAwait(false);

        // Only installations flagged RequiresLicense are loaded, so the Java check never sees
        // installs that need no licence.
        var javaInstalls = await _db.JavaInstallations
            .AsNoTracking()
            .Include(j => j.Host)
            .Where(j => j.Host.Environment.OrganizationId == organizationId && j.RequiresLicense)
            .ToListAsync(ct)
            .ConfigureAwait(false);

        // Analyze each database for edition/option recommendations
        foreach (var result in results)
        {
            // Results come from the second query with DatabaseInstance and Host included, but each
            // check still guards against a null instance or host.
            var db = result.DatabaseInstance;
            // Only Host is included on the instance, not its Environment, so the per-database
            // checks rely on the host's own fields.
            var host = db?.Host;

            // 1. Edition downgrade (EE → SE2)
            CheckEditionDowngrade(recommendations, organizationId, result, db);

            // 2. VMware remediation
            CheckVmwarePartitioning(recommendations, organizationId, result, host);

            // 3. Unused options
            CheckUnusedOptions(recommendations, organizationId, result, db);

            // 4. Over-licensed (owned > required)
            CheckOverLicensed(recommendations, organizationId, result, db);
        }

        // 5. Java optimization
        CheckJavaRemediation(recommendations, organizationId, javaInstalls);

        // 6. Server consolidation opportunities
        CheckServerConsolidation(recommendations, organizationId, hosts, results);

        // 7. Non-production database review
        CheckTestEnvironments(recommendations, organizationId, hosts, results);

        // Filter Middleware by organizationId at SQL level.
        var middlewareInstances = await _db.MiddlewareInstances
            .AsNoTracking()
            .Include(m => m.Host)
            .Where(m => m.Host.Environment.OrganizationId == organizationId)
            .ToListAsync(ct)
            .ConfigureAwait(false);

        // Runs after the per-database and aggregate checks; its recommendations join the same list
        // before the final sort.
        CheckMiddlewareOptimization(recommendations, organizationId, middlewareInstances);

        // Sort by estimated savings descending
        recommendations = recommendations
            .OrderByDescending(r => r.EstimatedSavingsUSD)
            .ToList();

        // The total is summed after sorting; an empty list logs a count of 0 and savings of 0.
        _logger.LogInformation(
            "Generated {Count} recommendations with total potential savings ${Savings:N0}",
            recommendations.Count,
            recommendations.Sum(r => r.EstimatedSavingsUSD));

        // LINQ ordering is stable, so recommendations with equal savings keep the order in which
        // the checks added them.
        return recommendations;
    }

    /// <summary>
    /// Proposes moving an EE database to SE2 when it has exposure that comes only from the base
    /// product. It returns without adding anything for a missing instance, any other edition, or
    /// zero exposure. Savings are 30,000 per required processor, so 4 processors give 120,000 and
    /// Critical priority (over 100,000), while 3 give 90,000 and High.
    /// </summary>
    private void CheckEditionDowngrade(
        List<LicenseRecommendation> recs,
        Guid orgId,
        ComplianceResult result,
        OracleDatabaseInstance? db)
    {
        // If edition is EE and no EE-only options are being used, recommend SE2
        if (db is null || db.Edition != OracleEdition.EnterpriseEdition) return;
        // A compliant EE database has nothing to save by downgrading, so zero exposure stops here.
        if (result.TotalExposureUSD == 0) return;

        // Check if the exposure comes ONLY from base product (no option gaps)
        var hasOptionGaps = !string.IsNullOrEmpty(result.OptionGapsJson) &&
                            result.OptionGapsJson != "[]";

        // Both null/empty JSON and the literal empty array "[]" count as no option gaps; any other
        // text, even whitespace or malformed JSON, blocks the downgrade.
        if (!hasOptionGaps)
        {
            // Calculate savings (EE vs SE2 price difference)
            var savings = result.ProcessorsRequired * 30000; // EE $47,500 vs SE2 $17,500

            // DatabaseInstanceId and HostId both come from the loaded instance, unlike the
            // aggregate checks, which leave them unset.
            recs.Add(new LicenseRecommendation
            {
                OrganizationId = orgId,
                DatabaseInstanceId = db.Id,
                HostId = db.HostId,
                Type = RecommendationType.EEtoSE2,
                Title = $"Downgrade {db.InstanceName} from EE to SE2",
                Description =
                    $"No Enterprise Edition-only features detected. " +
                    $"Standard Edition 2 supports up to 2 sockets and most common workloads. " +
                    $"Saves ${savings:N0}/year on license costs.",
                EstimatedSavingsUSD = savings,
                Priority = savings > 100_000 ? "Critical" : "High",
                EffortDays = 5,
                RequiresDowntime = true,
                Steps =
                    "1. Verify no EE-only features in use (check DBA_FEATURE_USAGE_STATISTICS)\n" +
                    "2. Test application on SE2 instance\n" +
                    "3. Plan migration window\n" +
                    "4. Export/Import database\n" +
                    "5. Update entitlements",
                Prerequisites = "Application compatibility testing required",
                RiskNotes = "Verify no hidden EE features (e.g. bitmap indexes in EE-only mode)"
            });
        }
    }

    /// <summary>
    /// Adds one recommendation per result carrying VmwareWarning whose host was loaded. Savings are
    /// estimated as 60% of the result's total exposure: 200,000 of exposure gives 120,000, and zero
    /// exposure still yields a recommendation with zero savings. Priority is always Critical.
    /// </summary>
    private void CheckVmwarePartitioning(
        List<LicenseRecommendation> recs,
        Guid orgId,
        ComplianceResult result,
        DiscoveredHost? host)
    {
        // Results without the warning flag are skipped first, before the host is looked at.
        if (!result.VmwareWarning) return;
        // A warned result whose instance has no host produces nothing, because the title and
        // HostId need the host.
        if (host == null) return;

        // VMware soft partitioning — all physical cores need licensing
        // Recommendation: migrate to Oracle VM or KVM for hard partitioning
        var estimatedSavings = result.TotalExposureUSD * 0.6m;

        // DatabaseInstanceId is taken from the result itself rather than the instance object, so
        // it is set even though only the host is passed in.
        recs.Add(new LicenseRecommendation
        {
            OrganizationId = orgId,
            HostId = host.Id,
            DatabaseInstanceId = result.DatabaseInstanceId,
            Type = RecommendationType.VMwareRepartition,
            Title = $"Fix VMware soft partitioning on {host.Hostname}",
            Description =
                "Oracle does NOT recognize VMware as hard partitioning. " +
                "All physical host cores must be licensed. " +
                "Migrate to Oracle VM, KVM, or Solaris Zones for hard partitioning, " +
                "or move to Oracle Cloud Infrastructure (OCI) for BYOL.",
            EstimatedSavingsUSD = estimatedSavings,
            Priority = "Critical",
            EffortDays = 15,
            RequiresDowntime = true,
            Steps =
                "1. Inventory all Oracle workloads on VMware\n" +
                "2. Evaluate OCI migration vs OracleVM vs bare metal\n" +
                "3. Plan migration with minimal downtime\n" +
                "4. Execute migration\n" +
                "5. Decommission VMware Oracle hosts",
            RiskNotes = "VMware → OracleVM migration requires application retesting"
        });
    }

    /// <summary>
    /// Turns each option gap stored in the result's OptionGapsJson into its own recommendation,
    /// with savings equal to that gap's TotalExposure. Gaps over 50,000 are High, others Medium;
    /// for example 60,000 is High and exactly 50,000 is Medium. HostId is not set on these entries.
    /// </summary>
    private void CheckUnusedOptions(
        List<LicenseRecommendation> recs,
        Guid orgId,
        ComplianceResult result,
        OracleDatabaseInstance? db)
    {
        // An instance with no option-gap JSON yields nothing; "[]" passes this test but
        // deserializes to an empty list and adds nothing.
        if (db == null || string.IsNullOrEmpty(result.OptionGapsJson)) return;

        // System.Text.Json matches property names case-sensitively by default, so the stored JSON
        // must use OptionName, TriggerFeature and TotalExposure as spelled for values to bind;
        // unmatched names leave defaults of empty strings and zero.
        try
        {
            // parse JSON into object list and generate recommendations (simplified)
            var optionGaps = JsonSerializer.Deserialize<List<OptionGapInfo>>(result.OptionGapsJson);
            // A JSON literal null deserializes to a null list, which is treated the same as no
            // gaps.
            if (optionGaps == null) return;

            // Gaps are added in stored order, and recommendations from earlier gaps stay in the
            // list if a later part of the loop throws.
            foreach (var gap in optionGaps)
            {
                // Type is Decommission even though the suggested action is disabling a feature.
                recs.Add(new LicenseRecommendation
                {
                    OrganizationId = orgId,
                    DatabaseInstanceId = db.Id,
                    Type = RecommendationType.Decommission,
                    Title = $"Disable {gap.OptionName} on {db.InstanceName}",
                    Description =
                        $"Feature '{gap.TriggerFeature}' triggered {gap.OptionName} licensing. " +
                        $"If this feature is not business-critical, disable it to save " +
                        $"${gap.TotalExposure:N0}/year.",
                    EstimatedSavingsUSD = gap.TotalExposure,
                    Priority = gap.TotalExposure > 50_000 ? "High" : "Medium",
                    EffortDays = 3,
                    RequiresDowntime = false,
                    Steps =
                        $"1. Verify '{gap.TriggerFeature}' usage with DBA team\n" +
                        $"2. Disable feature if not needed\n" +
                        $"3. Reset feature usage statistics\n" +
                        $"4. Re-scan and verify compliance",
                    RiskNotes = "Ensure application doesn't depend on this feature"
                });
            }
        }
        catch
        {
            // Ignore JSON parse errors
        }
    }

    /// <summary>
    /// Recommends returning licences when owned processors exceed the rounded-up requirement by at
    /// least two. The saving is only the annual support share, 22% of list price per excess
    /// licence. For example, 6 owned against 2.5 required rounds to 3 needed, leaving 3 excess; on
    /// EE that is 3 × 47,500 × 0.22 = 31,350, which is Medium priority (over 20,000).
    /// </summary>
    private void CheckOverLicensed(
        List<LicenseRecommendation> recs,
        Guid orgId,
        ComplianceResult result,
        OracleDatabaseInstance? db)
    {
        // Without an instance there is no edition to price against, so nothing is added.
        if (db == null) return;

        // Ceiling keeps a fractional requirement from counting as spare capacity: 2.1 required
        // needs 3 licences.
        var excessLicenses = result.ProcessorsOwned - (int)Math.Ceiling(result.ProcessorsRequired);
        // A surplus of exactly one licence is not reported; negative values mean the database is
        // under-licensed and are also skipped.
        if (excessLicenses <= 1) return;

        // Could potentially return/reassign excess processor licenses
        var pricePerProccessor = db.Edition == OracleEdition.EnterpriseEdition ? 47500m : 17500m;
        // Every edition other than EE is priced at the lower 17,500 rate.
        var annualSavings = excessLicenses * pricePerProccessor * 0.22m; // 22% support

        // The description prints the raw unrounded requirement, so it may show 2.5 while the title
        // counts excess against 3.
        recs.Add(new LicenseRecommendation
        {
            OrganizationId = orgId,
            DatabaseInstanceId = db.Id,
            Type = RecommendationType.ReturnCALs,
            Title = $"Return {excessLicenses} excess licenses for {db.InstanceName}",
            Description =
                $"Database requires {result.ProcessorsRequired} processors but has {result.ProcessorsOwned}. " +
                $"{excessLicenses} excess licenses can be " +
                $"returned or reassigned to save ${annualSavings:N0}/year in support fees.",
            EstimatedSavingsUSD = annualSavings,
            Priority = annualSavings > 20000 ? "Medium" : "Low",
            EffortDays = 1,
            RequiresDowntime = false,
            Steps = "1. Verify processor count with Oracle sales rep\n2. Request license return/reassignment\n3. Update entitlement records"
        });
    }

    /// <summary>
    /// Emits a single organization-wide recommendation covering all licence-requiring Java
    /// installations passed in. Its savings are the largest single EstimatedAnnualCostUSD among
    /// them, not a sum: costs of 10,000, 250,000 and null give 250,000. Estimates over 500,000 are
    /// Critical, others High.
    /// </summary>
    private void CheckJavaRemediation(
        List<LicenseRecommendation> recs,
        Guid orgId,
        IReadOnlyList<JavaInstallation> javaInstalls)
    {
        // No installations means no recommendation; this also protects the Max call below from an
        // empty sequence.
        if (!javaInstalls.Any()) return;

        // Null estimates count as zero in the maximum.
        var estimatedAnnualCost = javaInstalls.Max(j => j.EstimatedAnnualCostUSD ?? 0m);
        // When every estimate is null or zero there is nothing to save, so no recommendation is
        // added.
        if (estimatedAnnualCost <= 0) return;

        // The title and description count every installation, including those whose own estimate
        // was zero or null.
        recs.Add(new LicenseRecommendation
        {
            OrganizationId = orgId,
            Type = RecommendationType.OracleJdkRemoval,
            Title = $"Replace {javaInstalls.Count} Oracle Java installations",
            Description =
                $"Found {javaInstalls.Count} Oracle JDK installations requiring " +
                $"Java SE Universal subscription (${estimatedAnnualCost:N0}/year based on employee count). " +
                $"Open-source TCK-certified JDK distributions are drop-in replacements with zero licensing cost.",
            EstimatedSavingsUSD = estimatedAnnualCost,
            Priority = estimatedAnnualCost > 500_000 ? "Critical" : "High",
            EffortDays = 2,
            RequiresDowntime = false,
            Steps =
                "1. Inventory all Oracle JDK installations\n" +
                "2. Test application with open-source JDK\n" +
                "3. Replace JDK binaries (drop-in compatible)\n" +
                "4. Update JAVA_HOME and PATH\n" +
                "5. Verify application functionality\n" +
                "6. Remove Oracle JDK",
            Prerequisites = "Test suite execution on target JDK"
        });
    }

    /// <summary>
    /// Finds results that need at most 2 processors and are the only such small result on their
    /// host, then proposes consolidating them when there are at least three. The licences kept
    /// after consolidation are half the total, with a floor of 4, and each freed processor is
    /// valued at 47,500. For example, five hosts each needing 2 processors total 10, keep max(4, 5)
    /// = 5, and free 5 worth 237,500. The hosts parameter is not read here.
    /// </summary>
    private void CheckServerConsolidation(
        List<LicenseRecommendation> recs,
        Guid orgId,
        IReadOnlyList<DiscoveredHost> hosts,
        IReadOnlyList<ComplianceResult> results)
    {
        // Find hosts with multiple small SE2 databases — potential consolidation
        var smallHosts = results
            .Where(r => r.ProcessorsRequired <= 2 && r.DatabaseInstance?.Host != null)
            .GroupBy(r => r.DatabaseInstance.HostId)
            .Where(g => g.Count() == 1)
            .SelectMany(g => g)
            .ToList();

        // Fewer than three qualifying results are not worth a consolidation proposal.
        if (smallHosts.Count < 3) return;

        // ProcessorsRequired is summed as stored, so fractional requirements add up unrounded.
        var totalProcessors = smallHosts.Sum(r => r.ProcessorsRequired);
        // The floor of 4 means small totals never show savings: three databases needing 1 each
        // total 3, keep 4, and the next check returns.
        var processorsAfterConsolidation = Math.Max(4, totalProcessors / 2);
        // Guards against zero or negative savings from the floor above.
        if (totalProcessors - processorsAfterConsolidation <= 0) return;
        var annualSavings = (totalProcessors - processorsAfterConsolidation) * 47500m;

        // This is an aggregate recommendation, so no database or host ID is attached and priority
        // is always Medium.
        recs.Add(new LicenseRecommendation
        {
            OrganizationId = orgId,
            Type = RecommendationType.Consolidate,
            Title = $"Consolidate {smallHosts.Count} small databases",
            Description =
                $"Found {smallHosts.Count} databases each on dedicated servers with " +
                $"≤2 processor requirement. Consolidating to fewer multi-tenant servers " +
                $"could save ~{totalProcessors - processorsAfterConsolidation} processor licenses " +
                $"(${annualSavings:N0}/year).",
            EstimatedSavingsUSD = annualSavings,
            Priority = "Medium",
            EffortDays = 20,
            RequiresDowntime = true,
            Steps =
                "1. Identify consolidation candidates (compatible versions, editions)\n" +
                "2. Capacity planning for target servers\n" +
                "3. Test multitenant or schema-based consolidation\n" +
                "4. Migrate databases\n" +
                "5. Decommission old servers\n" +
                "6. Update licensing"
        });
    }

    /// <summary>
    /// Treats any host whose name contains "test", "dev", "staging" or "uat", in any case and
    /// anywhere in the name, as non-production. It adds up the exposure of the latest results on
    /// those hosts and proposes one review, with savings at 80% of that exposure. Exposure over
    /// 100,000 gives High, otherwise Medium; for example 150,000 of exposure gives 120,000 in
    /// savings at High.
    /// </summary>
    private void CheckTestEnvironments(
        List<LicenseRecommendation> recs,
        Guid orgId,
        IReadOnlyList<DiscoveredHost> hosts,
        IReadOnlyList<ComplianceResult> results)
    {
        // Find non-production databases (dev/test/staging hostnames)
        var testHosts = hosts.Where(h =>
            h.Hostname.Contains("test", StringComparison.OrdinalIgnoreCase) ||
            h.Hostname.Contains("dev", StringComparison.OrdinalIgnoreCase) ||
            h.Hostname.Contains("staging", StringComparison.OrdinalIgnoreCase) ||
            h.Hostname.Contains("uat", StringComparison.OrdinalIgnoreCase));

        // Matches on HostId from the result's instance; results without an instance compare null
        // to every host ID and are left out.
        var testResults = results
            .Where(r => testHosts.Any(h => h.Id == r.DatabaseInstance?.HostId))
            .ToList();

        // No database on a matching host means no recommendation.
        if (!testResults.Any()) return;

        var testExposure = testResults.Sum(r => r.TotalExposureUSD);
        // Matching databases that are all compliant, or whose total is zero or below, produce
        // nothing.
        if (testExposure <= 0) return;

        recs.Add(new LicenseRecommendation
        {
            OrganizationId = orgId,
            Type = RecommendationType.PrunNonProd,
            Title = $"Review {testResults.Count} non-production databases",
            Description =
                $"Found {testResults.Count} databases on test/dev/staging hosts " +
                $"with ${testExposure:N0} total exposure. Non-production environments " +
                $"can use Oracle's free developer license or Oracle XE.",
            EstimatedSavingsUSD = testExposure * 0.8m,
            Priority = testExposure > 100_000 ? "High" : "Medium",
            EffortDays = 5,
            RequiresDowntime = false,
            Steps = "1. Identify active test environments\n2. Decommission unused instances\n3. Consider Oracle XE or PostgreSQL for dev/test\n4. Apply Oracle developer license where applicable"
        });
    }

    /// <summary>
    /// Produces two kinds of middleware recommendations. Each stopped instance with positive
    /// exposure gets its own decommission entry with savings equal to that exposure, and all
    /// running, unlicensed instances with positive exposure are grouped into one audit entry with
    /// savings at half their combined exposure. Instances with any other status, or with null or
    /// zero exposure, contribute to neither.
    /// </summary>
    private void CheckMiddlewareOptimization(
        List<LicenseRecommendation> recs,
        Guid orgId,
        IReadOnlyList<MiddlewareInstance> middlewareInstances)
    {
        // With no middleware both passes would add nothing; this only exits early.
        if (!middlewareInstances.Any()) return;

        // Stopped but installed middleware = immediate decommission candidate
        foreach (var m in middlewareInstances.Where(m => m.Status == MiddlewareStatus.Stopped && m.EstimatedExposureUSD > 0))
        {
            // The filter has already excluded null exposure, since a lifted comparison of null
            // with 0 is false; the fallback only satisfies the nullable type.
            var savings = m.EstimatedExposureUSD ?? 0m;
            // IsLicensed is not consulted for stopped instances, so a licensed but stopped product
            // is still offered for decommission. Over 100,000 is Critical, otherwise High.
            recs.Add(new LicenseRecommendation
            {
                OrganizationId = orgId,
                HostId = m.HostId,
                Type = RecommendationType.PrunStoppedMiddleware,
                Title = $"Decommission stopped {m.ProductName} on {m.Host?.Hostname}",
                Description =
                    $"{m.ProductName} {m.Version} is stopped but still installed, " +
                    $"creating ${savings:N0} licensing exposure. Oracle counts installed " +
                    $"software regardless of usage. Uninstall to eliminate risk.",
                EstimatedSavingsUSD = savings,
                Priority = savings > 100_000m ? "Critical" : "High",
                EffortDays = 2,
                RequiresDowntime = false,
                Steps =
                    "1. Confirm " + m.ProductName + " is no longer required by any application\n" +
                    "2. Back up configuration if needed\n" +
                    "3. Uninstall the product from Oracle Home\n" +
                    "4. Remove from inventory (opatch lsinventory)\n" +
                    "5. Re-scan to verify exposure reduction",
                RiskNotes = "Verify no dependent applications before uninstalling"
            });
        }

        // Unlicensed middleware running = license audit needed
        var unlicensed = middlewareInstances.Where(m =>
            m.Status == MiddlewareStatus.Running &&
            m.EstimatedExposureUSD > 0 &&
            !m.IsLicensed).ToList();

        // Only one audit recommendation is added however many unlicensed products are running.
        if (unlicensed.Any())
        {
            // For example, two running unlicensed products with 40,000 and 30,000 exposure total
            // 70,000: savings 35,000 and High priority (over 50,000 but not over 200,000).
            var totalExposure = unlicensed.Sum(m => m.EstimatedExposureUSD ?? 0m);
            // Distinct keeps duplicate product names out of the description, while the title still
            // counts every instance.
            var productNames = string.Join(", ", unlicensed.Select(m => m.ProductName).Distinct());

            recs.Add(new LicenseRecommendation
            {
                OrganizationId = orgId,
                Type = RecommendationType.MiddlewareAudit,
                Title = $"Review licensing for {unlicensed.Count} active middleware products",
                Description =
                    $"Running middleware ({productNames}) has ${totalExposure:N0} total exposure. " +
                    $"Verify if these products are covered by existing Oracle contracts (e.g. WebLogic " +
                    $"may be included in Fusion Middleware bundles or ULA agreements). " +
                    $"If not needed, evaluate open-source alternatives (Tomcat, WildFly, Apache Camel).",
                EstimatedSavingsUSD = totalExposure * 0.5m,
                Priority = totalExposure > 200_000m ? "Critical" : totalExposure > 50_000m ? "High" : "Medium",
                EffortDays = 5,
                RequiresDowntime = false,
                Steps =
                    "1. Inventory all middleware dependencies per application\n" +
                    "2. Check existing Oracle contracts for middleware entitlements\n" +
                    "3. Identify products replaceable with open-source alternatives\n" +
                    "4. Plan migration for non-essential Oracle middleware\n" +
                    "5. Re-negotiate contracts for required products",
                RiskNotes = "WebLogic and SOA Suite often have deep application dependencies — migration requires thorough testing"
            });
        }
    }

    /// <summary>
    /// Target shape for deserializing OptionGapsJson in CheckUnusedOptions; only OptionName,
    /// TriggerFeature and TotalExposure are read there. The public parameterless constructor is the
    /// one System.Text.Json uses, and properties are then set by name; the second constructor
    /// allows direct construction with every value.
    /// </summary>
    private sealed class OptionGapInfo
    {
        public string OptionName { get; set; } = "";
        public string TriggerFeature { get; set; } = "";
        public decimal PricePerProcessor { get; set; }
        public int ProcessorsAffected { get; set; }
        /// <summary>
        /// Used as both the savings figure and the priority threshold for one option's
        /// recommendation.
        /// </summary>
        public decimal TotalExposure { get; set; }

        public OptionGapInfo() { }
        public OptionGapInfo(string optionName, string triggerFeature, decimal pricePerProcessor,
            int processorsAffected, decimal totalExposure)
        {
            OptionName = optionName;
            TriggerFeature = triggerFeature;
            PricePerProcessor = pricePerProcessor;
            ProcessorsAffected = processorsAffected;
            TotalExposure = totalExposure;
        }
    }
}
