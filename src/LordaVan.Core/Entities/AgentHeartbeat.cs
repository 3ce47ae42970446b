using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// Agent health and status tracking — tracks agent lifecycle events,
/// connectivity, and operational health metrics.
/// </summary>
public class AgentHeartbeat : BaseEntity
{
    /// <summary>Organization this agent belongs to</summary>
    public Guid OrganizationId { get; set; }

    /// <summary>Unique identifier for this agent instance</summary>
    public string AgentId { get; set; } = string.Empty;

    /// <summary>Agent software version</summary>
    public string AgentVersion { get; set; } = string.Empty;

    /// <summary>Hostname where the agent is running</summary>
    public string Hostname { get; set; } = string.Empty;

    /// <summary>When this heartbeat was received</summary>
    public DateTime LastHeartbeatAt { get; set; } = DateTime.UtcNow;

    /// <summary>Agent health status</summary>
    public AgentHealthStatus Status { get; set; }

    /// <summary>Status message or error description</summary>
    public string? StatusMessage { get; set; }

    /// <summary>Last scan run timestamp</summary>
    public DateTime? LastScanAt { get; set; }

    /// <summary>Next scheduled scan timestamp</summary>
    public DateTime? NextScanAt { get; set; }

    /// <summary>Total scans completed since agent start</summary>
    public int TotalScansCompleted { get; set; }

    /// <summary>Scans that failed since agent start</summary>
    public int ScansFailed { get; set; }

    /// <summary>Number of databases being monitored</summary>
    public int DatabasesMonitored { get; set; }

    /// <summary>Agent process uptime in seconds</summary>
    public long UptimeSeconds { get; set; }

    /// <summary>Operating system where the agent runs</summary>
    public string? OperatingSystem { get; set; }

    /// <summary>.NET runtime version</summary>
    public string? DotNetVersion { get; set; }

    /// <summary>Agent memory usage in MB</summary>
    public long? MemoryUsageMB { get; set; }

    /// <summary>Agent CPU usage percentage</summary>
    public double? CpuUsagePercent { get; set; }

    /// <summary>IP address of the agent host</summary>
    public string? IpAddress { get; set; }

    /// <summary>Latency in milliseconds from API to agent</summary>
    public int? LatencyMs { get; set; }

    // Navigation
    public Organization? Organization { get; set; }
}
