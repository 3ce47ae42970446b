/*
 * Reads one organization's licensing data for the dashboard and shapes it into DTOs, without
 * writing anything back. Each method first awaits OrgId() and then filters every query by that id,
 * so rows from other organizations are never returned. The trend methods filter by a rolling date
 * window and sort by date, while the inventory methods load hosts, middleware, Java installations
 * or cloud instances and then count, sum and project them in memory.
 */
using Microsoft.EntityFrameworkCore;
using LordaVan.Core.Enums;
using LordaVan.Core.Interfaces;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Dashboard.Services;

public sealed partial class LordaVanLocalService
{
    // ── Exposure Trend ──
    public async Task<List<ExposureTrendDto>> GetExposureTrendAsync(int days = 30)
    {
        var orgId = await OrgId();
        // Keeps rows dated on or after now minus days, so the default of 30 returns about the last
        // month, oldest first.
        return await _db.Trends
            .Where(t => t.OrganizationId == orgId && t.Date >= DateTime.UtcNow.AddDays(-days))
            .OrderBy(t => t.Date)
            .Select(t => new ExposureTrendDto(t.Date, t.TotalExposureUSD, t.OverallCompliancePercent))
            .ToListAsync();
    }

    public async Task<TrendSummaryDto> GetTrendSummaryAsync(int days = 90)
    {
        var orgId = await OrgId();
        var trends = await _db.Trends
            .Where(t => t.OrganizationId == orgId && t.Date >= DateTime.UtcNow.AddDays(-days))
            .OrderBy(t => t.Date).ToListAsync();

        // With no rows in the window the summary has an empty list, zero totals and "stable".
        if (trends.Count == 0)
            return new TrendSummaryDto(new List<TrendDataDto>(), 0m, 0m, 0m, "stable");

        // The list is sorted by ascending date, so the last row is the newest.
        var latest = trends.Last();
        // The baseline is the earliest row in the last 30 days, whatever days is. If no row falls
        // in that span, baseline is null and both deltas become 0.
        var baseline = trends.FirstOrDefault(d => d.Date >= DateTime.UtcNow.AddDays(-30));
        var change = baseline != null ? latest.TotalExposureUSD - baseline.TotalExposureUSD : 0m;
        // This is a difference in percentage points, not a relative change: 80 at baseline and 85
        // latest gives 5.
        var pctChange = baseline != null ? latest.OverallCompliancePercent - baseline.OverallCompliancePercent : 0m;
        // A $1,000 dead band applies: a baseline of 50,000 and a latest of 52,500 give a change of
        // 2,500, which is "worsening", while a change of exactly 1,000 stays "stable".
        var direction = change > 1000m ? "worsening" : (change < -1000m ? "improving" : "stable");

        return new TrendSummaryDto(
            trends.Select(t => new TrendDataDto(t.Date, t.TotalServers, t.TotalDatabases, t.CompliantDatabases,
                t.NonCompliantDatabases, t.TotalExposureUSD, t.DatabaseExposureUSD, t.OptionExposureUSD,
                t.OverallCompliancePercent, t.HighestRisk.ToString(), t.CriticalCount, t.HighCount, t.MediumCount,
                t.LowCount, t.ExposureDeltaUSD, t.ComplianceDelta)).ToList(),
            latest.TotalExposureUSD, change, pctChange, direction);
    }


    // ── Servers ──
    public async Task<List<HostDto>> GetServersAsync()
    {
        var orgId = await OrgId();
        // The list is materialized before the Select, so the DTO mapping and the enum ToString
        // calls run in memory. The database count comes from the included Databases collection,
        // and the VMware flag is true only for that one technology.
        return (await _db.Hosts.Include(h => h.Databases)
            .Where(h => h.Environment.OrganizationId == orgId)
            .OrderBy(h => h.Hostname).ToListAsync())
            .Select(h => new HostDto(h.Id, h.Hostname, h.IpAddress, h.PhysicalCores, h.PhysicalSockets,
                h.IsVirtualized, h.VirtTech.ToString(), h.PartitionType.ToString(), h.VirtTech == VirtualizationTech.VMware,
                h.Databases.Count, h.LastSeenAt)).ToList();
    }

    public async Task<ServerDetailDto?> GetServerDetailAsync(Guid id)
    {
        var orgId = await OrgId();
        var h = await _db.Hosts.Include(h2 => h2.Databases).Include(h2 => h2.Environment)
            .FirstOrDefaultAsync(h2 => h2.Id == id && h2.Environment.OrganizationId == orgId);
        // An unknown id and a host in another organization both give null, so callers can't tell
        // the two apart.
        if (h is null) return null;

        // A null Version becomes an empty string, and the last three fields are always null here.
        var dbs = h.Databases.Select(d => new ServerDatabaseDto(d.Id, d.InstanceName, d.Edition.ToString(),
            d.Version ?? "", d.Status.ToString(), null, null, null)).ToList();

        return new ServerDetailDto(h.Id, h.Hostname, h.IpAddress, h.OperatingSystem, h.PhysicalCores,
            h.PhysicalSockets, h.ProcessorModel, h.CoreFactor, h.IsVirtualized, h.VirtTech.ToString(),
            h.PartitionType.ToString(), h.VmwareClusterId, h.VmwareHostCores, h.HasHardAffinity,
            h.Environment.Name, h.Environment.Type.ToString(), dbs, h.LastSeenAt);
    }

