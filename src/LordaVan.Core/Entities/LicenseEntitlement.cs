using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// License entitlement → compliance gap comparison.
/// Tracks what the organization owns vs what they're using/need.
/// </summary>
public class LicenseEntitlement : BaseEntity
{
    /// <summary>Organization this entitlement belongs to</summary>
    public Guid OrganizationId { get; set; }

    /// <summary>Product name (e.g., "Oracle Database - Enterprise Edition")</summary>
    public string ProductName { get; set; } = string.Empty;

    /// <summary>Metric basis for comparison</summary>
    public LicenseMetricType MetricType { get; set; }

    /// <summary>Number of entitled units (processors or NUP)</summary>
    public int Quantity { get; set; }

    /// <summary>Contract or reference number</summary>
    public string? ContractNumber { get; set; }

    /// <summary>Support expiry date</summary>
    public DateTime? SupportExpiry { get; set; }

    /// <summary>Unit price per processor</summary>
    public decimal? UnitPrice { get; set; }

    /// <summary>Navigation property</summary>
    public Organization? Organization { get; set; }
}
