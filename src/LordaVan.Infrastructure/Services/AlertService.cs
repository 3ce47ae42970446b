using LordaVan.Core.Entities;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Infrastructure.Services;

/// <summary>Stores compliance alerts for the Alerts page.</summary>
public sealed class AlertService(LordaVanDbContext db)
{
    public async Task CreateAlertAsync(ComplianceAlert alert)
    {
        // SaveChangesAsync also saves any other pending changes tracked by the same context.
        db.Alerts.Add(alert);
        await db.SaveChangesAsync();
    }
}
