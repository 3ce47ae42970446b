/*
 * Keeps the licensing policy in force and the history of applied policies as JSON files in the
 * policy subfolder of the data directory. InitializeAsync must run first to load both files back
 * and re-apply the active policy's prices. ValidateAsync parses a candidate file, checks its
 * signature and minimum app version, and adds warnings. It also builds a summary whose "new"
 * counts compare against the active policy. ApplyAsync does no validation itself: it counts
 * additions and changes against the active policy, writes the policy and then the history, and
 * only then updates ActivePolicy. Putting a policy in force only pushes feature prices into
 * ComplianceEngine, through a static method.
 */
using System.Text.Json;
using LordaVan.Core.Policy;
using LordaVan.Engine.Services;

namespace LordaVan.Engine.Policy;

/// <summary>
/// Validates, applies and restores .orapolicy files. The policy in force and the history of applied
/// policies are kept in the data folder; prices a policy carries are put in force through the compliance engine.
/// </summary>
public sealed class OraPolicyService
{
    /// <summary>
    /// The running application's version, compared against a policy's MinAppVersion.
    /// </summary>
    private const string AppVersion = "2.5.0";
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    private readonly string _policyDir;
    private string ActivePath => Path.Combine(_policyDir, "active.orapolicy");
    private string HistoryPath => Path.Combine(_policyDir, "history.json");

    public OraPolicyFile? ActivePolicy { get; private set; }
    public List<AppliedPolicyRecord> History { get; private set; } = new();

    /// <summary>
    /// Only computes the folder path; nothing is read until InitializeAsync.
    /// </summary>
    public OraPolicyService(string dataDir)
    {
        _policyDir = Path.Combine(dataDir, "policy");
    }

    /// <summary>Reads back the policy applied earlier and puts it in force again.</summary>
    public async Task InitializeAsync()
    {
        // A missing history file keeps the empty list, and a file holding JSON null also becomes
        // an empty list.
        if (File.Exists(HistoryPath))
            History = JsonSerializer.Deserialize<List<AppliedPolicyRecord>>(await File.ReadAllTextAsync(HistoryPath)) ?? new();
        if (File.Exists(ActivePath))
        {
            // A file holding JSON null leaves ActivePolicy null, and nothing is put in force.
            ActivePolicy = JsonSerializer.Deserialize<OraPolicyFile>(await File.ReadAllTextAsync(ActivePath));
            if (ActivePolicy is not null) PutInForce(ActivePolicy);
        }
    }

    public async Task<PolicyValidationResult> ValidateAsync(string filePath)
    {
        var result = new PolicyValidationResult { FilePath = filePath };
        try
        {
            // Only JsonException is caught; errors reading the file itself propagate to the
            // caller.
            result.Policy = JsonSerializer.Deserialize<OraPolicyFile>(await File.ReadAllTextAsync(filePath));
        }
        catch (JsonException ex)
        {
            result.AddError("PARSE", $"The file is not a readable policy: {ex.Message}");
            return result;
        }
        var policy = result.Policy;
        // Reached when the file holds the JSON literal null.
        if (policy is null)
        {
            result.AddError("PARSE", "The file is empty.");
            return result;
        }

        // Signature failures are errors. The message depends on whether the signature is blank or
        // present but not matching.
        result.SignatureValid = OraPolicySigner.VerifySignature(policy);
        if (!result.SignatureValid)
            result.AddError("SIGNATURE", string.IsNullOrWhiteSpace(policy.Signature)
                ? "The policy is not signed." : "The policy signature is invalid: the file was altered or not issued by LordaVan.");
        // A missing or unparseable MinAppVersion skips this check. "2.6" is greater than 2.5.0, so
        // it is rejected.
        if (Version.TryParse(policy.MinAppVersion, out var min) && min > Version.Parse(AppVersion))
            result.AddError("APP_VERSION", $"This policy needs LordaVan {policy.MinAppVersion} or later (this is {AppVersion}).");

        // Only a warning: re-applying the same version stays allowed, and versions compare without
        // regard to case.
        if (ActivePolicy is not null && string.Equals(ActivePolicy.Version, policy.Version, StringComparison.OrdinalIgnoreCase))
            result.AddWarning("SAME_VERSION", $"Policy {policy.Version} is already in force.");
        // A policy with no core factors, feature mappings or rules is still valid, but it gets
        // this warning.
        if (policy.CoreFactors.Count + policy.FeatureMappings.Count + policy.PolicyRules.Count == 0)
            result.AddWarning("EMPTY", "The policy carries no core factors, feature mappings or rules.");

        // The "New" counts include entries whose key is absent from the active policy, so with no
        // active policy every entry counts as new. Changed values under an existing key are not
        // counted as new.
        result.Summary = new PolicySummary
        {
            Version = policy.Version, Released = policy.Released, Description = policy.Description, ChangeLog = policy.ChangeLog,
            CoreFactorCount = policy.CoreFactors.Count,
            FeatureMappingCount = policy.FeatureMappings.Count,
            PolicyRuleCount = policy.PolicyRules.Count,
            NewCoreFactors = policy.CoreFactors.Count(c => !CoreFactorKeys().Contains(Key(c))),
            NewFeatureMappings = policy.FeatureMappings.Count(f => !FeatureKeys().Contains(f.FeatureName)),
            NewPolicyRules = policy.PolicyRules.Count(r => !RuleKeys().Contains(r.RuleId)),
        };
        return result;
    }

