/*
 * Data model for a .oraPolicy JSON document that updates the app's Oracle licensing knowledge. A
 * top-level file carries version metadata, a change log, three entry lists and a signature string:
 * core factors, feature-to-license mappings and general rules. A separate flat record type
 * describes a policy once it has been applied. Each JSON-bound property is tied to a camelCase key
 * through JsonPropertyName, so renaming a C# property does not change the file format.
 * Non-nullable strings default to empty and lists to new instances, so keys missing from the JSON
 * leave those values empty rather than null.
 */
namespace LordaVan.Core.Policy;

using System.Text.Json.Serialization;

/// <summary>
/// .oraPolicy 파일의 JSON 모델.
/// 외부 전달을 통해 Oracle 라이선스 인식 지식을 갱신합니다.
/// </summary>
public class OraPolicyFile
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = "";

    [JsonPropertyName("released")]
    public string Released { get; set; } = "";

    /// <summary>
    /// Unlike the other string fields, this one falls back to "1.0.0" when the key is absent rather
    /// than to an empty string.
    /// </summary>
    [JsonPropertyName("minAppVersion")]
    public string MinAppVersion { get; set; } = "1.0.0";

    [JsonPropertyName("description")]
    public string Description { get; set; } = "";

    [JsonPropertyName("changeLog")]
    public List<string> ChangeLog { get; set; } = new();

    [JsonPropertyName("coreFactors")]
    public List<PolicyCoreFactorEntry> CoreFactors { get; set; } = new();

    [JsonPropertyName("featureMappings")]
    public List<PolicyFeatureMapping> FeatureMappings { get; set; } = new();

    [JsonPropertyName("policyRules")]
    public List<PolicyRuleEntry> PolicyRules { get; set; } = new();

    /// <summary>
    /// Kept as the raw string read from the JSON; nothing in this model checks it.
    /// </summary>
    [JsonPropertyName("signature")]
    public string Signature { get; set; } = "";
}

/// <summary>
/// 코어 팩터 정책 엔트리 — 제조사/패밀리별 코어 팩터 갱신.
/// </summary>
public class PolicyCoreFactorEntry
{
    [JsonPropertyName("vendor")]
    public string Vendor { get; set; } = "";

    [JsonPropertyName("processorFamily")]
    public string ProcessorFamily { get; set; } = "";

    [JsonPropertyName("processorModel")]
    public string ProcessorModel { get; set; } = "";

    /// <summary>
    /// A plain double with no initializer, so an entry whose key is missing ends up with a core
    /// factor of 0.
    /// </summary>
    [JsonPropertyName("coreFactor")]
    public double CoreFactor { get; set; }

    /// <summary>
    /// Nullable and left unparsed, so a missing key gives null and any date format passes through
    /// as text.
    /// </summary>
    [JsonPropertyName("effectiveDate")]
    public string? EffectiveDate { get; set; }
}

/// <summary>
/// 기능-라이선스 매핑 정책 — Option Part 변경 시 연동.
/// </summary>
public class PolicyFeatureMapping
{
    [JsonPropertyName("featureName")]
    public string FeatureName { get; set; } = "";

    [JsonPropertyName("aliases")]
    public List<string> Aliases { get; set; } = new();

    [JsonPropertyName("requiredLicense")]
    public string RequiredLicense { get; set; } = "";

    [JsonPropertyName("minimumEdition")]
    public string MinimumEdition { get; set; } = "";

    [JsonPropertyName("licenseMetric")]
    public string LicenseMetric { get; set; } = "";

    [JsonPropertyName("requiresOptionPack")]
    public bool RequiresOptionPack { get; set; }

    [JsonPropertyName("optionPackName")]
    public string? OptionPackName { get; set; }

    /// <summary>
    /// Decimal keeps price values exact; an absent key yields 0.
    /// </summary>
    [JsonPropertyName("listPricePerProc")]
    public decimal ListPricePerProc { get; set; }
}

/// <summary>
/// 일반 정책 규칙 엔트리 — 감지 로직, 분석 파라미터 등.
/// </summary>
public class PolicyRuleEntry
{
    [JsonPropertyName("ruleId")]
    public string RuleId { get; set; } = "";

    [JsonPropertyName("description")]
    public string Description { get; set; } = "";

    [JsonPropertyName("category")]
    public string Category { get; set; } = "";

    /// <summary>
    /// Held as a string whatever the rule's category, so numeric or boolean parameters must be
    /// parsed by the reader.
    /// </summary>
    [JsonPropertyName("value")]
    public string Value { get; set; } = "";

    [JsonPropertyName("reference")]
    public string? Reference { get; set; }
}

/// <summary>
/// 적용된 정책 기록.
/// </summary>
public class AppliedPolicyRecord
{
    /// <summary>
    /// These properties have no JsonPropertyName attributes, so any JSON written from this record
    /// uses the C# names; the three counts store sizes only, not the applied entries.
    /// </summary>
    public int Id { get; set; }
    public string Version { get; set; } = "";
    public string Released { get; set; } = "";
    public string Description { get; set; } = "";
    public DateTime AppliedAt { get; set; }
    public int CoreFactorCount { get; set; }
    public int FeatureMappingCount { get; set; }
    public int PolicyRuleCount { get; set; }
    public string FileName { get; set; } = "";
}
