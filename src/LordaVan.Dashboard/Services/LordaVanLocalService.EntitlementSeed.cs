/*
 * Inserts or updates one license entitlement keyed by its id. An existing row has its fields
 * overwritten in place, and a missing one is added under the current organization. Both paths
 * persist with a single save at the end.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using Microsoft.EntityFrameworkCore;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Engine;
using LordaVan.Infrastructure.Data;
using LordaVan.License;

namespace LordaVan.Dashboard.Services;

/// <summary>
/// Bridges Razor pages with the LordaVan.Engine for local, in-process operations.
/// </summary>
public sealed partial class LordaVanLocalService
{
    public async Task SeedLicenseEntitlementAsync(
        System.Guid id,
        string productName,
        string metricType,
        int quantity,
        string contractNumber,
        DateTime? supportExpiry,
        decimal? unitPrice)
    {
        // FindAsync checks entities the context already tracks before it queries the database.
        var existing = await _db.Entitlements.FindAsync(id);
        if (existing is not null)
        {
            existing.ProductName = productName;
            // A metric name that matches no enum member, ignoring case, falls back to
            // ProcessorBased instead of failing.
            existing.MetricType = Enum.TryParse<LicenseMetricType>(metricType, true, out var mt)
                ? mt : LicenseMetricType.ProcessorBased;
            existing.Quantity = quantity;
            existing.ContractNumber = contractNumber;
            existing.SupportExpiry = supportExpiry;
            existing.UnitPrice = unitPrice;
        }
        else
        {
            // OrganizationId is set only on insert, so an existing row keeps its organization.
            _db.Entitlements.Add(new LicenseEntitlement
            {
                Id = id,
                OrganizationId = await OrgId(),
                ProductName = productName,
                MetricType = Enum.TryParse<LicenseMetricType>(metricType, true, out var mt)
                             ? mt : LicenseMetricType.ProcessorBased,
                Quantity = quantity,
                ContractNumber = contractNumber,
                SupportExpiry = supportExpiry,
                UnitPrice = unitPrice
            });
        }
        // The update path needs no explicit Update call, because changes to the tracked entity are
        // detected here.
        await _db.SaveChangesAsync();
    }
}
