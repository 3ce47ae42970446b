/*
 * Enumerations shared across the core, engine and dashboard. Values take their default numbers
 * from declaration order, starting at zero, and no member sets an explicit number. So reordering
 * members changes comparisons and any stored numeric values. Order matters wherever callers
 * compare or take a maximum, as the RiskLevel note says. Some text is mapped back to members by
 * name, as Servers does with Enum.Parse<RiskLevel>, so renaming a member breaks those lookups.
 */
namespace LordaVan.Core.Enums;

public enum AgentHealthStatus { Healthy }

public enum AuditAction { EngineMatrixAnalysed, ExportCreated, EntitlementImported }

public enum CloudProvider { AWS, Azure, GCP, OCI }

public enum OracleEdition { EnterpriseEdition, StandardEdition2, StandardEdition, PersonalEdition, Express }

public enum CloudLicenseModel { LicenseIncluded, BYOL, PayG }

public enum AlertType
{
    CriticalExposure, UnlicensedFeature, VmwareTrap, NewComplianceGap,
    RiskLevelChanged, NewUnlicensedFeature, ExposureThresholdExceeded, VmwareComplianceRisk,
    NewDatabaseDiscovered, ScanFailed, ComplianceImproved, LicenseExpiringSoon
}

/// <summary>
/// Declared from least to most severe, so a numeric comparison ranks Critical highest and Info
/// lowest.
/// </summary>
public enum AlertSeverity { Info, Low, Warning, High, Error, Critical }

public enum LicenseMetricType { ProcessorBased, NamedUserPlus }

/// <summary>Ordered: callers take Max() for the highest risk.</summary>
public enum RiskLevel { Low, Medium, High, Critical }

public enum OptionLicenseType { Option, Pack }

public enum VirtualizationTech { None, VMware }

public enum PartitionType { None, Hard, Soft }

public enum EnvironmentType { Production }

public enum JavaDistribution { OracleJDK, OpenJDK }

public enum JavaInstallationStatus { Detected, Active }

public enum RecommendationType
{
    EEtoSE2, VMwareRepartition, Decommission, ReturnCALs, OracleJdkRemoval,
    Consolidate, PrunNonProd, PrunStoppedMiddleware, MiddlewareAudit
}

public enum MiddlewareProduct
{
    Unknown, WebLogic, OracleFormsServer, OracleReportsServer, SOASuite, ServiceBus, OracleHTTPServer, Coherence, ODI
}

public enum MiddlewareStatus { Unknown, Running, Stopped }

public enum NotificationChannel { InApp, Email, Slack, Webhook }

public enum DataGuardRole { Primary, Standby }

public enum InstanceStatus { Running }

public enum PlanType { Enterprise }

public enum ScanStatus { Completed, Failed }
