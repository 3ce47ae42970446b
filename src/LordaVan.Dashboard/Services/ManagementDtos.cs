/*
 * Defines the JSON data-transfer shapes the dashboard exchanges for Java installations, audit
 * entries, recommendations, cloud instances, what-if scenarios, parsed LMS results and agent
 * fleets. No class holds logic, validation or shared state; each is a sealed bag of settable
 * properties. Each of the twelve classes has two ways in: a parameterless constructor for object
 * initializers, and a constructor marked [JsonConstructor] that System.Text.Json calls when
 * deserializing. The summary classes carry precomputed totals beside the full list of detail DTOs
 * they summarize, and those totals arrive exactly as sent.
 */
using System.Text.Json.Serialization;

namespace LordaVan.Dashboard.Services;

// ─── Java DTOs ────────────────────────────────────────────────────────────────────────

public sealed class JavaInstallationDto
{
    /// <summary>
    /// The empty constructor lets callers build an instance with an object initializer, leaving
    /// strings at string.Empty and value types at their defaults.
    /// </summary>
    public JavaInstallationDto() { }
    /// <summary>
    /// System.Text.Json picks this constructor because of the attribute and binds each JSON
    /// property to the parameter with the matching name. The match ignores case under the default
    /// web options, so hostName fills HostName.
    /// </summary>
    [JsonConstructor]
    public JavaInstallationDto(
        Guid id, string hostName, string javaVersion, string javaVendor,
        string distribution, bool isOracleJava, bool requiresLicense,
        int majorVersion, bool isLTS, string status,
        decimal? estimatedAnnualCostUSD, string? remediationAdvice,
        DateTime discoveredAt, DateTime lastSeenAt)
    {
        // The constructor assigns every parameter with no checks, so a null string in the JSON
        // overwrites the string.Empty default even though the property type is non-nullable.
        Id = id; HostName = hostName; JavaVersion = javaVersion; JavaVendor = javaVendor;
        Distribution = distribution; IsOracleJava = isOracleJava;
        RequiresLicense = requiresLicense; MajorVersion = majorVersion; IsLTS = isLTS;
        Status = status; EstimatedAnnualCostUSD = estimatedAnnualCostUSD;
        RemediationAdvice = remediationAdvice; DiscoveredAt = discoveredAt; LastSeenAt = lastSeenAt;
    }
    public Guid            Id { get; set; }
    public string          HostName { get; set; } = string.Empty;
    public string          JavaVersion { get; set; } = string.Empty;
    public string          JavaVendor { get; set; } = string.Empty;
    public string          Distribution { get; set; } = string.Empty;
    public bool            IsOracleJava { get; set; }
    public bool            RequiresLicense { get; set; }
    public int             MajorVersion { get; set; }
    public bool            IsLTS { get; set; }
    public string          Status { get; set; } = string.Empty;
    /// <summary>
    /// Nullable decimal, so a missing or null cost stays null rather than becoming zero. Consumers
    /// must handle null before adding these values up.
    /// </summary>
    public decimal?        EstimatedAnnualCostUSD { get; set; }
    public string?         RemediationAdvice { get; set; }
    public DateTime        DiscoveredAt { get; set; }
    public DateTime        LastSeenAt { get; set; }
}

/// <summary>
/// Pairs four counts and a cost total with the installation list. Nothing here derives
/// TotalInstallations from Installations.Count, so the two can differ if the sender's figures
/// differ.
/// </summary>
public sealed class JavaSummaryDto
{
    public JavaSummaryDto() { }
    /// <summary>
    /// When this constructor runs and "installations" is absent from the JSON, the parameter
    /// receives null. Because the assignment runs after the = new() initializer, the list then ends
    /// up null rather than empty.
    /// </summary>
    [JsonConstructor]
    public JavaSummaryDto(int totalInstallations, int oracleJavaCount,
        int requireLicenseCount, int freeDistributionCount, decimal estimatedAnnualCostUSD,
        List<JavaInstallationDto> installations)
    {
        TotalInstallations = totalInstallations; OracleJavaCount = oracleJavaCount;
        RequireLicenseCount = requireLicenseCount; FreeDistributionCount = freeDistributionCount;
        EstimatedAnnualCostUSD = estimatedAnnualCostUSD; Installations = installations;
    }
    public int                        TotalInstallations { get; set; }
    public int                        OracleJavaCount { get; set; }
    public int                        RequireLicenseCount { get; set; }
    public int                        FreeDistributionCount { get; set; }
    public decimal                    EstimatedAnnualCostUSD { get; set; }
    /// <summary>
    /// The empty-list default only holds on the parameterless path or when a setter is used. After
    /// JSON binding, the value is whatever the installations argument carried.
    /// </summary>
    public List<JavaInstallationDto>  Installations { get; set; } = new();
}