    /// <summary>Applies a validated policy: counts what it adds and updates, keeps it and records it.</summary>
    public async Task<PolicyApplyResult> ApplyAsync(OraPolicyFile policy, string fileName)
    {
        // With no active policy, an empty policy stands in, so every incoming entry counts as
        // added.
        var old = ActivePolicy ?? new OraPolicyFile();
        var oldFactors = old.CoreFactors.ToDictionary(Key, c => c.CoreFactor);
        var oldMappings = old.FeatureMappings.ToDictionary(f => f.FeatureName, f => (f.RequiredLicense, f.ListPricePerProc));
        var oldRules = old.PolicyRules.ToDictionary(r => r.RuleId, r => r.Value);

        var result = new PolicyApplyResult { Success = true, AppliedVersion = policy.Version };
        // An entry is added when its key is absent and updated when its value differs. For
        // example, an old factor of 0.5 under key A and a new one of 0.25 under A counts as one
        // update, while a new key B counts as one addition. Entries dropped by the new policy are
        // not counted.
        foreach (var c in policy.CoreFactors)
            if (!oldFactors.TryGetValue(Key(c), out var f)) result.CoreFactorsAdded++;
            else if (f != c.CoreFactor) result.CoreFactorsUpdated++;
        foreach (var m in policy.FeatureMappings)
            if (!oldMappings.TryGetValue(m.FeatureName, out var o)) result.FeatureMappingsAdded++;
            else if (o != (m.RequiredLicense, m.ListPricePerProc)) result.FeatureMappingsUpdated++;
        foreach (var r in policy.PolicyRules)
            if (!oldRules.TryGetValue(r.RuleId, out var v)) result.PolicyRulesAdded++;
            else if (v != r.Value) result.PolicyRulesUpdated++;

        // The active file is written before the history file, and both overwrite what was there.
        Directory.CreateDirectory(_policyDir);
        await File.WriteAllTextAsync(ActivePath, JsonSerializer.Serialize(policy, Json));
        // Ids run 1, 2, 3 and so on by position in the history list.
        History.Add(new AppliedPolicyRecord
        {
            Id = History.Count + 1, Version = policy.Version, Released = policy.Released, Description = policy.Description,
            AppliedAt = DateTime.UtcNow, CoreFactorCount = policy.CoreFactors.Count,
            FeatureMappingCount = policy.FeatureMappings.Count, PolicyRuleCount = policy.PolicyRules.Count, FileName = fileName,
        });
        await File.WriteAllTextAsync(HistoryPath, JsonSerializer.Serialize(History, Json));

        // The in-memory policy and prices change only after both files are written, so a write
        // failure leaves the previous policy in force.
        ActivePolicy = policy;
        PutInForce(policy);
        return result;
    }

    /// <summary>
    /// Only mappings with a positive list price are passed on; zero or negative prices leave the
    /// engine's current price for that licence untouched.
    /// </summary>
    private static void PutInForce(OraPolicyFile policy)
        => ComplianceEngine.ApplyPriceOverrides(policy.FeatureMappings
            .Where(m => m.ListPricePerProc > 0).Select(m => (m.RequiredLicense, m.ListPricePerProc)));

    /// <summary>
    /// A core factor's identity is vendor, family, model and effective date joined by "|"; the
    /// factor value itself is not part of the key.
    /// </summary>
    private static string Key(PolicyCoreFactorEntry c) => $"{c.Vendor}|{c.ProcessorFamily}|{c.ProcessorModel}|{c.EffectiveDate}";
    private HashSet<string> CoreFactorKeys() => (ActivePolicy?.CoreFactors ?? new()).Select(Key).ToHashSet();
    private HashSet<string> FeatureKeys() => (ActivePolicy?.FeatureMappings ?? new()).Select(f => f.FeatureName).ToHashSet();
    private HashSet<string> RuleKeys() => (ActivePolicy?.PolicyRules ?? new()).Select(r => r.RuleId).ToHashSet();
}
