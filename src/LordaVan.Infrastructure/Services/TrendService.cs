/*
 * Builds and reads per-organization daily compliance snapshots stored in the Trends set, keyed by
 * UTC calendar date. CreateDailySnapshotAsync returns today's row if one exists. Otherwise it
 * takes the newest compliance result per database instance, counts hosts and instances, totals
 * exposure, averages compliance, tallies risk levels, and computes deltas against the latest
 * earlier snapshot before saving. GetTrendAsync returns the snapshots within a trailing window of
 * days, oldest first.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Core.Interfaces;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Infrastructure.Services;

/// <summary>
/// Trend tracking service that creates daily snapshots of compliance state.
/// Computes delta metrics between consecutive snapshots for trend analysis.
/// </summary>
public sealed class TrendService : ITrendService
{
    private readonly LordaVanDbContext _db;
    private readonly ILogger<TrendService> _logger;

    public TrendService(LordaVanDbContext db, ILogger<TrendService> logger)
    {
        _db = db;
        _logger = logger;
    }

    public async Task<ComplianceTrend> CreateDailySnapshotAsync(
        Guid organizationId, CancellationToken ct = default)
    {
        // The UTC date is both the lookup key and the stored Date, so repeat calls on the same UTC
        // day find the row saved by the first call.
        var today = DateTime.UtcNow.Date;

        // Check if snapshot already exists for today
        var existing = await _db.Trends
            .FirstOrDefaultAsync(t => t.OrganizationId == organizationId && t.Date == today, ct);

        // The existing row is returned unchanged, so results calculated later that day do not
        // refresh it.
        if (existing is not null)
        {
            return existing;
        }

        // Aggregate current state
        var latestResults = await _db.ComplianceResults
            .AsNoTracking()
            .Where(r => r.DatabaseInstance.Host.Environment.OrganizationId == organizationId)
            .GroupBy(r => r.DatabaseInstanceId)
            .Select(g => g.OrderByDescending(r => r.CalculatedAt).First())
            .ToListAsync(ct)
            .ConfigureAwait(false);

        var servers = await _db.Hosts.CountAsync(h => h.Environment.OrganizationId == organizationId, ct);
        // This counts every instance, including ones with no compliance result, so
        // NonCompliantDatabases below also counts unassessed instances: 10 instances, 7 with
        // results, 5 of those compliant gives 5 non-compliant.
        var databases = await _db.DatabaseInstances.CountAsync(d => d.Host.Environment.OrganizationId == organizationId, ct);
        // Compliant needs both a zero processor gap and zero exposure; a result with no gap but
        // 500 USD exposure counts as non-compliant.
        var compliant = latestResults.Count(r => r.ProcessorGap == 0 && r.TotalExposureUSD == 0);
        var totalExposure = latestResults.Sum(r => r.TotalExposureUSD);
        // With no results the average defaults to 100 and the highest risk to Low, so an
        // organization with nothing assessed reports full compliance.
        var avgCompliance = latestResults.Any() ? latestResults.Average(r => r.CompliancePercent) : 100m;
        var highestRisk = latestResults.Any() ? latestResults.Max(r => r.RiskLevel) : RiskLevel.Low;

        // Get previous snapshot for delta calculation
        var previous = await _db.Trends
            .AsNoTracking()
            .Where(t => t.OrganizationId == organizationId && t.Date < today)
            .OrderByDescending(t => t.Date)
            .FirstOrDefaultAsync(ct);

        // Deltas stay null when no earlier snapshot exists. ComplianceDelta subtracts the previous
        // stored, already rounded percent from today's unrounded average, so it can carry more
        // than two decimals.
        var trend = new ComplianceTrend
        {
            OrganizationId = organizationId,
            Date = today,
            TotalServers = servers,
            TotalDatabases = databases,
            CompliantDatabases = compliant,
            NonCompliantDatabases = databases - compliant,
            TotalExposureUSD = totalExposure,
            DatabaseExposureUSD = latestResults.Sum(r => r.DatabaseExposureUSD),
            OptionExposureUSD = latestResults.Sum(r => r.OptionExposureUSD),
            OverallCompliancePercent = Math.Round(avgCompliance, 2),
            ExposureDeltaUSD = previous is not null ? totalExposure - previous.TotalExposureUSD : null,
            ComplianceDelta = previous is not null ? avgCompliance - previous.OverallCompliancePercent : null,
            HighestRisk = highestRisk,
            CriticalCount = latestResults.Count(r => r.RiskLevel == RiskLevel.Critical),
            HighCount = latestResults.Count(r => r.RiskLevel == RiskLevel.High),
            MediumCount = latestResults.Count(r => r.RiskLevel == RiskLevel.Medium),
            LowCount = latestResults.Count(r => r.RiskLevel == RiskLevel.Low)
        };

        // Adding the entity and saving persists it, and the same instance is returned to the
        // caller.
        _db.Trends.Add(trend);
        await _db.SaveChangesAsync(ct).ConfigureAwait(false);

        // The log rounds compliance to one decimal, while the stored value is rounded to two.
        _logger.LogInformation("Trend snapshot: {Date} | Exposure: ${Exposure:N0} | Compliance: {Comp}%",
            today, totalExposure, Math.Round(avgCompliance, 1));

        return trend;
    }

    public async Task<IReadOnlyList<ComplianceTrend>> GetTrendAsync(
        Guid organizationId, int days = 90, CancellationToken ct = default)
    {
        // The bound is inclusive, so days = 90 returns up to 91 dates, today included.
        var since = DateTime.UtcNow.Date.AddDays(-days);
        return await _db.Trends
            .AsNoTracking()
            .Where(t => t.OrganizationId == organizationId && t.Date >= since)
            .OrderBy(t => t.Date)
            .ToListAsync(ct)
            .ConfigureAwait(false);
    }
}