// ─── Audit DTOs ──────────────────────────────────────────────────────────────────────

public sealed class AuditLogEntryDto
{
    /// <summary>
    /// Audit entries are plain records with no behavior. CreatedAt is a DateTime whose Kind depends
    /// on how the JSON text encodes the offset.
    /// </summary>
    public AuditLogEntryDto() { }
    [JsonConstructor]
    public AuditLogEntryDto(Guid id, string action, string actor, string description,
        string? entityType, Guid? entityId, string? ipAddress, DateTime createdAt)
    {
        Id = id; Action = action; Actor = actor; Description = description;
        EntityType = entityType; EntityId = entityId; IpAddress = ipAddress; CreatedAt = createdAt;
    }
    public Guid    Id { get; set; }
    public string  Action { get; set; } = string.Empty;
    public string  Actor { get; set; } = string.Empty;
    public string  Description { get; set; } = string.Empty;
    /// <summary>
    /// EntityType and EntityId are both optional and independent. Nothing forces them to be set
    /// together, so either may be null while the other has a value.
    /// </summary>
    public string? EntityType { get; set; }
    /// <summary>
    /// Guid? lets an entry refer to no entity. Guid.Empty would still be a value, distinct from
    /// null.
    /// </summary>
    public Guid?   EntityId { get; set; }
    public string? IpAddress { get; set; }
    public DateTime CreatedAt { get; set; }
}

// ─── Recommendations DTOs ──────────────────────────────────────────────────────────

public sealed class RecommendationDto
{
    /// <summary>
    /// Combines estimate fields with lifecycle fields such as IsAccepted, IsDismissed, AcceptedAt
    /// and ImplementedAt. No rule here keeps those flags and timestamps consistent with each other.
    /// </summary>
    public RecommendationDto() { }
    [JsonConstructor]
    public RecommendationDto(Guid id, string type, string title, string description,
        decimal estimatedSavingsUSD, string priority, int effortDays,
        bool requiresDowntime, string? steps, string? prerequisites, string? riskNotes,
        bool isAccepted, bool isDismissed, DateTime? acceptedAt, string? acceptedBy,
        DateTime? implementedAt, decimal? actualSavingsUSD, DateTime createdAt)
    {
        Id = id; Type = type; Title = title; Description = description;
        EstimatedSavingsUSD = estimatedSavingsUSD; Priority = priority;
        EffortDays = effortDays; RequiresDowntime = requiresDowntime;
        Steps = steps; Prerequisites = prerequisites; RiskNotes = riskNotes;
        IsAccepted = isAccepted; IsDismissed = isDismissed;
        AcceptedAt = acceptedAt; AcceptedBy = acceptedBy;
        ImplementedAt = implementedAt; ActualSavingsUSD = actualSavingsUSD;
        CreatedAt = createdAt;
    }
    public Guid      Id { get; set; }
    public string    Type { get; set; } = string.Empty;
    public string    Title { get; set; } = string.Empty;
    public string    Description { get; set; } = string.Empty;
    public decimal   EstimatedSavingsUSD { get; set; }
    public string    Priority { get; set; } = string.Empty;
    public int       EffortDays { get; set; }
    public bool      RequiresDowntime { get; set; }
    /// <summary>
    /// Steps, Prerequisites and RiskNotes are free text that may be null. Any structure inside them
    /// is up to the producer.
    /// </summary>
    public string?   Steps { get; set; }
    public string?   Prerequisites { get; set; }
    public string?   RiskNotes { get; set; }
    /// <summary>
    /// IsAccepted and IsDismissed are separate booleans, so both can be true at once. Whoever reads
    /// them decides what that combination means.
    /// </summary>
    public bool      IsAccepted { get; set; }
    public bool      IsDismissed { get; set; }
    /// <summary>
    /// The nullable timestamps stay null until the matching event happened. EstimatedSavingsUSD is
    /// always present, while ActualSavingsUSD may be null.
    /// </summary>
    public DateTime? AcceptedAt { get; set; }
    public string?   AcceptedBy { get; set; }
    public DateTime? ImplementedAt { get; set; }
    public decimal?  ActualSavingsUSD { get; set; }
    public DateTime  CreatedAt { get; set; }
}

