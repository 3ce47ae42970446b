/*
 * Maps database feature names to license requirements by testing each name against an ordered,
 * static list of regular-expression rules. MapFeature returns the first rule whose pattern
 * matches, so the order of the list decides which requirement a name gets. GetAllMappings exposes
 * the same list read-only. IsSafeFeature is a separate check against its own pattern set and does
 * not consult the mapping list.
 */
using System.Text.RegularExpressions;
using LordaVan.Core.Interfaces;
using LordaVan.Core.ValueObjects;

namespace LordaVan.Engine.Mappers;

/// <summary>
/// Feature name → Oracle license option matcher
/// 
/// Oracle feature names vary by version, with several known deviations.
/// Uses regex matching to normalize cross-version variations.
/// </summary>
public sealed class FeatureLicenseMapper : IFeatureLicenseMapper
{
    /// <summary>
    /// Shared by every instance and never modified after initialization. Entries are checked top to
    /// bottom. Patterns are unanchored, so each one matches anywhere inside a feature name. For
    /// example, "Automatic Workload Repository" fails every earlier pattern and lands on
    /// Diagnostics Pack.
    /// </summary>
    private static readonly List<OptionRequirement> _mappings = new()
    {
        // ── Enterprise Edition Options ──

        new(@"Active Data Guard",
            "Active Data Guard", 11500, "OPTION",
            "Standby opened for reads requires ADG license"),

        new(@"(?i)partitioning",
            "Partitioning", 11500, "OPTION",
            "Table/index partitioning requires separate license"),

        new(@"Real Application Clusters",
            "Real Application Clusters", 23000, "OPTION",
            "RAC requires per-processor licensing"),

        new(@"(?i)Transparent Data Encryption|TDE",
            "Advanced Security", 15000, "OPTION",
            "TDE encryption requires Advanced Security license"),

        new(@"(?i)Oracle Database Vault|Label Security",
            "Database Vault", 11500, "OPTION",
            "Database Vault or Label Security"),

        new(@"(?i)OLAP|Analytic Workspace",
            "OLAP", 23000, "OPTION",
            "OLAP analytical workspaces"),

        new(@"(?i)Advanced Compression|HCC|Hybrid Columnar",
            "Advanced Compression", 11500, "OPTION",
            "HCC, RMAN compression, or other advanced compression"),

        new(@"(?i)Data Mining|Advanced Analytics",
            "Advanced Analytics", 23000, "OPTION",
            "Oracle Data Mining or Advanced Analytics"),

        new(@"(?i)In-Memory",
            "Database In-Memory", 23000, "OPTION",
            "In-Memory Column Store feature"),

        new(@"(?i)Spatial",
            "Spatial and Graph", 17500, "OPTION",
            "Oracle Spatial features beyond Locator"),

        // ── Management Packs ──

        new(@"(?i)AWR|Automatic Workload Repository|\bASH\b|Active Session History|ADDM",
            "Diagnostics Pack", 7500, "PACK",
            "AWR reports, ASH, ADDM all require Diagnostics Pack"),

        new(@"(?i)SQL Tuning Advisor|SQL Profile|SQL Access Advisor|SQL Plan Management",
            "Tuning Pack", 5000, "PACK",
            "SQL Tuning Advisor/Profiles require Tuning Pack"),

        new(@"(?i)Change Management Pack|Schema Compare",
            "Change Management Pack", 5500, "PACK",
            "Database change tracking and schema comparison"),

        new(@"(?i)Configuration Management Pack",
            "Configuration Management Pack", 3000, "PACK",
            "Configuration tracking and drift detection"),

        new(@"(?i)Data Guard.*(Active|Real.Time.Query)",
            "Active Data Guard", 11500, "OPTION",
            "Active Data Guard for real-time query on standby"),

        new(@"(?i)GoldenGate|Oracle GoldenGate",
            "GoldenGate", 17500, "OPTION",
            "Oracle GoldenGate replication requires separate license"),

        new(@"(?i)Real Application Testing|Database Replay|SQL Performance Analyzer",
            "Real Application Testing", 11500, "OPTION",
            "Database Replay / SPA require Real Application Testing license"),

        new(@"(?i)Database Gateway|Transparent Gateway|HS Agent",
            "Database Gateway", 3000, "OPTION",
            "Heterogeneous Services / Database Gateway to non-Oracle databases"),

        new(@"(?i)WebCenter|Content Server|Universal Content Management",
            "WebCenter Content", 11500, "OPTION",
            "Oracle WebCenter Content Management"),

        new(@"(?i)Multitenant|Pluggable Database|PDB",
            "Multitenant", 17500, "OPTION",
            "Oracle Multitenant (>3 PDBs requires EE + Multitenant license)"),

        new(@"(?i)Data Masking|Data Redaction|Redaction Policy",
            "Data Masking and Subsetting Pack", 11500, "PACK",
            "Data Masking/Redaction requires separate pack license"),

        new(@"(?i)Label Security",
            "Label Security", 11500, "OPTION",
            "Oracle Label Security fine-grained access control"),
    };

    /// <summary>
    /// Returns null when no rule matches, including for an empty name. A null name makes
    /// Regex.IsMatch throw ArgumentNullException.
    /// </summary>
    public OptionRequirement? MapFeature(string featureName)
    {
        // IgnoreCase applies to every pattern, so entries without an inline (?i), such as "Active
        // Data Guard", still match in any case. FirstOrDefault stops at the first hit, so "Active
        // Data Guard" resolves through the first entry rather than the later Data Guard entry. The
        // \b around ASH means "Flashback" does not count as ASH.
        return _mappings.FirstOrDefault(m => Regex.IsMatch(featureName, m.FeaturePattern, RegexOptions.IgnoreCase));
    }

    /// <summary>
    /// List.AsReadOnly returns a wrapper over the live list, so callers cannot add or remove
    /// entries through it.
    /// </summary>
    public IReadOnlyList<OptionRequirement> GetAllMappings() => _mappings.AsReadOnly();

    // Core/Standard features safe to ignore (no license risk)
    public static bool IsSafeFeature(string featureName)
    {
        // The array is rebuilt on each call, and its entries are treated as regular expressions.
        // For example, ".*" in the Label Security entry lets any text sit between "Oracle Label
        // Security" and "Standard".
        var safePatterns = new[]
        {
            "Oracle Utility", "Oracle Java Virtual Machine", "Oracle XML DB",
            "Oracle Workspace Manager", "Oracle Label Security.*Standard",
            "Automatic Memory Management", "Backup BASIC", "Recovery Manager",
            "Resource Manager", "Oracle Multimedia",
        };
        // True as soon as any pattern matches anywhere in the name. Because this check is
        // independent of MapFeature, one name can pass both: "Oracle Label Security Standard"
        // counts as safe here, yet MapFeature maps it to Database Vault.
        return safePatterns.Any(p => Regex.IsMatch(featureName, p, RegexOptions.IgnoreCase));
    }
}
