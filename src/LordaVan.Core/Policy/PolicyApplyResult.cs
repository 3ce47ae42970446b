/*
 * Counts of core factors, feature mappings and policy rules added or updated when a policy version
 * is applied, with success and error.
 */
namespace LordaVan.Core.Policy;

public class PolicyApplyResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public string AppliedVersion { get; set; } = "";
    public int CoreFactorsAdded { get; set; }
    public int CoreFactorsUpdated { get; set; }
    public int FeatureMappingsAdded { get; set; }
    public int FeatureMappingsUpdated { get; set; }
    public int PolicyRulesAdded { get; set; }
    public int PolicyRulesUpdated { get; set; }
    /// <summary>
    /// Recomputed on each read as the sum of all six counters; for example, 2 added and 3 updated
    /// core factors give 5.
    /// </summary>
    public int TotalChanges =>
        CoreFactorsAdded + CoreFactorsUpdated +
        FeatureMappingsAdded + FeatureMappingsUpdated +
        PolicyRulesAdded + PolicyRulesUpdated;
}
