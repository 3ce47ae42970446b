/*
 * Contract for recording an organization's daily compliance snapshot and reading back its trend
 * over a number of days, 90 by default.
 */
using LordaVan.Core.Entities;

namespace LordaVan.Core.Interfaces;

public interface ITrendService
{
    Task<ComplianceTrend> CreateDailySnapshotAsync(Guid organizationId, CancellationToken ct = default);
    Task<IReadOnlyList<ComplianceTrend>> GetTrendAsync(Guid organizationId, int days = 90, CancellationToken ct = default);
}
