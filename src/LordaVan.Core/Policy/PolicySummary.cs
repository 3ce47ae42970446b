/*
 * Describes a policy version: release text, change log, totals of core factors, feature mappings
 * and rules, and how many of each are new.
 */
namespace LordaVan.Core.Policy;

public class PolicySummary
{
    public string Version { get; set; } = "";
    public string Released { get; set; } = "";
    public string Description { get; set; } = "";
    public List<string> ChangeLog { get; set; } = new();
    public int CoreFactorCount { get; set; }
    public int FeatureMappingCount { get; set; }
    public int PolicyRuleCount { get; set; }
    public int NewCoreFactors { get; set; }
    public int NewFeatureMappings { get; set; }
    public int NewPolicyRules { get; set; }
}
