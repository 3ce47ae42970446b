using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

public class DiscoveredHost : BaseEntity
{
    public Guid EnvironmentId { get; set; }
    public string Hostname { get; set; } = string.Empty;
    public string? IpAddress { get; set; }
    public string? OperatingSystem { get; set; }

    /// <summary>Virtualization detection</summary>
    public bool IsVirtualized { get; set; }
    public VirtualizationTech VirtTech { get; set; }
    public PartitionType PartitionType { get; set; }

    /// <summary>VMware-specific</summary>
    public string? VmwareClusterId { get; set; }          // Cluster identifier (e.g., vcenter.server/cluster-name)
    public int? VmwareHostCores { get; set; }             // Hard-partitioned cores (from affinity/anti-affinity rules)
    public string? HostAffinityRules { get; set; }        // Raw JSON: VMware host group → VM affinity rules (display only)
    public bool HasHardAffinity { get; set; }               // VM has hard anti-affinity → behaves like hard partitioning

    /// <summary>Physical cores on this host (or pool if VMware hard-partitioned)</summary>
    public int PhysicalCores { get; set; }

    /// <summary>CPU sockets</summary>
    public int PhysicalSockets { get; set; }

    /// <summary>CPU model/processor (e.g., "Intel Xeon Gold 6330")</summary>
    public string? ProcessorModel { get; set; }

    /// <summary>RAM total in GB</summary>
    public int? TotalMemoryGB { get; set; }

    /// <summary>Whether this host is part of a cluster</summary>
    public bool IsClusterNode { get; set; }
    public string? ClusterName { get; set; }

    /// <summary>Core Factor for this host's hardware (default 0.5)</summary>
    public decimal CoreFactor { get; set; } = 0.5m;

    /// <summary>Calculated Oracle-licensable cores</summary>
    public int GetEffectiveCores(int? clusterTotalCores = null)
    {
        // Physical hosts, and virtualized hosts with no partitioning, license their own physical
        // cores. clusterTotalCores is ignored on this path.
        if (!IsVirtualized || PartitionType == PartitionType.None)
            return PhysicalCores;

        // Hard partitioning also returns PhysicalCores, which per its comment may already hold the
        // partitioned pool.
        if (PartitionType == PartitionType.Hard)
            return PhysicalCores;

        // A VMware VM in a cluster without hard affinity returns the cluster total when the caller
        // supplies it. For example, a 16-core host in a 64-core cluster returns 64.
        if (VirtTech == VirtualizationTech.VMware)
        {
            // No hard affinity — all cluster cores must be licensed
            if (VmwareClusterId != null && !HasHardAffinity && clusterTotalCores.HasValue)
                return clusterTotalCores.Value;

            // With hard affinity, no cluster id, or no cluster total, use the partitioned cores,
            // then physical cores. Non-VMware virtualization uses the same fallback below.
            return VmwareHostCores ?? PhysicalCores;
        }

        // Other virtualization technologies
        return VmwareHostCores ?? PhysicalCores;
    }

    public DateTime FirstSeenAt { get; set; } = DateTime.UtcNow;
    public DateTime LastSeenAt { get; set; } = DateTime.UtcNow;

    public Environment? Environment { get; set; }

    public ICollection<OracleDatabaseInstance> Databases { get; set; } = new List<OracleDatabaseInstance>();
}
