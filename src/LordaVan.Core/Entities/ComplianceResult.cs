using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// Licensing compliance calculation for a single scan snapshot.
/// </summary>
public class ComplianceResult : BaseEntity
{
    /// <summary>Scan snapshot this result was calculated from</summary>
    public Guid SnapshotId { get; set; }

    /// <summary>Database instance this result applies to</summary>
    public Guid DatabaseInstanceId { get; set; }

    /// <summary>When the calculation was performed</summary>
    public DateTime CalculatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>Version of the compliance engine that produced this result</summary>
    public string EngineVersion { get; set; } = "1.0.0";

    /// <summary>License metric used for the calculation</summary>
    public LicenseMetricType LicenseModel { get; set; }

    /// <summary>Physical cores on the host</summary>
    public int PhysicalCores { get; set; }

    /// <summary>Cores that must be licensed</summary>
    public int EffectiveCores { get; set; }

    /// <summary>Core factor applied</summary>
    public decimal CoreFactor { get; set; }

    /// <summary>Processor licenses required</summary>
    public decimal ProcessorsRequired { get; set; }

    /// <summary>Processor licenses owned</summary>
    public int ProcessorsOwned { get; set; }

    /// <summary>Processor license shortfall</summary>
    public int ProcessorGap { get; set; }

    /// <summary>JSON array of options that require a license</summary>
    public string OptionsRequiredJson { get; set; } = "[]";

    /// <summary>JSON array of unlicensed options</summary>
    public string OptionGapsJson { get; set; } = "[]";

    /// <summary>Total exposure (USD)</summary>
    public decimal TotalExposureUSD { get; set; }

    /// <summary>Database license exposure (USD)</summary>
    public decimal DatabaseExposureUSD { get; set; }

    /// <summary>Option license exposure (USD)</summary>
    public decimal OptionExposureUSD { get; set; }

    /// <summary>Compliance percentage</summary>
    public decimal CompliancePercent { get; set; }

    /// <summary>Calculated risk level</summary>
    public RiskLevel RiskLevel { get; set; }

    /// <summary>Whether a VMware licensing warning applies</summary>
    public bool VmwareWarning { get; set; }

    /// <summary>Disclaimer shown with the result</summary>
    public string Disclaimer { get; set; } = "Informational estimate only. Not affiliated with Oracle Corporation.";

    /// <summary>Human-readable explanation of the calculation</summary>
    public string ExplanationText { get; set; } = "";

    // Navigation properties
    public ScanSnapshot? Snapshot { get; set; }
    /// <summary>
    /// Navigation for DatabaseInstanceId. Clone passes this same object on rather than copying it.
    /// </summary>
    public OracleDatabaseInstance? DatabaseInstance { get; set; }

    /// <summary>
    /// Shallow copy that keeps the same Id, so the copy and the source represent the same row, not
    /// a new one.
    /// </summary>
    public ComplianceResult Clone()
    {
        // Disclaimer, CreatedAt, UpdatedAt and Snapshot are not copied. Disclaimer falls back to
        // its default text, both timestamps take the current UTC time, and Snapshot is null.
        // DatabaseInstance is the same reference, so edits to it show through both objects. The
        // string fields are copied by reference, which is enough because strings are immutable.
        return new ComplianceResult
        {
            Id = Id,
            SnapshotId = SnapshotId,
            DatabaseInstanceId = DatabaseInstanceId,
            CalculatedAt = CalculatedAt,
            EngineVersion = EngineVersion,
            LicenseModel = LicenseModel,
            PhysicalCores = PhysicalCores,
            EffectiveCores = EffectiveCores,
            CoreFactor = CoreFactor,
            ProcessorsRequired = ProcessorsRequired,
            ProcessorsOwned = ProcessorsOwned,
            ProcessorGap = ProcessorGap,
            OptionsRequiredJson = OptionsRequiredJson,
            OptionGapsJson = OptionGapsJson,
            TotalExposureUSD = TotalExposureUSD,
            DatabaseExposureUSD = DatabaseExposureUSD,
            OptionExposureUSD = OptionExposureUSD,
            CompliancePercent = CompliancePercent,
            RiskLevel = RiskLevel,
            VmwareWarning = VmwareWarning,
            ExplanationText = ExplanationText,
            DatabaseInstance = DatabaseInstance
        };
    }
}
