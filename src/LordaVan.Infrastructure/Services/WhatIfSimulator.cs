/*
 * Projects how a stored what-if scenario would change an organization's licence exposure and
 * compliance percentage. SimulateAsync loads the scenario, the newest compliance result per
 * database instance and the organization's entitlements. It then deserializes the scenario's
 * action list and runs each action in order through ApplyAction against cloned results.
 * ApplyAction edits that one projected list in place, so every action sees the effects of the ones
 * before it, and it reports each action's exposure change. The totals are written onto the
 * scenario entity, saved, and returned as a WhatIfResult.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaVan.Core;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Infrastructure.Services;

/// <summary>
/// What-If Simulator — calculates compliance impact of proposed changes.
/// </summary>
public sealed class WhatIfSimulator
{
    private readonly LordaVanDbContext _db;
    private readonly ILogger<WhatIfSimulator> _logger;

    public WhatIfSimulator(LordaVanDbContext db, ILogger<WhatIfSimulator> logger)
    {
        _db = db;
        _logger = logger;
    }

    public async Task<WhatIfResult> SimulateAsync(Guid organizationId, Guid scenarioId, CancellationToken ct = default)
    {
        // Unlike the later queries this one is tracked, so the assignments near the end are saved
        // by SaveChangesAsync; an unknown id and a scenario of another organization both throw.
        var scenario = await _db.Set<WhatIfScenario>()
            .FirstOrDefaultAsync(s => s.Id == scenarioId && s.OrganizationId == organizationId, ct)
            ?? throw new InvalidOperationException("Scenario not found");

        // Get current compliance data
        var results = await _db.ComplianceResults
            .AsNoTracking()
            .Include(r => r.DatabaseInstance).ThenInclude(d => d!.Host)
            .Where(r => r.DatabaseInstance!.Host!.Environment!.OrganizationId == organizationId)
            .GroupBy(r => r.DatabaseInstanceId)
            .Select(g => g.OrderByDescending(r => r.CalculatedAt).First())
            .ToListAsync(ct).ConfigureAwait(false);

        var entitlements = await _db.Entitlements
            .Where(e => e.OrganizationId == organizationId)
            .AsNoTracking()
            .ToListAsync(ct).ConfigureAwait(false);

        // Current state
        var currentExposure = results.Sum(r => r.TotalExposureUSD);
        // Average throws on an empty sequence, so an organization with no results is reported as
        // 100 percent compliant instead.
        var currentCompliance = results.Any() ? results.Average(r => r.CompliancePercent) : 100m;

        // Apply actions
        var actions = JsonSerializer.Deserialize<List<WhatIfAction>>(scenario.ActionsJson, JsonDefaults.CaseInsensitive)
            ?? new List<WhatIfAction>();

        // The current totals were taken before any action ran, so SavingsUSD compares the
        // untouched figures with the projected ones.
        var projected = results.Select(r => r.Clone()).ToList();
        var projectedEntitlements = entitlements.Select(e => CloneEntitlement(e)).ToList();
        var actionImpacts = new List<ActionImpact>();

        // Order matters: a RemoveHost placed before AddLicenses means the licences are spread only
        // over the instances that remain.
        foreach (var action in actions)
        {
            var impact = ApplyAction(action, projected, projectedEntitlements);
            actionImpacts.Add(impact);
        }

        var projectedExposure = projected.Sum(r => r.TotalExposureUSD);
        var projectedCompliance = projected.Any() ? projected.Average(r => r.CompliancePercent) : 100m;

        // Compliant and non-compliant counts split on exposure being exactly zero versus above
        // zero.
        var result = new WhatIfResult
        {
            ScenarioId = scenarioId,
            CurrentExposureUSD = currentExposure,
            ProjectedExposureUSD = projectedExposure,
            SavingsUSD = currentExposure - projectedExposure,
            CurrentCompliancePercent = currentCompliance,
            ProjectedCompliancePercent = projectedCompliance,
            ActionImpacts = actionImpacts,
            DatabaseCount = projected.Count,
            CompliantCount = projected.Count(r => r.TotalExposureUSD == 0m),
            NonCompliantCount = projected.Count(r => r.TotalExposureUSD > 0m)
        };

        // Persist calculated results
        scenario.CurrentExposureUSD = currentExposure;
        scenario.ProjectedExposureUSD = projectedExposure;
        scenario.SavingsUSD = result.SavingsUSD;
        scenario.CurrentCompliancePercent = currentCompliance;
        scenario.ProjectedCompliancePercent = projectedCompliance;
        scenario.ResultDetailsJson = JsonSerializer.Serialize(result);
        scenario.IsCalculated = true;
        scenario.CalculatedAt = DateTime.UtcNow;

        // Persists the scenario fields assigned just above.
        await _db.SaveChangesAsync(ct).ConfigureAwait(false);

        _logger.LogInformation(
            "What-If: {Name} — Current ${Current:N0} → Projected ${Projected:N0} (Savings: ${Savings:N0})",
            scenario.Name, currentExposure, projectedExposure, result.SavingsUSD);

        return result;
    }

    /// <summary>
    /// Unknown action types fall through the switch and leave everything unchanged, which gives an
    /// ExposureChangeUSD of zero.
    /// </summary>
    private ActionImpact ApplyAction(WhatIfAction action, List<ComplianceResult> results, List<LicenseEntitlement> entitlements)
    {
        var impact = new ActionImpact { ActionType = action.Type, Description = action.Description ?? action.Type };
        var beforeExposure = results.Sum(r => r.TotalExposureUSD);

        switch (action.Type)
        {
            case "RemoveHost":
                // The matches are copied with ToList before removal, because removing items while
                // the query enumerates the same list would throw; TargetId must match the
                // lowercase hyphenated form that Guid.ToString produces.
                var toRemove = results.Where(r => r.DatabaseInstance?.HostId.ToString() == action.TargetId).ToList();
                foreach (var r in toRemove) results.Remove(r);
                impact.Description = $"Removed host with {toRemove.Count} databases";
                break;

            case "DowngradeEdition":
                foreach (var r in results.Where(r => r.DatabaseInstanceId.ToString() == action.TargetId))
                {
                    if (r.DatabaseInstance?.Edition == OracleEdition.EnterpriseEdition)
                    {
                        // Scales exposure by the ratio of SE2 to EE unit cost, for example 47500
                        // becomes 17500 and 100000 becomes about 36842.
                        r.TotalExposureUSD *= 17500m / 47500m;
                        impact.Description = "Downgraded to SE2 (37% of EE cost)";
                    }
                    else
                    {
                        impact.Description = "Already Standard Edition — no change";
                    }
                }
                break;

            case "ChangePartition":
                foreach (var r in results.Where(r => r.DatabaseInstance?.HostId.ToString() == action.TargetId))
                {
                    // Applies only when the warning is set and Value is exactly "Hard"; clearing
                    // the warning makes a repeated action a no-op, and 100000 becomes 40000.
                    if (r.VmwareWarning && action.Value == "Hard")
                    {
                        r.TotalExposureUSD *= 0.4m;
                        r.VmwareWarning = false;
                        impact.Description = "Changed to hard partitioning (60% reduction)";
                    }
                }
                break;

            case "AddLicenses":
                // A non-numeric Value changes nothing and keeps the default description.
                if (int.TryParse(action.Value, out var addCount))
                {
                    // Simulate: distribute entitlement to reduce exposure
                    foreach (var r in results.Where(r => r.TotalExposureUSD > 0).OrderByDescending(r => r.TotalExposureUSD))
                    {
                        // Worked trace with 3 licences: a 50000 EE record can absorb up to 142500,
                        // is fully covered and uses ceil(50000/47500)=2 licences. A following
                        // 20000 SE2 record then gets 17500 covered, is left at 2500 and uses the
                        // last licence.
                        var unitCost = r.DatabaseInstance?.Edition == OracleEdition.StandardEdition2 ? 17500m : 47500m;
                        var coverable = addCount * unitCost;
                        var coverage = Math.Min(r.TotalExposureUSD, coverable);
                        r.TotalExposureUSD -= coverage;
                        addCount -= (int)Math.Ceiling(coverage / unitCost);
                        if (addCount <= 0) break;
                    }
                    impact.Description = "Added processor licenses";
                }
                break;

            case "DisableOption":
                foreach (var r in results.Where(r => r.DatabaseInstanceId.ToString() == action.TargetId))
                {
                    // A non-numeric Value counts as zero savings.
                    var savings = decimal.TryParse(action.Value, out var val) ? val : 0m;
                    // Total exposure drops by at most the option exposure and never below zero;
                    // for example, total 80000, option 30000 and Value 50000 give a total of 50000
                    // and an option exposure of 0.
                    r.TotalExposureUSD = Math.Max(0, r.TotalExposureUSD - Math.Min(savings, r.OptionExposureUSD));
                    r.OptionExposureUSD = Math.Max(0, r.OptionExposureUSD - savings);
                    impact.Description = $"Disabled option (saved ${action.Value})";
                }
                break;

            case "MigrateToCloud":
                foreach (var r in results.Where(r => r.DatabaseInstance?.HostId.ToString() == action.TargetId))
                {
                    // Apart from RemoveHost, which changes the average by dropping records, this
                    // is the only action that moves projected compliance.
                    r.TotalExposureUSD = 0;
                    r.CompliancePercent = 100;
                    impact.Description = "Migrated to OCI BYOL (existing licenses apply)";
                }
                break;
        }

        // Negative when the action lowers exposure, for example a change from 100000 to 40000
        // gives -60000.
        impact.ExposureChangeUSD = results.Sum(r => r.TotalExposureUSD) - beforeExposure;
        return impact;
    }

    /// <summary>
    /// Builds a new entitlement from the listed fields only, so any other properties keep their
    /// defaults.
    /// </summary>
    private static LicenseEntitlement CloneEntitlement(LicenseEntitlement e) => new()
    {
        OrganizationId = e.OrganizationId,
        ProductName = e.ProductName,
        MetricType = e.MetricType,
        Quantity = e.Quantity,
        UnitPrice = e.UnitPrice,
        ContractNumber = e.ContractNumber,
        SupportExpiry = e.SupportExpiry
    };
}

// ── What-If Models ────────────────────────────────────────

public sealed class WhatIfAction
{
    /// <summary>
    /// Compared case-sensitively with the switch labels in ApplyAction.
    /// </summary>
    public string Type { get; set; } = string.Empty;
    /// <summary>
    /// Compared with a host id for RemoveHost, ChangePartition and MigrateToCloud, and with a
    /// database instance id for DowngradeEdition and DisableOption; AddLicenses ignores it.
    /// </summary>
    public string? TargetId { get; set; }
    /// <summary>
    /// Holds "Hard" for ChangePartition, a licence count for AddLicenses and a dollar amount for
    /// DisableOption.
    /// </summary>
    public string? Value { get; set; }
    public string? Description { get; set; }
}

public sealed class WhatIfResult
{
    public Guid ScenarioId { get; set; }
    public decimal CurrentExposureUSD { get; set; }
    public decimal ProjectedExposureUSD { get; set; }
    /// <summary>
    /// Positive when the projected exposure is lower than the current one.
    /// </summary>
    public decimal SavingsUSD { get; set; }
    public decimal CurrentCompliancePercent { get; set; }
    public decimal ProjectedCompliancePercent { get; set; }
    public int DatabaseCount { get; set; }
    public int CompliantCount { get; set; }
    public int NonCompliantCount { get; set; }
    public List<ActionImpact> ActionImpacts { get; set; } = new();
}

public sealed class ActionImpact
{
    public string ActionType { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal ExposureChangeUSD { get; set; }
}
