/*
 * Describes one scan result as a tree of plain classes: the payload holds the agent version,
 * timestamp and hash alongside a host, a database and lists of features and options. Each class
 * has a parameterless constructor for code that sets properties afterwards, and a
 * JsonConstructor-marked one that System.Text.Json calls with values matched by parameter name.
 */
using System.Text.Json.Serialization;

namespace LordaVan.Core.ValueObjects;

public sealed class ScanPayload
{
    public string AgentVersion { get; set; } = "";
    public DateTime ScanTimestamp { get; set; }
    /// <summary>
    /// Host and Database start as new empty objects rather than null when the parameterless
    /// constructor is used.
    /// </summary>
    public HostInfo Host { get; set; } = new();
    public DatabaseInfo Database { get; set; } = new();
    public List<FeatureInfo> Features { get; set; } = [];
    public List<OptionInfo> Options { get; set; } = [];
    public string SnapshotHash { get; set; } = "";

    public ScanPayload() { }

    /// <summary>
    /// When the JSON omits a field, System.Text.Json passes the parameter's default, so a missing
    /// features or options array yields a null list here rather than the empty list the
    /// initializers give.
    /// </summary>
    [JsonConstructor]
    public ScanPayload(string agentVersion, DateTime scanTimestamp, HostInfo host, DatabaseInfo database, List<FeatureInfo> features, List<OptionInfo> options, string snapshotHash)
    {
        AgentVersion = agentVersion;
        ScanTimestamp = scanTimestamp;
        Host = host;
        Database = database;
        Features = features;
        Options = options;
        SnapshotHash = snapshotHash;
    }
}

public sealed class HostInfo
{
    public string Hostname { get; set; } = "";
    public int Cores { get; set; }
    public int Sockets { get; set; }
    /// <summary>
    /// ProcessorModel and VirtTech have no initializer, so they stay null after the parameterless
    /// constructor until assigned.
    /// </summary>
    public string ProcessorModel { get; set; }
    public bool IsVirtualized { get; set; }
    public string VirtTech { get; set; }
    /// <summary>
    /// Nullable, so a missing VMware host core count stays distinct from zero.
    /// </summary>
    public int? VmwareHostCores { get; set; }
    public string? VmwareClusterId { get; set; }

    public HostInfo() { }

    [JsonConstructor]
    public HostInfo(string hostname, int cores, int sockets, string processorModel, bool isVirtualized, string virtTech, int? vmwareHostCores, string? vmwareClusterId)
    {
        Hostname = hostname;
        Cores = cores;
        Sockets = sockets;
        ProcessorModel = processorModel;
        IsVirtualized = isVirtualized;
        VirtTech = virtTech;
        VmwareHostCores = vmwareHostCores;
        VmwareClusterId = vmwareClusterId;
    }
}

public sealed class DatabaseInfo
{
    public string InstanceName { get; set; } = "";
    public string Edition { get; set; } = "";
    public string Version { get; set; } = "";
    public bool IsRAC { get; set; }
    public bool IsDataGuard { get; set; }
    /// <summary>
    /// This property has no initializer either, so it is null after the parameterless constructor.
    /// </summary>
    public string DataGuardRole { get; set; }

    public DatabaseInfo() { }

    [JsonConstructor]
    public DatabaseInfo(string instanceName, string edition, string version, bool isRAC, bool isDataGuard, string dataGuardRole)
    {
        InstanceName = instanceName;
        Edition = edition;
        Version = version;
        IsRAC = isRAC;
        IsDataGuard = isDataGuard;
        DataGuardRole = dataGuardRole;
    }
}

/// <summary>
/// One feature's usage record: a name, a usage count, a current-use flag and optional first and
/// last usage times.
/// </summary>
public sealed class FeatureInfo
{
    public string Name { get; set; } = "";
    public long Usages { get; set; }
    public bool CurrentlyUsed { get; set; }
    public DateTime? FirstUsage { get; set; }
    public DateTime? LastUsage { get; set; }

    public FeatureInfo() { }

    [JsonConstructor]
    public FeatureInfo(string name, long usages, bool currentlyUsed, DateTime? firstUsage, DateTime? lastUsage)
    {
        Name = name;
        Usages = usages;
        CurrentlyUsed = currentlyUsed;
        FirstUsage = firstUsage;
        LastUsage = lastUsage;
    }
}

/// <summary>
/// Name plus an on/off flag for one option in the scan.
/// </summary>
public sealed class OptionInfo
{
    public string Name { get; set; } = "";
    public bool Enabled { get; set; }

    public OptionInfo() { }

    [JsonConstructor]
    public OptionInfo(string name, bool enabled)
    {
        Name = name;
        Enabled = enabled;
    }
}
