/*
 * Builds the dashboard summary for one organization straight from the EF context, filtering every
 * query by the id from OrgId() through each entity's navigation chain. Compliance results are cut
 * to the newest per database, and that set drives the exposure total, risk counts and compliance
 * percentage. Middleware and licensed Java estimates are added to exposure, and recent scans and
 * trend points are attached.
 */
using Microsoft.EntityFrameworkCore;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Dashboard.Services;

/// <summary>
/// 纯本地数据聚合服务，供 Blazor Server Dashboard 使用
/// 直接读 Infrastructure.Data 里的 EF 实体，不走 HTTP
/// </summary>
public sealed partial class LordaVanLocalService
{
    public async Task<DashboardStatsDto> GetDashboardStatsAsync()
    {
        var orgId = await OrgId();

        var hostCount = await _db.Hosts
            .CountAsync(h => h.Environment.OrganizationId == orgId);

        var dbCount = await _db.DatabaseInstances
            .CountAsync(d => d.Host.Environment.OrganizationId == orgId);

        var snapshotCount = await _db.Snapshots
            .CountAsync(s => s.DatabaseInstance.Host.Environment.OrganizationId == orgId);

        // 最新合规结果（每个 DB 取最新一条）
        var latest = await _db.ComplianceResults
            .Where(r => r.DatabaseInstance.Host.Environment.OrganizationId == orgId)
            .OrderByDescending(r => r.CalculatedAt)
            .ToListAsync();

        // 按 DB 去重取最新
        latest = latest.GroupBy(r => r.DatabaseInstanceId)
            .Select(g => g.First())   // 已经按 CalculatedAt 降序
            .ToList();

        // Only each database's newest result is summed, so older results for the same database
        // never inflate the total.
        var totalExposure = latest.Sum(r => r.TotalExposureUSD);

        // 加上中间件 + Java 暴露
        var middlewareExposure = await _db.MiddlewareInstances
            .Where(m => m.Host.Environment.OrganizationId == orgId)
            .Select(m => m.EstimatedExposureUSD)
            .ToListAsync();
        var javaExposure = await _db.JavaInstallations
            .Where(j => j.Host.Environment.OrganizationId == orgId && j.RequiresLicense)
            .Select(j => j.EstimatedAnnualCostUSD)
            .ToListAsync();

        // Null estimates count as zero; for example, middleware values 100 and null plus a Java
        // value of 50 add 150.
        totalExposure += middlewareExposure.Sum(v => v ?? 0) + javaExposure.Sum(v => v ?? 0);

        var compliantCount = latest.Count(r => r.RiskLevel == RiskLevel.Low);
        // With no results the percentage is 100 rather than a division by zero; 3 Low results out
        // of 4 give 75.
        var compliancePct = latest.Count > 0 ? (decimal)compliantCount / latest.Count * 100 : 100;

        // This is the risk level of the result with the largest exposure, not the most severe
        // level present; it is "Low" when there are no results.
        var maxRisk = latest.OrderByDescending(r => r.TotalExposureUSD).FirstOrDefault()?.RiskLevel.ToString() ?? "Low";

        // Host and compliance result are eagerly loaded so RecentScanDto.FromEntity can read them
        // after the query.
        var recentScans = await _db.Snapshots
            .Include(s => s.DatabaseInstance).ThenInclude(d => d.Host)
            .Include(s => s.ComplianceResult)
            .Where(s => s.DatabaseInstance.Host.Environment.OrganizationId == orgId)
            .OrderByDescending(s => s.ScanStartedAt)
            .Take(10)
            .ToListAsync();

        // Points come newest first, so a consumer wanting chronological order must reverse them.
        var trends = await _db.Trends
            .Where(t => t.OrganizationId == orgId)
            .OrderByDescending(t => t.Date)
            .Take(30)
            .Select(t => new ExposureTrendDto(t.Date, t.TotalExposureUSD, t.OverallCompliancePercent))
            .ToListAsync();

        return new DashboardStatsDto(
            hostCount,
            dbCount,
            snapshotCount,
            overallCompliance: Math.Round(compliancePct, 1),
            totalExposure: totalExposure,
            highestRisk: maxRisk,
            criticalCount: latest.Count(r => r.RiskLevel == RiskLevel.Critical),
            highCount: latest.Count(r => r.RiskLevel == RiskLevel.High),
            mediumCount: latest.Count(r => r.RiskLevel == RiskLevel.Medium),
            lowCount: latest.Count(r => r.RiskLevel == RiskLevel.Low),
            recentScans: recentScans.Select(RecentScanDto.FromEntity).ToList(),
            exposureTrend: trends,
            disclaimer: Disclaimer
        );
    }
}