    // ── Middleware ──
    public async Task<MiddlewareSummaryDto> GetMiddlewareSummaryAsync()
    {
        var orgId = await OrgId();
        var items = await _db.MiddlewareInstances.Include(m => m.Host)
            .Where(m => m.Host.Environment.OrganizationId == orgId)
            .ToListAsync();

        var list = items.Select(m => new MiddlewareInstanceDto(
            m.Id, m.ProductName, m.Version ?? "", m.Host.Hostname, m.Port, m.Status.ToString(),
            m.LicenseType, m.EstimatedExposureUSD, m.DiscoveredAt, m.LastSeenAt)).ToList();

        // Categories are matched by case-insensitive substring, so a name holding both "WebLogic"
        // and "SOA" counts in both. The category counts can then add up to more than the total.
        // Only names with none of the three go to the last count, and a null exposure adds 0.
        return new MiddlewareSummaryDto(items.Count,
            items.Count(m => m.ProductName.Contains("WebLogic", StringComparison.OrdinalIgnoreCase)),
            items.Count(m => m.ProductName.Contains("Forms", StringComparison.OrdinalIgnoreCase)),
            items.Count(m => m.ProductName.Contains("SOA", StringComparison.OrdinalIgnoreCase)),
            items.Count(m => !m.ProductName.Contains("WebLogic", StringComparison.OrdinalIgnoreCase) &&
                             !m.ProductName.Contains("Forms", StringComparison.OrdinalIgnoreCase) &&
                             !m.ProductName.Contains("SOA", StringComparison.OrdinalIgnoreCase)),
            items.Sum(m => m.EstimatedExposureUSD ?? 0), list);
    }

    // ── Java ──
    public async Task<JavaSummaryDto> GetJavaSummaryAsync()
    {
        var orgId = await OrgId();
        var items = await _db.JavaInstallations.Include(j => j.Host)
            .Where(j => j.Host.Environment.OrganizationId == orgId)
            .ToListAsync();

        var list = items.Select(j => new JavaInstallationDto(
            j.Id, j.Host.Hostname, j.JavaVersion, j.JavaVendor, j.Distribution.ToString(),
            j.IsOracleJava, j.RequiresLicense, j.MajorVersion, j.IsLTS, j.Status.ToString(),
            j.EstimatedAnnualCostUSD, j.RemediationAdvice, j.DiscoveredAt, j.LastSeenAt)).ToList();

        // RequiresLicense splits the items into two counts that sum to the total, while the Oracle
        // count is taken on its own.
        return new JavaSummaryDto(items.Count,
            items.Count(j => j.IsOracleJava), items.Count(j => j.RequiresLicense),
            items.Count(j => !j.RequiresLicense),
            items.Sum(j => j.EstimatedAnnualCostUSD ?? 0), list);
    }

    // ── Cloud ──
    public async Task<CloudSummaryDto> GetCloudSummaryAsync()
    {
        var orgId = await OrgId();
        var items = await _db.CloudInstances.Where(c => c.OrganizationId == orgId).ToListAsync();

                // Providers are keyed by enum name, and a provider with no instances gets no key
                // at all.
                var byProvider = items.GroupBy(c => c.Provider.ToString()).ToDictionary(g => g.Key, g => g.Count());
        var list = items.Select(c => new CloudInstanceDto(
            c.Id, c.Provider.ToString(), c.Region, c.CloudInstanceId, c.CloudAccountId,
            c.InstanceName, c.InstanceClass, c.VCPUs, c.MemoryGB, c.Edition.ToString(),
            c.Version ?? "", c.LicenseModel.ToString(), c.OracleProcessorsRequired,
            c.EstimatedMonthlyCloudCostUSD, c.BYOLSavingsUSD, c.MultiAZ, c.IsReadReplica,
            c.Status, c.LastSyncAt)).ToList();

        // BYOL savings that are null add 0. Instances whose license model is neither
        // LicenseIncluded nor BYOL fall into neither of those two counts.
        return new CloudSummaryDto(items.Count, byProvider,
            items.Sum(c => c.VCPUs), items.Sum(c => c.OracleProcessorsRequired),
            items.Sum(c => c.EstimatedMonthlyCloudCostUSD),
            items.Sum(c => c.BYOLSavingsUSD ?? 0),
            items.Count(c => c.LicenseModel == CloudLicenseModel.LicenseIncluded),
            items.Count(c => c.LicenseModel == CloudLicenseModel.BYOL),
            items.Count(c => c.MultiAZ), list);
    }
}
