using System.Text.RegularExpressions;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Core.Interfaces;

namespace LordaVan.Engine.Services;

/// <summary>
/// Resolves the Oracle Core Factor for a given processor model.
/// Uses DB-stored table first, falls back to hardcoded defaults.
/// Core factors per Oracle Processor Core Factor Table (CPU-core-factor-table.pdf).
/// </summary>
public sealed class CoreFactorResolver : ICoreFactorResolver
{
    // Hardcoded fallback: Oracle Processor Core Factor Table
    // Source: https://www.oracle.com/cloud/technology/core-factor-table/
    private static readonly List<(string Pattern, decimal Factor)> _defaults = new()
    {
        // Intel x86: All models = 0.5
        (@"(?i)Intel.*Xeon",             0.5m),
        (@"(?i)Intel.*Core",             0.5m),

        // AMD x86: All models = 0.5
        (@"(?i)AMD.*EPYC",               0.5m),
        (@"(?i)AMD.*Opteron",            0.5m),

        // SPARC T-Series = 0.25
        (@"(?i)SPARC\s*T",               0.25m),

        // SPARC M/S-Series: All processors = 0.5
        (@"(?i)SPARC\s*M",               0.5m),
        (@"(?i)SPARC\s*S",               0.5m),

        // UltraSPARC T-Series = 0.25
        (@"(?i)UltraSPARC\s*T",          0.25m),

        // IBM POWER: POWER8 and later = 1.0
        (@"(?i)IBM.*POWER[89]",          1.0m),
        (@"(?i)IBM.*POWER1[0-9]",        1.0m),

        // ARM and Apple silicon = 1.0
        (@"(?i)ARM",                     1.0m),
        (@"(?i)Apple.*M[1-9]",          1.0m),
    };

    public decimal Resolve(string? processorModel, DateTime scanDate)
    {
        // Blank or missing models get 1.0, the highest factor in the list.
        if (string.IsNullOrWhiteSpace(processorModel))
            return 1.0m; // Conservative default

        // First matching pattern wins, so a pattern must come before any broader one that would
        // also match with a different factor.
        foreach (var (pattern, factor) in _defaults)
        {
            // Patterns are unanchored and carry inline (?i), so they match anywhere in the text
            // regardless of case; "Intel(R) Xeon(R) Gold 6248" gives 0.5.
            if (Regex.IsMatch(processorModel, pattern))
                return factor;
        }

        return 1.0m; // Unknown processor = conservative 1.0
    }

    /// <summary>
    /// Resolves core factor against a DB-stored table (takes precedence over hardcoded).
    /// </summary>
    public decimal Resolve(string? processorModel, DateTime scanDate, IReadOnlyList<CoreFactorEntry> coreFactorTable)
    {
        // Required before the query, because Contains on a null model would throw.
        if (string.IsNullOrWhiteSpace(processorModel))
            return 1.0m;

        // Check DB table first
        var match = coreFactorTable
            .Where(e => processorModel.Contains(e.ProcessorFamily, StringComparison.OrdinalIgnoreCase) ||
                       (e.ProcessorModel != null && processorModel.Contains(e.ProcessorModel, StringComparison.OrdinalIgnoreCase)))
            .Where(e => e.EffectiveFrom <= scanDate)
            .Where(e => e.EffectiveTo == null || e.EffectiveTo >= scanDate)
            .OrderByDescending(e => e.EffectiveFrom)
            .FirstOrDefault();

        // The entry in force on scanDate (both bounds inclusive, null EffectiveTo open-ended) with
        // the latest EffectiveFrom wins.
        if (match is not null)
            return match.CoreFactor;

        // Fall back to hardcoded
        return Resolve(processorModel, scanDate);
    }
}
