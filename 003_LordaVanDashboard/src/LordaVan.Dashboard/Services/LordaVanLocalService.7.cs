using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using Microsoft.EntityFrameworkCore;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Engine;
using LordaVan.Infrastructure.Data;
using LordaVan.Infrastructure.Repositories.Config;
using LordaVan.Infrastructure.Repositories.Reporting;
using LordaVan.Infrastructure.Security;
using LordaVan.License;
using LordaVan.Reports.Pdf;
using LordaVan.Reports.Render;
using LordaVan.Reports.Services;
using LicenseSeverity = LordaVan.Core.Enums.LicenseSeverity;

namespace LordaVan.Dashboard.Services;

/// <summary>
/// Bridges Razor pages with the LordaVan.Engine for local, in-process operations.
/// </summary>
public sealed partial class LordaVanLocalService
{
    public async Task<LmsParseResultDto> ParseMixedInputAsync(
        string projectId, string filePath, string fileContent,
        CancellationToken ct = default)
    {
        var fineGrainedInventory = new List<FineGrainedInventorySummaryDto>();
        LmsReconciliationResult? lmsReconciliation = null;

        if (!string.IsNullOrWhiteSpace(filePath))
        {
            var parser = new LmsParser();
            lmsReconciliation = await parser.ParseMixedFileAsync(filePath);
        }
        else if (!string.IsNullOrWhiteSpace(fileContent))
        {
            var tempPath = Path.Combine(Path.GetTempPath(),
                $"lms_mixed_{Guid.NewGuid():N}.csv");
            try
            {
                await File.WriteAllTextAsync(tempPath, fileContent, ct);
                var parser = new LmsParser();
                lmsReconciliation = await parser.ParseMixedFileAsync(tempPath);
            }
            finally
            {
                if (File.Exists(tempPath)) File.Delete(tempPath);
            }
        }

        return new LmsParseResultDto(
            fineGrainedInventory,
            lmsReconciliation?.Entitlements ?? new(),
            lmsReconciliation?.MatchedInventory ?? new(),
            lmsReconciliation?.Discrepancies ?? new());
    }

    public async Task SeedLicenseEntitlementAsync(
        System.Guid id,
        string productName,
        string metricType,
        int quantity,
        string contractNumber,
        DateTime? supportExpiry,
        decimal? unitPrice)
    {
        var existing = await _db.Entitlements.FindAsync(id);
        if (existing is not null)
        {
            existing.ProductName = productName;
            existing.MetricType = Enum.TryParse<LicenseMetricType>(metricType, true, out var mt)
                ? mt : LicenseMetricType.Processor;
            existing.Quantity = quantity;
            existing.ContractNumber = contractNumber;
            existing.SupportExpiry = supportExpiry;
            existing.UnitPrice = unitPrice;
        }
        else
        {
            _db.Entitlements.Add(new LicenseEntitlement
            {
                Id = id,
                ProductName = productName,
                MetricType = Enum.TryParse<LicenseMetricType>(metricType, true, out var mt)
                             ? mt : LicenseMetricType.Processor,
                Quantity = quantity,
                ContractNumber = contractNumber,
                SupportExpiry = supportExpiry,
                UnitPrice = unitPrice
            });
        }
        await _db.SaveChangesAsync();
    }
}
