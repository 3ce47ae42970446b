/*
 * Adds one AuditLogEntry per call and saves at once, so any other changes pending on the same
 * context are saved with it; entityType and entityId optionally point at the affected record.
 */
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Infrastructure.Services;

/// <summary>Writes the audit trail the Audit log page and the reports read.</summary>
public sealed class AuditLogService(LordaVanDbContext db)
{
    public async Task LogAsync(Guid organizationId, AuditAction action, string description, string actor,
        string? entityType = null, Guid? entityId = null, CancellationToken ct = default)
    {
        db.AuditLog.Add(new AuditLogEntry
        {
            OrganizationId = organizationId, Action = action, Description = description,
            Actor = actor, EntityType = entityType, EntityId = entityId,
        });
        await db.SaveChangesAsync(ct);
    }
}
