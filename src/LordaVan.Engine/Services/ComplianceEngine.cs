/*
 * Calculates licence exposure for one Oracle database instance on one host, working out how many
 * processor licences are needed, what the entitlements cover, and the dollar cost of the gap. The
 * edition sets the price and the rules: Express returns at once, and Standard Edition 2 counts
 * sockets instead of cores times core factor. Features in current use are mapped to option
 * licences, and each option is checked against the same processors-required figure. Entitlements
 * are matched by product-name substring and by metric, with Named User Plus quantities converted
 * to processors. Exposure, compliance percentage, risk band and a readable explanation are
 * gathered into one result. The static price table is shared by every instance and can be swapped
 * at runtime by ApplyPriceOverrides or ResetPricesToDefaults.
 */
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Core.Interfaces;
using LordaVan.Core.ValueObjects;

namespace LordaVan.Engine.Services;

/// <summary>
/// License compliance engine for Oracle Databases.
/// 
/// This implementation is based on publicly available Oracle licensing rules
/// and best practices for database compliance. It is designed to flag potential
/// compliance exposure that may warrant review with an Oracle database specialist.
/// </summary>
public sealed class ComplianceEngine : IComplianceEngine
{
    /// <summary>
    /// Maps a feature name to its option licence requirement; a null result means the feature needs
    /// no separate licence.
    /// </summary>
    private readonly IFeatureLicenseMapper _mapper;
    private readonly ICoreFactorResolver _coreFactorResolver;

    private const string EngineVersion = "2.5.0";

    // ── Oracle Database EE list prices ──
    // Source: Oracle Technology Price List. USD.
    private static readonly Dictionary<OracleEdition, decimal> _defaultPrices = new()
    {
        [OracleEdition.EnterpriseEdition]  = 47_500m,
        [OracleEdition.StandardEdition2]   = 17_500m,
        [OracleEdition.StandardEdition]    = 17_500m,
        [OracleEdition.PersonalEdition]    = 5_800m,
        [OracleEdition.Express]            = 0m,
    };

    // Active price table — mutable at runtime for price overrides
    private static Dictionary<OracleEdition, decimal> _editionPrices = new(_defaultPrices);

    /// <summary>
    /// Apply runtime price overrides from configuration.
    /// Allows administrators to update pricing without rebuilding the engine.
    /// </summary>
    public static void ApplyPriceOverrides(IEnumerable<(string ProductName, decimal UnitPrice)> overrides)
    {
        // Starts from the defaults, not the current table, so each call replaces all earlier
        // overrides. Names that match no edition are ignored, and a later entry for the same
        // edition wins.
        var newPrices = new Dictionary<OracleEdition, decimal>(_defaultPrices);
        foreach (var (productName, unitPrice) in overrides)
        {
            var lower = productName.ToLowerInvariant();
            // The order of tests matters. "Database Standard Edition 2" contains "standard edition
            // 2", so it must be checked before the plain "standard" test or it would set the SE
            // price. Express can't be overridden.
            if (lower.Contains("enterprise"))       newPrices[OracleEdition.EnterpriseEdition] = unitPrice;
            else if (lower.Contains("se2") || lower.Contains("standard2") || lower.Contains("standard edition 2")) newPrices[OracleEdition.StandardEdition2] = unitPrice;
            else if (lower.Contains("standard"))    newPrices[OracleEdition.StandardEdition] = unitPrice;
            else if (lower.Contains("personal"))    newPrices[OracleEdition.PersonalEdition] = unitPrice;
        }
        // The finished dictionary is published with one reference assignment, so Calculate reads
        // either the old table or the new one, never a half-filled one.
        _editionPrices = newPrices;
    }

    /// <summary>
    /// Resets prices to compile-time defaults (for testing/reset scenarios).
    /// </summary>
    public static void ResetPricesToDefaults()
    {
        // A copy keeps _defaults unchanged by any later override.
        _editionPrices = new Dictionary<OracleEdition, decimal>(_defaultPrices);
    }

    /// <summary>
    /// Gets the current (possibly overridden) price for an edition.
    /// </summary>
    public static decimal GetEditionPrice(OracleEdition edition)
        => _editionPrices.GetValueOrDefault(edition, 47_500m);


    public ComplianceEngine(IFeatureLicenseMapper mapper, ICoreFactorResolver coreFactorResolver)
    {
        _mapper = mapper;
        _coreFactorResolver = coreFactorResolver;
    }

