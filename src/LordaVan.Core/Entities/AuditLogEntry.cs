using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// Comprehensive audit log trail for all user and system actions.
/// </summary>
public class AuditLogEntry : BaseEntity
{
    /// <summary>Organization this entry belongs to</summary>
    public Guid OrganizationId { get; set; }

    /// <summary>User email or system identifier who performed the action</summary>
    public string Actor { get; set; } = "system";

    /// <summary>Action type</summary>
    public AuditAction Action { get; set; }

    /// <summary>Human-readable description of what happened</summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>Resource type affected (Database, Host, Report, Notification, License, etc.)</summary>
    public string? EntityType { get; set; }

    /// <summary>Resource identifier (e.g., database GUID, host GUID)</summary>
    public Guid? EntityId { get; set; }

    /// <summary>JSON details of the old/new values</summary>
    public string? DetailsJson { get; set; }

    /// <summary>Source IP address</summary>
    public string? IpAddress { get; set; }

    /// <summary>User agent / client identifier</summary>
    public string? UserAgent { get; set; }

    // Navigation
    public Organization? Organization { get; set; }
}