/// <summary>
/// Holds counts and savings totals for a list of recommendations. The totals are stored, not
/// recomputed; for example, a TotalCount of 3 with two items in the list is accepted as is.
/// </summary>
public sealed class RecommendationSummaryDto
{
    public RecommendationSummaryDto() { }
    [JsonConstructor]
    public RecommendationSummaryDto(int totalCount, decimal totalPotentialSavingsUSD,
        int acceptedCount, decimal acceptedSavingsUSD, List<RecommendationDto> recommendations)
    {
        // The same null-list rule applies to recommendations: if the JSON omits the list, this
        // assignment sets null over the empty default.
        TotalCount = totalCount; TotalPotentialSavingsUSD = totalPotentialSavingsUSD;
        AcceptedCount = acceptedCount; AcceptedSavingsUSD = acceptedSavingsUSD;
        Recommendations = recommendations;
    }
    public int                    TotalCount { get; set; }
    public decimal                TotalPotentialSavingsUSD { get; set; }
    public int                    AcceptedCount { get; set; }
    public decimal                AcceptedSavingsUSD { get; set; }
    public List<RecommendationDto> Recommendations { get; set; } = new();
}

// ─── Cloud DTOs ─────────────────────────────────────────────────────────────────────

public sealed class CloudInstanceDto
{
    /// <summary>
    /// Describes one cloud database instance, with sizes as ints and costs as decimals.
    /// CloudAccountId and BYOLSavingsUSD are the only nullable members.
    /// </summary>
    public CloudInstanceDto() { }
    [JsonConstructor]
    public CloudInstanceDto(Guid id, string provider, string region, string cloudInstanceId,
        string? cloudAccountId, string instanceName, string instanceClass, int vCPUs, int memoryGB,
        string edition, string version, string licenseModel, int oracleProcessorsRequired,
        decimal estimatedMonthlyCloudCostUSD, decimal? bYOLSavingsUSD, bool multiAZ, bool isReadReplica,
        string status, DateTime lastSyncAt)
    {
        Id = id; Provider = provider; Region = region; CloudInstanceId = cloudInstanceId;
        CloudAccountId = cloudAccountId; InstanceName = instanceName; InstanceClass = instanceClass;
        // The parameter vCPUs binds to the property VCPUs only because matching ignores case.
        // Renaming either side so the letters differ would leave the property at zero after
        // deserialization.
        VCPUs = vCPUs; MemoryGB = memoryGB; Edition = edition; Version = version;
        LicenseModel = licenseModel; OracleProcessorsRequired = oracleProcessorsRequired;
        // The parameter bYOLSavingsUSD relies on the same case-insensitive matching to reach
        // BYOLSavingsUSD.
        EstimatedMonthlyCloudCostUSD = estimatedMonthlyCloudCostUSD; BYOLSavingsUSD = bYOLSavingsUSD;
        MultiAZ = multiAZ; IsReadReplica = isReadReplica; Status = status; LastSyncAt = lastSyncAt;
    }
    public Guid    Id { get; set; }
    public string  Provider { get; set; } = string.Empty;
    public string  Region { get; set; } = string.Empty;
    public string  CloudInstanceId { get; set; } = string.Empty;
    public string? CloudAccountId { get; set; }
    public string  InstanceName { get; set; } = string.Empty;
    public string  InstanceClass { get; set; } = string.Empty;
    public int     VCPUs { get; set; }
    public int     MemoryGB { get; set; }
    public string  Edition { get; set; } = string.Empty;
    public string  Version { get; set; } = string.Empty;
    public string  LicenseModel { get; set; } = string.Empty;
    public int     OracleProcessorsRequired { get; set; }
    public decimal EstimatedMonthlyCloudCostUSD { get; set; }
    /// <summary>
    /// Null here means no figure was supplied. The summary's TotalBYOLSavingsUSD, by contrast, is a
    /// non-nullable decimal.
    /// </summary>
    public decimal? BYOLSavingsUSD { get; set; }
    public bool    MultiAZ { get; set; }
    public bool    IsReadReplica { get; set; }
    public string  Status { get; set; } = string.Empty;
    public DateTime LastSyncAt { get; set; }
}