    public ComplianceResult Calculate(
        ScanSnapshot snapshot,
        DiscoveredHost host,
        OracleDatabaseInstance database,
        IReadOnlyList<LicenseEntitlement> entitlements,
        IReadOnlyList<CoreFactorEntry> coreFactors)
    {
        var edition = database.Edition;

        // Express Edition - always compliant
        if (edition == OracleEdition.Express)
        {
            // Express returns before host data, entitlements or features are read, so core and
            // processor fields stay unset on its result.
            return CreateCompliantResult(snapshot, database);
        }

        var physicalCores = host.PhysicalCores;
        var effectiveCores = host.GetEffectiveCores();

        // This only sets the warning flag and the explanation line; it does not change any core
        // count here.
        var isSoftPartitioned = host.VirtTech == VirtualizationTech.VMware
            && host.PartitionType == PartitionType.Soft;

        // SE2: cap effective cores at 32
        if (edition == OracleEdition.StandardEdition2)
        {
            effectiveCores = Math.Min(effectiveCores, 32);
        }

        // Resolve core factor
        var coreFactor = _coreFactorResolver.Resolve(host.ProcessorModel, snapshot.ScanStartedAt, coreFactors);

        // Calculate processors required
        var rawProcessors = effectiveCores * coreFactor;
        // Rounds partial processors up, e.g. 9 cores × 0.5 = 4.5 → 5, while 12 × 0.5 = 6 stays 6.
        var processorsRequired = (int)Math.Ceiling(rawProcessors);

        // SE2 caps at 2 (per socket)
        if (edition == OracleEdition.StandardEdition2)
        {
            // For SE2 this replaces the core-based figure entirely: 1 socket → 1 processor, 4
            // sockets → 2.
            processorsRequired = Math.Min(host.PhysicalSockets, 2);
        }

        // Check for additional options requiring licenses
        var optionGaps = new List<OptionGap>();
        // Tracks option licences already evaluated; it is also serialized as the list of required
        // options.
        var requiredLicenses = new HashSet<string>();

        foreach (var feature in snapshot.Features.Where(f => f.CurrentlyUsed))
        {
            var requirement = _mapper.MapFeature(feature.FeatureName);
            if (requirement is null) continue;
            // Several features that map to the same licence produce one gap at most, and that gap
            // records the first feature seen.
            if (requiredLicenses.Contains(requirement.RequiredLicenseName)) continue;

            requiredLicenses.Add(requirement.RequiredLicenseName);

            // Find entitlement for this option
            var entitled = entitlements
                .Where(e => e.ProductName.Contains(requirement.RequiredLicenseName, StringComparison.OrdinalIgnoreCase)
                         && e.MetricType == LicenseMetricType.ProcessorBased)
                .Sum(e => e.Quantity);

            var entitledNamed = entitlements
                .Where(e => e.ProductName.Contains(requirement.RequiredLicenseName, StringComparison.OrdinalIgnoreCase)
                         && e.MetricType == LicenseMetricType.NamedUserPlus)
                .Sum(e => e.Quantity);

            // Named User Plus conversion ratio (25:1 for EE Options, 5:1 for SE2 Options)
            var namedUserMinimum = edition == OracleEdition.EnterpriseEdition ? 25 : 5;
            // Converts Named User Plus to processors: 50 NUP covers 2 processors on EE (ratio 25)
            // and 10 processors on other editions (ratio 5).
            var coveredByNamed = entitledNamed / namedUserMinimum;

            var totalEntitledForOption = entitled + coveredByNamed;

            // Each option is measured against the database's processors-required figure, so an
            // option with no entitlements gets a gap equal to that whole figure.
            if (totalEntitledForOption < processorsRequired)
            {
                var gap = processorsRequired - totalEntitledForOption;
                optionGaps.Add(new OptionGap(
                    requirement.RequiredLicenseName,
                    requirement.PricePerProcessor,
                    gap,
                    gap * requirement.PricePerProcessor,
                    feature.FeatureName));
            }
        }

        // Calculate entitled processors for base database license
        var editionName = GetEditionProductName(edition);
        // Matching is by substring, so the "Database Standard Edition" name also counts
        // entitlements whose product name says "Database Standard Edition 2".
        var entitledProcessors = entitlements
            .Where(e => e.ProductName.Contains(editionName, StringComparison.OrdinalIgnoreCase)
                     && e.MetricType == LicenseMetricType.ProcessorBased)
            .Sum(e => e.Quantity);

        var entitledNamedUplus = entitlements
            .Where(e => e.ProductName.Contains(editionName, StringComparison.OrdinalIgnoreCase)
                     && e.MetricType == LicenseMetricType.NamedUserPlus)
            .Sum(e => e.Quantity);

        var minRatio = edition == OracleEdition.EnterpriseEdition ? 25 : 5;
        entitledProcessors += entitledNamedUplus / minRatio;

        // Clamped at zero, so surplus entitlements never lower the exposure.
        var processorGap = Math.Max(0, processorsRequired - entitledProcessors);
        // Falls back to the EE price only for an edition missing from the table.
        var editionPrice = _editionPrices.GetValueOrDefault(edition, 47_500m);
        var databaseExposure = processorGap * editionPrice;
        var optionExposure = optionGaps.Sum(g => g.TotalExposure);
        var totalExposure = databaseExposure + optionExposure;

        // Compliance percentage
        // When processorsRequired is 0 (e.g. SE with no cores scanned), compliance is 100%
        var compliancePercent = processorsRequired > 0
            ? Math.Min(100m, (decimal)entitledProcessors * 100 / processorsRequired)
            : 100m;

        // Bands are upper-exclusive: 95,000 is Medium, and exactly 100,000 is High.
        var riskLevel = totalExposure switch
        {
            < 10_000 => RiskLevel.Low,
            < 100_000 => RiskLevel.Medium,
            < 500_000 => RiskLevel.High,
            _ => RiskLevel.Critical,
        };

        // Build explanation
        var explanation = new System.Text.StringBuilder();
        explanation.AppendLine($"Edition: {edition}");
        explanation.AppendLine($"Physical Cores: {physicalCores} | Effective Cores: {effectiveCores}");
        
        if (edition == OracleEdition.StandardEdition2)
        {
            // The text restates the socket rule, because the effective-core line above does not
            // drive the SE2 figure.
            explanation.AppendLine($"SE2 socket-based licensing: min({host.PhysicalSockets} sockets, 2) = {processorsRequired} processors required");
        }
        else
        {
            explanation.AppendLine($"Processor Calculation: {effectiveCores} cores × {coreFactor} core factor = {processorsRequired} processors required");
        }

        explanation.AppendLine($"Processors Owned: {entitledProcessors} | Gap: {processorGap}");
        explanation.AppendLine($"Database Exposure: ${databaseExposure:N0} ({processorGap} gap × ${editionPrice:N0}/proc)");

        if (optionGaps.Count > 0)
        {
            explanation.AppendLine($"Option/Pack Exposure: ${optionExposure:N0} from {optionGaps.Count} unlicensed option(s):");
            foreach (var gap in optionGaps)
            {
                explanation.AppendLine($"  - {gap.OptionName}: {gap.ProcessorsAffected} procs × ${gap.PricePerProcessor:N0} = ${gap.TotalExposure:N0}");
            }
        }

        // The warning is only informational; the figures above use the host's effective cores as
        // given.
        if (isSoftPartitioned)
        {
            explanation.AppendLine("⚠ VMware soft partition detected: Oracle requires licensing ALL physical host cores.");
        }

        explanation.AppendLine($"Total Exposure: ${totalExposure:N0} | Compliance: {Math.Round(compliancePercent, 2)}% | Risk: {riskLevel}");

        // Percentages are rounded to two decimals only here and in the explanation; the raw value
        // is used for nothing else.
        return new ComplianceResult
        {
            SnapshotId = snapshot.Id,
            DatabaseInstanceId = database.Id,
            CalculatedAt = DateTime.UtcNow,
            EngineVersion = EngineVersion,
            LicenseModel = LicenseMetricType.ProcessorBased,
            PhysicalCores = physicalCores,
            EffectiveCores = effectiveCores,
            CoreFactor = coreFactor,
            ProcessorsRequired = processorsRequired,
            ProcessorsOwned = entitledProcessors,
            ProcessorGap = processorGap,
            OptionsRequiredJson = System.Text.Json.JsonSerializer.Serialize(requiredLicenses.ToList()),
            OptionGapsJson = System.Text.Json.JsonSerializer.Serialize(optionGaps),
            TotalExposureUSD = totalExposure,
            DatabaseExposureUSD = databaseExposure,
            OptionExposureUSD = optionExposure,
            CompliancePercent = Math.Round(compliancePercent, 2),
            RiskLevel = riskLevel,
            VmwareWarning = isSoftPartitioned,
            ExplanationText = explanation.ToString(),
        };
    }

    /// <summary>
    /// Only identifiers, version, model, 100% compliance, Low risk and zero exposure are set; other
    /// numeric fields keep their defaults.
    /// </summary>
    private static ComplianceResult CreateCompliantResult(ScanSnapshot snapshot, OracleDatabaseInstance database)
    {
        return new ComplianceResult
        {
            SnapshotId = snapshot.Id,
            DatabaseInstanceId = database.Id,
            CalculatedAt = DateTime.UtcNow,
            EngineVersion = EngineVersion,
            LicenseModel = LicenseMetricType.ProcessorBased,
            CompliancePercent = 100,
            RiskLevel = RiskLevel.Low,
            TotalExposureUSD = 0,
        };
    }
    /// <summary>
    /// Any other edition maps to "Database", which matches every entitlement whose product name
    /// contains that word.
    /// </summary>
    private static string GetEditionProductName(OracleEdition edition) => edition switch
    {
        OracleEdition.EnterpriseEdition => "Database Enterprise Edition",
        OracleEdition.StandardEdition2 => "Database Standard Edition 2",
        OracleEdition.StandardEdition => "Database Standard Edition",
        OracleEdition.PersonalEdition => "Database Personal Edition",
        _ => "Database",
    };
}
