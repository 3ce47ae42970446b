/*
 * Plain data-transfer classes that carry dashboard data (scans, compliance results, entitlements,
 * alerts, trends, hosts, middleware and notification settings) to and from JSON. Each class has
 * two constructors. A public parameterless one serves object initializers and setter-based
 * filling. A full one marked [JsonConstructor] is what System.Text.Json calls when reading. The
 * classes only copy values, except RecentScanDto.FromEntity, which flattens a core ScanSnapshot
 * entity. Several classes nest others as lists, so a whole compliance overview or dashboard stats
 * payload deserializes as one object tree.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaVan.Dashboard.Services;

// === API Models ===

public sealed class ScanSummaryDto
{
    /// <summary>
    /// Summary of one scan run. Status and Hash are kept as free text, and nothing in this class
    /// checks or computes them.
    /// </summary>
    public Guid Id { get; set; }
    public DateTime ScanDate { get; set; }
    /// <summary>
    /// String properties start as string.Empty, so an object built with the parameterless
    /// constructor never exposes null text. The string? members in later classes are the ones
    /// allowed to stay null.
    /// </summary>
    public string DatabaseName { get; set; } = string.Empty;
    public string HostName { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public int DurationMs { get; set; }
    public string Hash { get; set; } = string.Empty;

    /// <summary>
    /// Lets callers and serializers create an empty instance and fill it through the property
    /// setters.
    /// </summary>
    public ScanSummaryDto() { }

    /// <summary>
    /// System.Text.Json uses this constructor when deserializing. It binds each parameter to the
    /// property with the same name (compared without case) and so to that property's JSON member. A
    /// member missing from the JSON is passed as the parameter's default. The body then overwrites
    /// the initializer, so an absent string ends up null rather than empty.
    /// </summary>
    [JsonConstructor]
    public ScanSummaryDto(Guid id, DateTime scanDate, string databaseName, string hostName, string status, int durationMs, string hash)
    {
        // Every property is assigned from its parameter, so after this constructor none of the
        // initializer defaults survive.
        Id = id; ScanDate = scanDate; DatabaseName = databaseName; HostName = hostName;
        Status = status; DurationMs = durationMs; Hash = hash;
    }
}

/// <summary>
/// Fleet-wide compliance roll-up with the per-database rows nested in Databases. The totals arrive
/// precomputed and are not checked against the list, so TotalDatabases need not equal
/// Databases.Count. CompliantDatabases plus NonCompliantDatabases is not forced to equal the total
/// either.
/// </summary>
public sealed class ComplianceOverviewDto
{
    public int TotalDatabases { get; set; }
    public int CompliantDatabases { get; set; }
    public int NonCompliantDatabases { get; set; }
    /// <summary>
    /// Percentages and USD amounts use decimal, so base-10 values such as 87.5 or 1234.56
    /// round-trip through JSON without binary rounding.
    /// </summary>
    public decimal OverallCompliancePercent { get; set; }
    public decimal TotalExposureUSD { get; set; }
    /// <summary>
    /// The risk level is a plain string here, so any value the payload sends is accepted as is.
    /// </summary>
    public string HighestRisk { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list so callers can enumerate it without a null check. The JSON
    /// constructor replaces it with whatever list the payload supplies, or null if the member is
    /// absent.
    /// </summary>
    public List<DatabaseComplianceDto> Databases { get; set; } = new();
    public string Disclaimer { get; set; } = string.Empty;

    public ComplianceOverviewDto() { }

    [JsonConstructor]
    public ComplianceOverviewDto(int totalDatabases, int compliantDatabases, int nonCompliantDatabases,
        decimal overallCompliancePercent, decimal totalExposureUSD, string highestRisk,
        List<DatabaseComplianceDto> databases, string disclaimer)
    {
        TotalDatabases = totalDatabases; CompliantDatabases = compliantDatabases;
        NonCompliantDatabases = nonCompliantDatabases; OverallCompliancePercent = overallCompliancePercent;
        TotalExposureUSD = totalExposureUSD; HighestRisk = highestRisk;
        Databases = databases; Disclaimer = disclaimer;
    }
}

/// <summary>
/// One database's licensing position. The processor figures and exposure are carried as delivered:
/// ProcessorGap is not recomputed from ProcessorsRequired and ProcessorsOwned, and ExposureUSD is
/// not summed from OptionGaps.
/// </summary>
public sealed class DatabaseComplianceDto
{
    public Guid DatabaseId { get; set; }
    public string InstanceName { get; set; } = string.Empty;
    public string HostName { get; set; } = string.Empty;
    public string Edition { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public int EffectiveCores { get; set; }
    public decimal CoreFactor { get; set; }
    public int ProcessorsRequired { get; set; }
    public int ProcessorsOwned { get; set; }
    public int ProcessorGap { get; set; }
    public decimal ExposureUSD { get; set; }
    public decimal CompliancePercent { get; set; }
    public string RiskLevel { get; set; } = string.Empty;
    /// <summary>
    /// Flag carried per database; the same-named flag on HostDto is a separate value and the two
    /// are not linked here.
    /// </summary>
    public bool VmwareWarning { get; set; }
    /// <summary>
    /// Nested per-option rows; empty by default when the object is built in code.
    /// </summary>
    public List<OptionGapDto> OptionGaps { get; set; } = new();
    public DateTime LastScanDate { get; set; }

    public DatabaseComplianceDto() { }

    /// <summary>
    /// Takes sixteen parameters, one per property. Deserialization binds by name, so JSON member
    /// order is irrelevant, but code calling this constructor positionally must follow this exact
    /// parameter order.
    /// </summary>
    [JsonConstructor]
    public DatabaseComplianceDto(Guid databaseId, string instanceName, string hostName, string edition,
        string version, int effectiveCores, decimal coreFactor, int processorsRequired, int processorsOwned,
        int processorGap, decimal exposureUSD, decimal compliancePercent, string riskLevel,
        bool vmwareWarning, List<OptionGapDto> optionGaps, DateTime lastScanDate)
    {
        DatabaseId = databaseId; InstanceName = instanceName; HostName = hostName; Edition = edition;
        Version = version; EffectiveCores = effectiveCores; CoreFactor = coreFactor;
        ProcessorsRequired = processorsRequired; ProcessorsOwned = processorsOwned;
        ProcessorGap = processorGap; ExposureUSD = exposureUSD; CompliancePercent = compliancePercent;
        RiskLevel = riskLevel; VmwareWarning = vmwareWarning; OptionGaps = optionGaps;
        LastScanDate = lastScanDate;
    }
}

/// <summary>
/// One option flagged on a database. TotalExposure is a separate value from PricePerProcessor and
/// ProcessorsAffected; nothing here multiplies them, so the three are shown exactly as received.
/// </summary>
public sealed class OptionGapDto
{
    public string OptionName { get; set; } = string.Empty;
    public decimal PricePerProcessor { get; set; }
    public int ProcessorsAffected { get; set; }
    public decimal TotalExposure { get; set; }
    /// <summary>
    /// Free-text name of what caused the option to be flagged, carried without validation.
    /// </summary>
    public string TriggerFeature { get; set; } = string.Empty;

    public OptionGapDto() { }

    [JsonConstructor]
    public OptionGapDto(string optionName, decimal pricePerProcessor, int processorsAffected,
        decimal totalExposure, string triggerFeature)
    {
        OptionName = optionName; PricePerProcessor = pricePerProcessor;
        ProcessorsAffected = processorsAffected; TotalExposure = totalExposure;
        TriggerFeature = triggerFeature;
    }
}

/// <summary>
/// A recorded license entitlement. ContractNumber, SupportExpiry and UnitPrice are nullable, so an
/// omitted value stays null. It does not become an empty string, DateTime.MinValue or a zero price.
/// </summary>
public sealed class EntitlementDto
{
    public Guid Id { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string MetricType { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public string? ContractNumber { get; set; }
    public DateTime? SupportExpiry { get; set; }
    public decimal? UnitPrice { get; set; }

    public EntitlementDto() { }

    [JsonConstructor]
    public EntitlementDto(Guid id, string productName, string metricType, int quantity,
        string? contractNumber, DateTime? supportExpiry, decimal? unitPrice)
    {
        Id = id; ProductName = productName; MetricType = metricType; Quantity = quantity;
        ContractNumber = contractNumber; SupportExpiry = supportExpiry; UnitPrice = unitPrice;
    }
}

/// <summary>
/// Home-page statistics: totals, per-risk-level counts, recent scans and an exposure series. The
/// four counts are not checked to add up to TotalDatabases.
/// </summary>
public sealed class DashboardStatsDto
{
    public int TotalServers { get; set; }
    public int TotalDatabases { get; set; }
    public int TotalScans { get; set; }
    public decimal OverallCompliance { get; set; }
    public decimal TotalExposure { get; set; }
    public int CriticalCount { get; set; }
    public int HighCount { get; set; }
    public int MediumCount { get; set; }
    public int LowCount { get; set; }
    public string HighestRisk { get; set; } = string.Empty;
    public List<RecentScanDto> RecentScans { get; set; } = new();
    /// <summary>
    /// Time series for the exposure chart; points are kept in the order the payload lists them,
    /// with no sorting here.
    /// </summary>
    public List<ExposureTrendDto> ExposureTrend { get; set; } = new();
    public string Disclaimer { get; set; } = string.Empty;

    public DashboardStatsDto() { }

    /// <summary>
    /// The parameter order differs from the property order, with highestRisk before the four
    /// counts. Deserialization binds by name so this does not matter there, but positional calls
    /// must follow the parameter list.
    /// </summary>
    [JsonConstructor]
    public DashboardStatsDto(int totalServers, int totalDatabases, int totalScans,
        decimal overallCompliance, decimal totalExposure, string highestRisk,
        int criticalCount, int highCount, int mediumCount, int lowCount,
        List<RecentScanDto> recentScans, List<ExposureTrendDto> exposureTrend, string disclaimer)
    {
        TotalServers = totalServers; TotalDatabases = totalDatabases; TotalScans = totalScans;
        OverallCompliance = overallCompliance; TotalExposure = totalExposure;
        HighestRisk = highestRisk; CriticalCount = criticalCount; HighCount = highCount;
        MediumCount = mediumCount; LowCount = lowCount;
        RecentScans = recentScans; ExposureTrend = exposureTrend; Disclaimer = disclaimer;
    }
}

/// <summary>
/// One row of the recent-scans list, built either by the serializer or from a core entity through
/// FromEntity.
/// </summary>
public sealed class RecentScanDto
{
    public Guid Id { get; set; }
    public string DatabaseName { get; set; } = string.Empty;
    public string HostName { get; set; } = string.Empty;
    public DateTime ScanDate { get; set; }
    public string RiskLevel { get; set; } = string.Empty;
    public decimal ExposureUSD { get; set; }

    public RecentScanDto() { }

    [JsonConstructor]
    public RecentScanDto(Guid id, string databaseName, string hostName,
        DateTime scanDate, string riskLevel, decimal exposureUSD)
    {
        Id = id; DatabaseName = databaseName; HostName = hostName;
        ScanDate = scanDate; RiskLevel = riskLevel; ExposureUSD = exposureUSD;
    }

    /// <summary>
    /// Flattens a ScanSnapshot, tolerating missing navigation: a null DatabaseInstance or Host
    /// gives empty names, and a null ComplianceResult gives RiskLevel "Low" and ExposureUSD 0. For
    /// example, a snapshot with no compliance result maps to a row showing Low and 0, the same as a
    /// scan actually rated Low with no exposure. ScanDate is taken from ScanStartedAt, and the risk
    /// level is converted with ToString.
    /// </summary>
    public static RecentScanDto FromEntity(LordaVan.Core.Entities.ScanSnapshot s) => new(
        s.Id, s.DatabaseInstance?.InstanceName ?? string.Empty, s.DatabaseInstance?.Host?.Hostname ?? string.Empty,
        s.ScanStartedAt, s.ComplianceResult?.RiskLevel.ToString() ?? "Low", s.ComplianceResult?.TotalExposureUSD ?? 0);
}

/// <summary>
/// One point of the exposure series: a date with the total exposure and compliance percentage at
/// that date.
/// </summary>
public sealed class ExposureTrendDto
{
    public DateTime Date { get; set; }
    public decimal TotalExposure { get; set; }
    public decimal CompliancePercent { get; set; }

    public ExposureTrendDto() { }

    [JsonConstructor]
    public ExposureTrendDto(DateTime date, decimal totalExposure, decimal compliancePercent)
    {
        Date = date; TotalExposure = totalExposure; CompliancePercent = compliancePercent;
    }
}

// === Alert Models ===

public sealed class AlertDto
{
    /// <summary>
    /// A single alert. Type and Severity are free strings. The database link and the paired
    /// previous/current exposure and risk fields are nullable and stay null when the payload leaves
    /// them out.
    /// </summary>
    public Guid Id { get; set; }
    public string Type { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string? Details { get; set; }
    public bool IsRead { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid? DatabaseInstanceId { get; set; }
    public string? DatabaseName { get; set; }
    /// <summary>
    /// Before and after values travel side by side; no difference is computed here, so any delta
    /// shown has to be derived by the consumer.
    /// </summary>
    public decimal? PreviousExposure { get; set; }
    public decimal? CurrentExposure { get; set; }
    public string? PreviousRiskLevel { get; set; }
    public string? CurrentRiskLevel { get; set; }

    public AlertDto() { }

    [JsonConstructor]
    public AlertDto(Guid id, string type, string severity, string title, string message,
        string? details, bool isRead, DateTime createdAt, Guid? databaseInstanceId,
        string? databaseName, decimal? previousExposure, decimal? currentExposure,
        string? previousRiskLevel, string? currentRiskLevel)
    {
        Id = id; Type = type; Severity = severity; Title = title; Message = message;
        Details = details; IsRead = isRead; CreatedAt = createdAt;
        DatabaseInstanceId = databaseInstanceId; DatabaseName = databaseName;
        PreviousExposure = previousExposure; CurrentExposure = currentExposure;
        PreviousRiskLevel = previousRiskLevel; CurrentRiskLevel = currentRiskLevel;
    }
}

/// <summary>
/// Alert badge data. UnreadCount, CriticalCount and WarningCount are carried values and are not
/// recounted from RecentAlerts, which may hold only part of the alerts.
/// </summary>
public sealed class AlertSummaryDto
{
    public int UnreadCount { get; set; }
    public int CriticalCount { get; set; }
    public int WarningCount { get; set; }
    public List<AlertDto> RecentAlerts { get; set; } = new();

    public AlertSummaryDto() { }

    [JsonConstructor]
    public AlertSummaryDto(int unreadCount, int criticalCount, int warningCount, List<AlertDto> recentAlerts)
    {
        UnreadCount = unreadCount; CriticalCount = criticalCount;
        WarningCount = warningCount; RecentAlerts = recentAlerts;
    }
}

// === Analytics Models ===

public sealed class TrendDataDto
{
    /// <summary>
    /// One dated snapshot of fleet state for the analytics charts.
    /// </summary>
    public DateTime Date { get; set; }
    public int TotalServers { get; set; }
    public int TotalDatabases { get; set; }
    public int CompliantDatabases { get; set; }
    public int NonCompliantDatabases { get; set; }
    public decimal TotalExposureUSD { get; set; }
    /// <summary>
    /// Database and option exposure are carried beside TotalExposureUSD without being summed or
    /// checked against it.
    /// </summary>
    public decimal DatabaseExposureUSD { get; set; }
    public decimal OptionExposureUSD { get; set; }
    public decimal OverallCompliancePercent { get; set; }
    public string HighestRisk { get; set; } = string.Empty;
    public int CriticalCount { get; set; }
    public int HighCount { get; set; }
    public int MediumCount { get; set; }
    public int LowCount { get; set; }
    /// <summary>
    /// The deltas are nullable, so a point can carry no delta at all, which is distinct from a
    /// delta of 0.
    /// </summary>
    public decimal? ExposureDeltaUSD { get; set; }
    public decimal? ComplianceDelta { get; set; }

    public TrendDataDto() { }

    [JsonConstructor]
    public TrendDataDto(DateTime date, int totalServers, int totalDatabases,
        int compliantDatabases, int nonCompliantDatabases,
        decimal totalExposureUSD, decimal databaseExposureUSD, decimal optionExposureUSD,
        decimal overallCompliancePercent, string highestRisk,
        int criticalCount, int highCount, int mediumCount, int lowCount,
        decimal? exposureDeltaUSD, decimal? complianceDelta)
    {
        Date = date; TotalServers = totalServers; TotalDatabases = totalDatabases;
        CompliantDatabases = compliantDatabases; NonCompliantDatabases = nonCompliantDatabases;
        TotalExposureUSD = totalExposureUSD; DatabaseExposureUSD = databaseExposureUSD;
        OptionExposureUSD = optionExposureUSD; OverallCompliancePercent = overallCompliancePercent;
        HighestRisk = highestRisk; CriticalCount = criticalCount; HighCount = highCount;
        MediumCount = mediumCount; LowCount = lowCount;
        ExposureDeltaUSD = exposureDeltaUSD; ComplianceDelta = complianceDelta;
    }
}

/// <summary>
/// Trend view payload. The 30-day changes arrive as numbers, and TrendDirection is a plain string
/// that no code here derives from them.
/// </summary>
public sealed class TrendSummaryDto
{
    public List<TrendDataDto> DataPoints { get; set; } = new();
    public decimal CurrentExposure { get; set; }
    public decimal ExposureChange30Days { get; set; }
    public decimal ComplianceChange30Days { get; set; }
    public string TrendDirection { get; set; } = string.Empty;

    public TrendSummaryDto() { }

    [JsonConstructor]
    public TrendSummaryDto(List<TrendDataDto> dataPoints, decimal currentExposure,
        decimal exposureChange30Days, decimal complianceChange30Days, string trendDirection)
    {
        DataPoints = dataPoints; CurrentExposure = currentExposure;
        ExposureChange30Days = exposureChange30Days; ComplianceChange30Days = complianceChange30Days;
        TrendDirection = trendDirection;
    }
}

// ============================================================
// Servers + Middleware + Settings Models
// ============================================================

public sealed class HostDto
{
    /// <summary>
    /// Host row for the server list. DatabaseCount is a carried number; this class holds no
    /// database list to count.
    /// </summary>
    public Guid Id { get; set; }
    public string Hostname { get; set; } = string.Empty;
    public string? IpAddress { get; set; }
    public int PhysicalCores { get; set; }
    public int PhysicalSockets { get; set; }
    public bool IsVirtualized { get; set; }
    public string VirtTech { get; set; } = string.Empty;
    public string PartitionType { get; set; } = string.Empty;
    public bool VmwareWarning { get; set; }
    public int DatabaseCount { get; set; }
    public DateTime LastSeenAt { get; set; }

    public HostDto() { }

    [JsonConstructor]
    public HostDto(Guid id, string hostname, string? ipAddress,
        int physicalCores, int physicalSockets, bool isVirtualized,
        string virtTech, string partitionType, bool vmwareWarning,
        int databaseCount, DateTime lastSeenAt)
    {
        Id = id; Hostname = hostname; IpAddress = ipAddress;
        PhysicalCores = physicalCores; PhysicalSockets = physicalSockets;
        IsVirtualized = isVirtualized; VirtTech = virtTech; PartitionType = partitionType;
        VmwareWarning = vmwareWarning; DatabaseCount = databaseCount;
        LastSeenAt = lastSeenAt;
    }
}

/// <summary>
/// Detailed host view with its databases nested.
/// </summary>
public sealed class ServerDetailDto
{
    public Guid Id { get; set; }
    public string Hostname { get; set; } = string.Empty;
    public string? IpAddress { get; set; }
    public string? OperatingSystem { get; set; }
    public int PhysicalCores { get; set; }
    public int PhysicalSockets { get; set; }
    public string? ProcessorModel { get; set; }
    public decimal CoreFactor { get; set; }
    public bool IsVirtualized { get; set; }
    public string VirtTech { get; set; } = string.Empty;
    public string PartitionType { get; set; } = string.Empty;
    /// <summary>
    /// The VMware fields and HasHardAffinity are nullable. HasHardAffinity as bool? has three
    /// states: true, false, and null when the value is not reported.
    /// </summary>
    public string? VmwareClusterId { get; set; }
    public int? VmwareHostCores { get; set; }
    public bool? HasHardAffinity { get; set; }
    public string EnvironmentName { get; set; } = string.Empty;
    public string EnvironmentType { get; set; } = string.Empty;
    public List<ServerDatabaseDto> Databases { get; set; } = new();
    public DateTime LastSeenAt { get; set; }

    public ServerDetailDto() { }

    [JsonConstructor]
    public ServerDetailDto(Guid id, string hostname, string? ipAddress, string? operatingSystem,
        int physicalCores, int physicalSockets, string? processorModel,
        decimal coreFactor, bool isVirtualized, string virtTech, string partitionType,
        string? vmwareClusterId, int? vmwareHostCores, bool? hasHardAffinity,
        string environmentName, string environmentType,
        List<ServerDatabaseDto> databases, DateTime lastSeenAt)
    {
        Id = id; Hostname = hostname; IpAddress = ipAddress; OperatingSystem = operatingSystem;
        PhysicalCores = physicalCores; PhysicalSockets = physicalSockets;
        ProcessorModel = processorModel; CoreFactor = coreFactor;
        IsVirtualized = isVirtualized; VirtTech = virtTech; PartitionType = partitionType;
        VmwareClusterId = vmwareClusterId; VmwareHostCores = vmwareHostCores;
        HasHardAffinity = hasHardAffinity;
        EnvironmentName = environmentName; EnvironmentType = environmentType;
        Databases = databases; LastSeenAt = lastSeenAt;
    }
}

/// <summary>
/// Database row under a server. RiskLevel, ExposureUSD and LastScanDate are nullable, so a database
/// can appear without any scan result, unlike DatabaseComplianceDto where these are required
/// values.
/// </summary>
public sealed class ServerDatabaseDto
{
    public Guid Id { get; set; }
    public string InstanceName { get; set; } = string.Empty;
    public string Edition { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string? RiskLevel { get; set; }
    public decimal? ExposureUSD { get; set; }
    public DateTime? LastScanDate { get; set; }

    public ServerDatabaseDto() { }

    [JsonConstructor]
    public ServerDatabaseDto(Guid id, string instanceName, string edition, string version,
        string status, string? riskLevel, decimal? exposureUSD, DateTime? lastScanDate)
    {
        Id = id; InstanceName = instanceName; Edition = edition; Version = version;
        Status = status; RiskLevel = riskLevel; ExposureUSD = exposureUSD; LastScanDate = lastScanDate;
    }
}

/// <summary>
/// One discovered middleware installation. Port and EstimatedExposureUSD are nullable and stay null
/// when not supplied.
/// </summary>
public sealed class MiddlewareInstanceDto
{
    public Guid Id { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string HostName { get; set; } = string.Empty;
    public int? Port { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? LicenseType { get; set; }
    public decimal? EstimatedExposureUSD { get; set; }
    public DateTime DiscoveredAt { get; set; }
    public DateTime LastSeenAt { get; set; }

    public MiddlewareInstanceDto() { }

    [JsonConstructor]
    public MiddlewareInstanceDto(Guid id, string productName, string version, string hostName,
        int? port, string status, string? licenseType,
        decimal? estimatedExposureUSD, DateTime discoveredAt, DateTime lastSeenAt)
    {
        Id = id; ProductName = productName; Version = version; HostName = hostName;
        Port = port; Status = status; LicenseType = licenseType;
        EstimatedExposureUSD = estimatedExposureUSD; DiscoveredAt = discoveredAt;
        LastSeenAt = lastSeenAt;
    }
}

/// <summary>
/// Middleware roll-up. The per-product counts and TotalExposureUSD are not recomputed from
/// Instances, so they may disagree with the list if the payload does.
/// </summary>
public sealed class MiddlewareSummaryDto
{
    public int TotalInstances { get; set; }
    public int WebLogicCount { get; set; }
    public int FormsCount { get; set; }
    public int SoaCount { get; set; }
    public int OtherCount { get; set; }
    public decimal TotalExposureUSD { get; set; }
    public List<MiddlewareInstanceDto> Instances { get; set; } = new();

    public MiddlewareSummaryDto() { }

    [JsonConstructor]
    public MiddlewareSummaryDto(int totalInstances, int webLogicCount, int formsCount,
        int soaCount, int otherCount, decimal totalExposureUSD, List<MiddlewareInstanceDto> instances)
    {
        TotalInstances = totalInstances; WebLogicCount = webLogicCount;
        FormsCount = formsCount; SoaCount = soaCount; OtherCount = otherCount;
        TotalExposureUSD = totalExposureUSD; Instances = instances;
    }
}

/// <summary>
/// Notification configuration for one channel. The thresholds and switches are stored only; no
/// comparison or sending happens in this class.
/// </summary>
public sealed class NotificationSettingDto
{
    public Guid Id { get; set; }
    public string Channel { get; set; } = string.Empty;
    public bool Enabled { get; set; }
    public decimal ExposureThresholdUSD { get; set; }
    public int LicenseExpiryDaysWarning { get; set; }
    public bool NotifyOnRiskChange { get; set; }
    public bool NotifyOnNewFeature { get; set; }
    public bool NotifyOnScanFailure { get; set; }
    public bool NotifyOnNewDatabase { get; set; }
    /// <summary>
    /// All recipients share one string; any separator format inside it is left to whoever reads it.
    /// </summary>
    public string? EmailRecipients { get; set; }
    public string? SlackWebhookUrl { get; set; }
    public string? WebhookUrl { get; set; }

    public NotificationSettingDto() { }

    [JsonConstructor]
    public NotificationSettingDto(Guid id, string channel, bool enabled,
        decimal exposureThresholdUSD, int licenseExpiryDaysWarning,
        bool notifyOnRiskChange, bool notifyOnNewFeature, bool notifyOnScanFailure,
        bool notifyOnNewDatabase, string? emailRecipients, string? slackWebhookUrl, string? webhookUrl)
    {
        Id = id; Channel = channel; Enabled = enabled;
        ExposureThresholdUSD = exposureThresholdUSD;
        LicenseExpiryDaysWarning = licenseExpiryDaysWarning;
        NotifyOnRiskChange = notifyOnRiskChange;
        NotifyOnNewFeature = notifyOnNewFeature;
        NotifyOnScanFailure = notifyOnScanFailure;
        NotifyOnNewDatabase = notifyOnNewDatabase;
        EmailRecipients = emailRecipients;
        SlackWebhookUrl = slackWebhookUrl;
        WebhookUrl = webhookUrl;
    }
}
