/*
 * Describes one Oracle database instance on a discovered host: its edition, RAC and Data Guard
 * setup, status, and the scan snapshots taken of it.
 */
using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

public class OracleDatabaseInstance : BaseEntity
{
    public Guid HostId { get; set; }
    public string InstanceName { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public OracleEdition Edition { get; set; }
    public string? PatchLevel { get; set; }
    public bool IsRACEnabled { get; set; }
    public bool IsDataGuard { get; set; }
    /// <summary>
    /// The role is nullable and separate from IsDataGuard; nothing here ties the two together.
    /// </summary>
    public DataGuardRole? DataGuardRole { get; set; }
    public bool IsStandbyReadOnly { get; set; }

    public InstanceStatus Status { get; set; }
    /// <summary>
    /// Both times default to construction time in UTC.
    /// </summary>
    public DateTime FirstSeenAt { get; set; } = DateTime.UtcNow;
    public DateTime LastSeenAt { get; set; } = DateTime.UtcNow;

    public DiscoveredHost? Host { get; set; }

    public ICollection<ScanSnapshot> Snapshots { get; set; } = new List<ScanSnapshot>();
}