/// <summary>
/// Carries fleet-wide cloud totals plus a per-provider count map and the instance list. The sum of
/// the ByProvider values is not checked against TotalInstances.
/// </summary>
public sealed class CloudSummaryDto
{
    public CloudSummaryDto() { }
    [JsonConstructor]
    public CloudSummaryDto(int totalInstances, Dictionary<string, int> byProvider,
        int totalVCPUs, int totalProcessorsRequired, decimal totalMonthlyCloudCostUSD,
        decimal totalBYOLSavingsUSD, int licenseIncludedCount, int bYOLCount,
        int multiAZCount, List<CloudInstanceDto> instances)
    {
        TotalInstances = totalInstances; ByProvider = byProvider; TotalVCPUs = totalVCPUs;
        TotalProcessorsRequired = totalProcessorsRequired;
        TotalMonthlyCloudCostUSD = totalMonthlyCloudCostUSD;
        TotalBYOLSavingsUSD = totalBYOLSavingsUSD;
        LicenseIncludedCount = licenseIncludedCount; BYOLCount = bYOLCount;
        MultiAZCount = multiAZCount; Instances = instances;
    }
    public int                    TotalInstances { get; set; }
    /// <summary>
    /// The dictionary keys come straight from the JSON object's property names, so provider names
    /// keep whatever casing the sender used.
    /// </summary>
    public Dictionary<string,int> ByProvider { get; set; } = new();
    public int                    TotalVCPUs { get; set; }
    public int                    TotalProcessorsRequired { get; set; }
    public decimal                TotalMonthlyCloudCostUSD { get; set; }
    public decimal                TotalBYOLSavingsUSD { get; set; }
    public int                    LicenseIncludedCount { get; set; }
    public int                    BYOLCount { get; set; }
    public int                    MultiAZCount { get; set; }
    public List<CloudInstanceDto> Instances { get; set; } = new();
}

// ─── What-If DTOs ───────────────────────────────────────────────────────────────────

public sealed class WhatIfScenarioDto
{
    /// <summary>
    /// A scenario's results are all nullable decimals, alongside an IsCalculated flag and a
    /// CalculatedAt timestamp. Nothing here stops IsCalculated from being false while the result
    /// fields hold values.
    /// </summary>
    public WhatIfScenarioDto() { }
    [JsonConstructor]
    public WhatIfScenarioDto(Guid id, string name, string? description, string createdBy,
        string actionsJson, decimal? currentExposureUSD, decimal? projectedExposureUSD,
        decimal? savingsUSD, decimal? currentCompliancePercent, decimal? projectedCompliancePercent,
        bool isCalculated, DateTime? calculatedAt, DateTime createdAt)
    {
        Id = id; Name = name; Description = description; CreatedBy = createdBy;
        ActionsJson = actionsJson; CurrentExposureUSD = currentExposureUSD;
        ProjectedExposureUSD = projectedExposureUSD; SavingsUSD = savingsUSD;
        CurrentCompliancePercent = currentCompliancePercent;
        ProjectedCompliancePercent = projectedCompliancePercent;
        IsCalculated = isCalculated; CalculatedAt = calculatedAt; CreatedAt = createdAt;
    }
    public Guid     Id { get; set; }
    public string   Name { get; set; } = string.Empty;
    public string?  Description { get; set; }
    public string   CreatedBy { get; set; } = string.Empty;
    /// <summary>
    /// ActionsJson holds a JSON document as a raw string. It is not parsed here, so its contents
    /// reach the client as text that must be deserialized separately.
    /// </summary>
    public string   ActionsJson { get; set; } = string.Empty;
    /// <summary>
    /// Exposure, savings and compliance percentages may each be null independently. SavingsUSD is
    /// carried as its own value, not computed as current minus projected.
    /// </summary>
    public decimal? CurrentExposureUSD { get; set; }
    public decimal? ProjectedExposureUSD { get; set; }
    public decimal? SavingsUSD { get; set; }
    public decimal? CurrentCompliancePercent { get; set; }
    public decimal? ProjectedCompliancePercent { get; set; }
    public bool     IsCalculated { get; set; }
    public DateTime? CalculatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}

// ─── LMS Parser DTOs ────────────────────────────────────────────────────────────────

public sealed class LmsParseResultDto
{
    /// <summary>
    /// Holds the outcome of parsing one LMS input: host facts, CPU counts, detected features,
    /// required options and three exposure totals. Host name, platform and version are nullable
    /// because the input may lack them.
    /// </summary>
    public LmsParseResultDto() { }
    [JsonConstructor]
    public LmsParseResultDto(string? hostname, string? platform, string? oracleVersion, string edition,
        int physicalCores, int physicalSockets, int logicalCpus, int processorsRequired,
        List<DetectedFeatureDto> detectedFeatures, List<RequiredOptionDto> requiredOptions,
        List<string> installedOptions, List<string> installedComponents,
        decimal databaseExposureUSD, decimal optionExposureUSD, decimal estimatedExposureUSD)
    {
        Hostname = hostname; Platform = platform; OracleVersion = oracleVersion; Edition = edition;
        PhysicalCores = physicalCores; PhysicalSockets = physicalSockets; LogicalCpus = logicalCpus;
        ProcessorsRequired = processorsRequired; DetectedFeatures = detectedFeatures;
        RequiredOptions = requiredOptions; InstalledOptions = installedOptions;
        InstalledComponents = installedComponents; DatabaseExposureUSD = databaseExposureUSD;
        OptionExposureUSD = optionExposureUSD; EstimatedExposureUSD = estimatedExposureUSD;
    }
    /// <summary>
    /// Hostname, Platform and OracleVersion are nullable, while Edition defaults to string.Empty. A
    /// missing edition therefore reads as empty on the parameterless path but as null after JSON
    /// binding.
    /// </summary>
    public string?              Hostname { get; set; }
    public string?              Platform { get; set; }
    public string?              OracleVersion { get; set; }
    public string               Edition { get; set; } = string.Empty;
    public int                  PhysicalCores { get; set; }
    public int                  PhysicalSockets { get; set; }
    public int                  LogicalCpus { get; set; }
    public int                  ProcessorsRequired { get; set; }
    /// <summary>
    /// All four lists follow the null-on-missing rule of the JSON constructor. Callers iterating
    /// them after deserialization should guard against null.
    /// </summary>
    public List<DetectedFeatureDto> DetectedFeatures { get; set; } = new();
    public List<RequiredOptionDto>  RequiredOptions  { get; set; } = new();
    public List<string>         InstalledOptions   { get; set; } = new();
    public List<string>         InstalledComponents { get; set; } = new();
    public decimal              DatabaseExposureUSD { get; set; }
    public decimal              OptionExposureUSD { get; set; }
    public decimal              EstimatedExposureUSD { get; set; }
}

/// <summary>
/// One feature row: a name, a used flag and a count.
/// </summary>
public sealed class DetectedFeatureDto
{
    public DetectedFeatureDto() { }
    [JsonConstructor]
    public DetectedFeatureDto(string name, bool isUsed, string usageCount)
    {
        Name = name; IsUsed = isUsed; UsageCount = usageCount;
    }
    public string Name { get; set; } = string.Empty;
    public bool   IsUsed { get; set; }
    /// <summary>
    /// UsageCount is a string, not a number, so it reaches the client as sent, with no numeric
    /// parsing or range check.
    /// </summary>
    public string UsageCount { get; set; } = string.Empty;
}

/// <summary>
/// One option that carries a cost, with the features that triggered it.
/// </summary>
public sealed class RequiredOptionDto
{
    public RequiredOptionDto() { }
    [JsonConstructor]
    public RequiredOptionDto(string optionName, decimal pricePerProcessor,
        List<string> triggerFeatures, decimal totalCostUSD)
    {
        OptionName = optionName; PricePerProcessor = pricePerProcessor;
        TriggerFeatures = triggerFeatures; TotalCostUSD = totalCostUSD;
    }
    public string       OptionName { get; set; } = string.Empty;
    /// <summary>
    /// PricePerProcessor and TotalCostUSD are both stored. TotalCostUSD is not derived here from
    /// the price and any processor count, so a price of 100 with a total of 0 is kept as given.
    /// </summary>
    public decimal      PricePerProcessor { get; set; }
    public List<string> TriggerFeatures { get; set; } = new();
    public decimal      TotalCostUSD { get; set; }
}

// ─── Agent DTOs ─────────────────────────────────────────────────────────────────────

public sealed class AgentFleetSummaryDto
{
    /// <summary>
    /// Agent health counts and a database total, plus an untyped list of agents. The counts are not
    /// checked against Agents.Count.
    /// </summary>
    public AgentFleetSummaryDto() { }
    [JsonConstructor]
    public AgentFleetSummaryDto(int totalAgents, int healthyCount, int degradedCount,
        int offlineCount, int totalDatabasesMonitored, List<object> agents)
    {
        TotalAgents = totalAgents; HealthyCount = healthyCount; DegradedCount = degradedCount;
        OfflineCount = offlineCount; TotalDatabasesMonitored = totalDatabasesMonitored; Agents = agents;
    }
    public int         TotalAgents { get; set; }
    public int         HealthyCount { get; set; }
    public int         DegradedCount { get; set; }
    public int         OfflineCount { get; set; }
    public int         TotalDatabasesMonitored { get; set; }
    /// <summary>
    /// Elements are typed as object, so System.Text.Json deserializes each agent as a JsonElement
    /// rather than a concrete class, and callers must read its fields through that API.
    /// </summary>
    public List<object> Agents { get; set; } = new();
}
